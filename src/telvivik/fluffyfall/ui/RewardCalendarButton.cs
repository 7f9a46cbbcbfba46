/*
 * Holds a reward calendar entry whose Button is found in this object or its children on first
 * access and then cached; Show only makes that button clickable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui {
    /// <summary>
    /// Reward calendar daily reward button class
    /// </summary>
    public class RewardCalendarButton : MonoBehaviour 
	{
		private Button			button;

		public Button			Button
		{
			get
			{
				if (!button)
				{
					button = GetComponentInChildren<Button>();
				}
				return button;
			}
		}

		[SerializeField]
		private GameObject tickerNewReward;

		public void Show()
		{
			Button.interactable = true;
		}


	}
}
