/*
 * Fills one theme card with its image, translated name, shadow colours and an owned-skin count,
 * and raises OnThemeSelected with its ThemeSheet when its button is clicked. Init must run before
 * UpdateThemeDisplay or UpdateThemeName, since both read theme.
 */
using System;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.themes;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.gallery {
	// A themePanel represent one theme in a GalleryThemes. Is used to select which theme to display in gallery
	public class ThemePanel : MonoBehaviour {
		//Event to add in ThemePanel creation, called when a theme panel is selected
		public event Action<ThemeSheet> OnThemeSelected;
		[SerializeField] Image newImage;
		[SerializeField] Image completeImage;
		[SerializeField] Image themeImage;
		[SerializeField] Text themeNameText;
		[SerializeField] Text themeCountText;
		[SerializeField] Button themeButton;

		ThemeSheet theme;
		void Awake(){
		}
		public void UpdateThemeDisplay() {
			// Counts the owned skins of this theme; the new badge shows if any owned skin is new,
			// and the complete badge shows when every skin is owned.
			var skins = DataManager.Instance.Skins[theme.themeId];
			var count = 0;
			newImage.gameObject.SetActive(false);
			foreach (var skin in skins) {
				if (skin.IsOwned) {
					count++;
					if(skin.IsNew)
						newImage.gameObject.SetActive(true);
				}
			}
			// For example, 3 owned of 5 shows "3/5" without the complete badge, and a theme with
			// no skins shows "0/0" with it.
			completeImage.gameObject.SetActive(count == skins.Count);
			themeCountText.text = count.ToString() + "/" + skins.Count.ToString();
		}

		public void Init(ThemeSheet themeSheet) {
			theme = themeSheet;
			// Clearing listeners first lets Init run again without one click firing
			// OnThemeSelected several times.
			themeButton.onClick.RemoveAllListeners();
			themeButton.onClick.AddListener(() => {
				if (OnThemeSelected != null) OnThemeSelected(theme);
			});
			themeImage.sprite = themeSheet.themeImage;
			// Removing before adding leaves a single language handler, however many times Init
			// runs.
			DataManager.Instance.Translation.OnLanguageChanged -= UpdateThemeName;
			DataManager.Instance.Translation.OnLanguageChanged += UpdateThemeName;
			UpdateThemeName();
			themeCountText.GetComponent<Shadow>().effectColor = themeSheet.themeShadow;
			themeNameText.GetComponent<Shadow>().effectColor = themeSheet.themeShadow;
			completeImage.GetComponent<Shadow>().effectColor = themeSheet.themeShadow;
			UpdateThemeDisplay();
		}


		void UpdateThemeName() {
			themeNameText.text = DataManager.Instance.Translation[theme.themeName];
		}

		public void OnDestroy() {
			// Unsubscribing is skipped when DataManager.Instance evaluates false, which can happen
			// during teardown.
			if (DataManager.Instance)
				DataManager.Instance.Translation.OnLanguageChanged -= UpdateThemeName;
		}
	}
}
