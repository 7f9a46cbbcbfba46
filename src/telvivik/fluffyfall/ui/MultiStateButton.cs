/*
 * Drives a button that cycles through the values of an enum state, showing for each state a sprite
 * and two colors read from the parallel lists images, frontColors and backColors at the index
 * GetStateIndex returns, so each list needs an entry at every such index. Start paints the
 * serialized state and hooks the click, which advances through GetNextState and then raises
 * OnStateChanged. OnOffButton switches On to Off and any other value to On, indexing by the enum's
 * integer value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui {
	public abstract class MultiStateButton<T> : MonoBehaviour where T : struct, IConvertible
	{
		[SerializeField]
		protected Button    button;

		[SerializeField]
		protected Image		stateImage;

		[SerializeField]
		protected Image 		frontColor;

		[SerializeField]
		protected Image 		backColor;

		[SerializeField]
		protected List<Sprite> images;

		[SerializeField]
		protected List<Color>	frontColors;

		[SerializeField]
		protected List<Color>	backColors;

		public event Action<T>	OnStateChanged;

		[SerializeField]
		protected T			currentState;

		/// <summary>
		/// Assigning here repaints the button but does not raise OnStateChanged, so code that loads
		/// a saved state does not echo it back to listeners.
		/// </summary>
		public T CurrentState
		{
			get { return currentState; }
			set
			{
				currentState = value;
				stateImage.sprite = images[GetStateIndex(currentState)];
				frontColor.color	= frontColors[GetStateIndex(currentState)];
				backColor.color	= backColors[GetStateIndex(currentState)];
			}
		}

		public void Start()
		{
			stateImage.sprite	= images[GetStateIndex(currentState)];
			frontColor.color	= frontColors[GetStateIndex(currentState)];
			backColor.color		= backColors[GetStateIndex(currentState)];

			button.onClick.AddListener(() => 
				{
					NextState();
					if (OnStateChanged != null)
					{
						OnStateChanged(currentState);
					}
				});
		}

		protected void NextState()
		{
			currentState = GetNextState(currentState);

			stateImage.sprite		= images[GetStateIndex(currentState)];
			frontColor.color		= frontColors[GetStateIndex(currentState)];
			backColor.color			= backColors[GetStateIndex(currentState)];
		}

		protected abstract T GetNextState(T state);
		protected abstract int GetStateIndex(T state);
}

	public class OnOffButton : MultiStateButton<OnOff>
	{
		protected override OnOff GetNextState(OnOff state)
		{
			if (state == OnOff.On)
				return OnOff.Off;
			return OnOff.On;
		}

		protected override int	GetStateIndex(OnOff state)
		{
			return (int)state;
		}
	}
}
