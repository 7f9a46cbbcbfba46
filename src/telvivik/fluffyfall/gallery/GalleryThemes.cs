/*
 * Shows the enabled themes from a Themes asset as a horizontally scrolling strip of ThemePanel
 * copies and tracks which theme is current. Init rebuilds the panels and two lookup tables that
 * map a strip position to a ThemeId and back, and every later position change reads those tables.
 * Pointer drags are passed on to the ScrollRect. When a drag ends, a coroutine waits for the
 * scroll to slow down, picks a panel by the direction of motion and eases onto it. Clicks in the
 * side margins step one theme back or forward through the same snapping coroutine, and
 * OnThemeChanged is raised when the current theme changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.themes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace telvivik.fluffyfall.gallery {
	public class GalleryThemes : Graphic, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler {

		public event Action<ThemeId> OnThemeChanged;

		[Header("Data")]
		[SerializeField] private Themes themesAsset;

		[Header("Templates")]
		[SerializeField] private ThemePanel themeTemplate;

		[Header("Hierarchy")]
		[SerializeField] private Transform themesParent;
		[SerializeField] private ScrollRect scrollRect;


		List<ThemePanel> themePanels = new List<ThemePanel>();
		ThemeId currentThemeId;
		public ThemeId CurrentTheme => currentThemeId;
		/// <summary>
		/// Returns null when the current theme is the last enabled one; the dictionary lookup
		/// throws if currentThemeId is not an enabled theme.
		/// </summary>
		ThemeId? NextTheme {
			get {
				var index = activatedThemesByValue[currentThemeId];
				index++;
				if (index >= activatedThemesByValue.Count)
					return null;
				return activatedThemesByIndex[index];
			}
		}
		ThemeId? PreviousTheme {
			get {
				var index = activatedThemesByValue[currentThemeId];
				index--;
				if (index < 0)
					return null;
				return activatedThemesByIndex[index];
			}
		}

		/// <summary>
		/// Both tables are filled together in Init, so
		/// activatedThemesByIndex[activatedThemesByValue[id]] is id for each enabled theme, with
		/// indices 0 to count-1 in asset order.
		/// </summary>
		Dictionary<int, ThemeId> activatedThemesByIndex;
		Dictionary<ThemeId, int> activatedThemesByValue;

		Coroutine scrollWatcherCoroutine;
		Coroutine scrollSnapCoroutine;
		bool dragging;

		[Header("Snap")]
		[SerializeField] float floorVelocity = 1f;
		[SerializeField] float snapSmoothTime = 0.3f;

		public void Init() {
			// Destroys every child of themesParent except this component's own object, so a
			// repeated Init doesn't stack panels.
			foreach (Transform t in themesParent) {
				if (t == transform)
					continue;
				Destroy(t.gameObject);
			}
			themePanels.Clear();
			var count = 0;
			activatedThemesByValue = new Dictionary<ThemeId, int>();
			activatedThemesByIndex = new Dictionary<int, ThemeId>();
			// Disabled themes get no panel and no index, which keeps the indices contiguous.
			foreach (var theme in themesAsset.themes) {
				if (!theme.isEnabled) continue;
				InstanciateTheme(theme);
				activatedThemesByIndex[count] = theme.themeId;
				activatedThemesByValue[theme.themeId] = count;
				count++;
			}
			scrollRect.horizontalNormalizedPosition = 0;
			currentThemeId = ThemeId.Color;
		}

		void InstanciateTheme(ThemeSheet theme) {
			var themeObject = Instantiate(themeTemplate, themesParent, false);
			themeObject.Init(theme);
			themePanels.Add(themeObject);
		}

		public void UpdateThemeCounts() {
			foreach (var panel in themePanels) {
				panel.UpdateThemeDisplay();
			}
		}

		public void SetTheme(ThemeId themeId) {
			currentThemeId = themeId;
			// Maps the theme's index onto 0..1, e.g. index 2 of 5 panels gives 2/4 = 0.5; no snap
			// runs and no event is raised.
			scrollRect.horizontalNormalizedPosition = activatedThemesByValue[themeId] / (float)(themePanels.Count - 1);
		}

		public void OnPointerClick(PointerEventData eventData) {
			// A click that ends a drag is ignored, so the drag's own snap decides the theme.
			if (dragging)
				return;
			Vector2 localCursor;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, null, out localCursor);
			var myRect = rectTransform.rect;
			// The middle 420 units count as the centre panel and only taps in the margins change
			// theme: for a rect 1080 wide the margin is 330.
			var margin = (myRect.width - 420) / 2;
			if (localCursor.x < myRect.x + margin) {
				if (PreviousTheme != null)
					UpdateTheme((ThemeId)PreviousTheme);
			}
			if (localCursor.x > myRect.xMax - margin) {
				if (NextTheme != null)
					UpdateTheme((ThemeId)NextTheme);
			}
		}

		public void OnInitializePotentialDrag(PointerEventData eventData) {
			// A new touch stops any running snap and clears the drag flag, so a plain tap that
			// follows can act as a click.
			if (scrollSnapCoroutine != null) {
				StopCoroutine(scrollSnapCoroutine);
				scrollSnapCoroutine = null;
			}
			dragging = false;
			scrollRect.OnInitializePotentialDrag(eventData);
		}
		public void OnBeginDrag(PointerEventData eventData) {
			scrollRect.OnBeginDrag(eventData);
		}

		public void OnDrag(PointerEventData eventData) {
			dragging = true;
			scrollRect.OnDrag(eventData);
		}

		public void OnEndDrag(PointerEventData eventData) {
			// The coroutine first waits while the speed is above floorVelocity, so the
			// ScrollRect's inertia plays out before snapping starts.
			scrollSnapCoroutine = StartCoroutine(ScrollSnapCoroutine());
			scrollRect.OnEndDrag(eventData);
		}

		/// <summary>
		/// A null themeId snaps to a panel chosen from the current position and direction;
		/// otherwise the coroutine snaps to that theme's panel.
		/// </summary>
		IEnumerator ScrollSnapCoroutine(ThemeId? themeId = null) {
			while (scrollRect.velocity.magnitude > floorVelocity)
				yield return null;
			var activeThemesCount = themePanels.Count;
			var parentRect = themesParent.GetComponent<RectTransform>();
			// Divides by the content width so the speed can feed SmoothDamp, which works on the
			// normalized position.
			var velocity = scrollRect.velocity.x / parentRect.sizeDelta.x;
			var destination = 0f;
			var newThemeIndex = 0;
			if (themeId == null) { // no specifided theme, we move according to momentum
				// With 4 panels, position 0.4 gives 1.2; a positive velocity floors it to 1,
				// otherwise it is ceiled to 2, then clamped to the valid range.
				var currentThemeIndex = scrollRect.horizontalNormalizedPosition * (activeThemesCount - 1);
				newThemeIndex = (int)Mathf.Clamp(
					velocity > 0 ?
						Mathf.FloorToInt(currentThemeIndex)
						: Mathf.CeilToInt(currentThemeIndex), 0,
					activeThemesCount - 1);
				themeId = activatedThemesByIndex[newThemeIndex];
			}
			else {
				newThemeIndex = activatedThemesByValue[(ThemeId)themeId];
			}
			destination = newThemeIndex / (activeThemesCount - 1f);
			destination = Mathf.Clamp01(destination);

			while (true) {
				yield return new WaitForEndOfFrame();
				// Each end of frame eases toward the destination and writes the eased speed back
				// into the ScrollRect; the snap ends once that speed falls below 0.0001.
				scrollRect.horizontalNormalizedPosition = Mathf.SmoothDamp(scrollRect.horizontalNormalizedPosition, destination, ref velocity, snapSmoothTime);
				scrollRect.velocity = new Vector2(velocity, 0);
				if (Mathf.Abs(velocity) < 0.0001f) {
					// On drag snaps the theme change is committed and announced here; UpdateTheme
					// sets currentThemeId before starting, so no second event fires.
					if (currentThemeId != themeId) {
						currentThemeId = (ThemeId)themeId;
						if (OnThemeChanged != null)
							OnThemeChanged((ThemeId)themeId);
					}
					scrollRect.velocity = Vector2.zero;
					scrollSnapCoroutine = null;
					yield break;
				}
			}
		}

		void UpdateTheme(ThemeId themeId) {
			if (currentThemeId == themeId)
				return;
			// The theme is set and announced at once, before the snap animation finishes.
			currentThemeId = themeId;
			if (scrollSnapCoroutine != null)
				StopCoroutine(scrollSnapCoroutine);
			scrollSnapCoroutine = StartCoroutine(ScrollSnapCoroutine(themeId));
			if (OnThemeChanged != null)
				OnThemeChanged(currentThemeId);
		}
	}
}
