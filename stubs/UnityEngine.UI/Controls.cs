// Stand-in for Unity's UnityEngine.UI controls and layout: Selectable, Button, ScrollRect, LayoutGroup,
// LayoutRebuilder. A host presses a button by calling button.onClick.Invoke(). Nothing scrolls or is
// laid out: ScrollRect keeps the position and velocity it is given.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		Image targetImage;
		public bool interactable { get; set; } = true;
		/// <summary>The Image this control tints; the Image on the same object unless one is set.</summary>
		public Image image { get { return targetImage ? targetImage : GetComponent<Image>(); } set { targetImage = value; } }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public float horizontalNormalizedPosition { get; set; }
		public Vector2 velocity { get; set; }
		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}

	public abstract class LayoutGroup : UIBehaviour { }

	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
