using telvivik.fluffyfall.skins;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.bundles
{
	/// <summary>
	/// One row of a bundle's content: a skin or the gold amount. Rows alternate their background,
	/// and the selected one is highlighted.
	/// </summary>
	public class BundleElement : MonoBehaviour
	{
		[SerializeField] private Text label = null;
		[SerializeField] private Image background = null;
		[SerializeField] private GameObject selectedHighlight = null;
		[SerializeField] private Color evenRowColor = Color.white;
		[SerializeField] private Color oddRowColor = Color.white;

		public void Init(Skin skin, bool selected, bool evenRow)
		{
			SetRow(skin.name, selected, evenRow);
		}

		public void Init(int goldAmount, bool selected, bool evenRow)
		{
			SetRow(goldAmount + " G", selected, evenRow);
		}

		private void SetRow(string text, bool selected, bool evenRow)
		{
			label.text = text;
			background.color = evenRow ? evenRowColor : oddRowColor;
			selectedHighlight.SetActive(selected);
		}
	}
}
