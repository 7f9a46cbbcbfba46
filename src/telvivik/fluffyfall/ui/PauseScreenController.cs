/*
 * Shows and hides the pause menu and binds its sound-effect, music and control buttons to the
 * global save settings. Start fetches SaveService and subscribes to each button's state event.
 * Each change writes straight into the settings and sets changed. DoShow clears the flag and loads
 * the buttons from the settings, and DoHide saves the global data only when something changed
 * while the menu was open.
 */
using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services.save;
using UnityEngine;

namespace telvivik.fluffyfall.ui
{
	public class PauseScreenController : HideableUI
	{
		private static readonly int IS_IN = Animator.StringToHash("isIN");

		[SerializeField]
		VolumeButton fxButton;

		[SerializeField]
		VolumeButton musicButton;

		[SerializeField]
		ControlsButton controlButton;

		[SerializeField]
		private Animator pauseMenuAnimator;

		bool changed = false;

		SaveService saveService;

		void Start()
		{
			// This runs before saveService is assigned, but changed is still false here, so DoHide
			// skips the save branch and never uses the unset field.
			DoHide();

			saveService = Services.GetService<SaveService>();

			fxButton.OnStateChanged += FxButton_OnStateChanged;
			musicButton.OnStateChanged += MusicButton_OnStateChanged;
			controlButton.OnStateChanged += ControlButton_OnStateChanged;
		}

		private void InitButtons()
		{
			// Setting CurrentState repaints without raising OnStateChanged, so loading the buttons
			// here does not set changed or trigger a save on hide.
			fxButton.CurrentState		= saveService.Global.content.settings.FxLevel;
			musicButton.CurrentState	= saveService.Global.content.settings.MusicLevel;
			controlButton.CurrentState	= saveService.Global.content.settings.ControlType;
		}

		private void MusicButton_OnStateChanged(Settings.SoundLevel musicLevel)
		{
			changed = true;
			saveService.Global.content.settings.MusicLevel = musicLevel;
			
		}

		private void ControlButton_OnStateChanged(Settings.Control controls)
		{
			changed = true;
			saveService.Global.content.settings.ControlType = controls;
		}

		private void FxButton_OnStateChanged(Settings.SoundLevel fxLevel)
		{
			changed = true;
			saveService.Global.content.settings.FxLevel = fxLevel;
		}

		protected override void DoShow()
		{
			group.alpha = 1;
			changed = false;

			InitButtons();
			pauseMenuAnimator.gameObject.SetActive(true);
			pauseMenuAnimator.SetBool(IS_IN, true);
			AudioManager.Instance.MuteEnvironmentForPause();
		}

		protected override void DoHide()
		{
			if (changed)
				saveService.SaveGlobal(() => Kilogger.Debug("GLOBAL SAVED ON PAUSE EXIT "));
			group.alpha = 0;
			
			pauseMenuAnimator.SetBool(IS_IN, false);
			AudioManager.Instance.RestoreEnvironementForPause();
		}
	}
}
