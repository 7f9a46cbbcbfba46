using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.services.save;
using UnityEngine;
using UnityEngine.UI;

namespace telvivik.fluffyfall.ui
{
	/// <summary>
	/// Settings opened from the main menu: language, notifications, sound levels and controls,
	/// written to the global data and saved when the screen closes.
	/// </summary>
	public class SettingsScreenController : HideableUI
	{
		[SerializeField]
		LanguageButton languageButton;

		[SerializeField]
		NotificationsButton notificationsButton;

		[SerializeField]
		VolumeButton fxButton;

		[SerializeField]
		VolumeButton musicButton;

		[SerializeField]
		ControlsButton controlButton;

		[SerializeField]
		Button backButton;

		bool changed = false;

		SaveService saveService;

		public override void Awake()
		{
			base.Awake();
			group.alpha = 0;
		}

		void Start()
		{
			languageButton.OnStateChanged += LanguageButton_OnStateChanged;
			notificationsButton.OnStateChanged += NotificationsButton_OnStateChanged;
			fxButton.OnStateChanged += FxButton_OnStateChanged;
			musicButton.OnStateChanged += MusicButton_OnStateChanged;
			controlButton.OnStateChanged += ControlButton_OnStateChanged;

			backButton.onClick.AddListener(() => UIManager.Instance.ShowMainMenu());
		}

		/// <summary>
		/// Setting CurrentState refreshes the icons without raising OnStateChanged, so opening the
		/// screen alone never marks it changed.
		/// </summary>
		private void InitButtons()
		{
			Settings settings = saveService.Global.content.settings;
			languageButton.CurrentState		= settings.language;
			notificationsButton.CurrentState	= settings.NotificationActivated;
			fxButton.CurrentState			= settings.FxLevel;
			musicButton.CurrentState		= settings.MusicLevel;
			controlButton.CurrentState		= settings.ControlType;
		}

		/// <summary>
		/// SetLanguage also writes the language into the settings and refreshes the shown texts.
		/// </summary>
		private void LanguageButton_OnStateChanged(Settings.Language language)
		{
			changed = true;
			DataManager.Instance.Translation.SetLanguage(language);
		}

		private void NotificationsButton_OnStateChanged(Settings.Notifications notifications)
		{
			changed = true;
			saveService.Global.content.settings.NotificationActivated = notifications;
		}

		private void FxButton_OnStateChanged(Settings.SoundLevel fxLevel)
		{
			changed = true;
			saveService.Global.content.settings.FxLevel = fxLevel;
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

		protected override void DoShow()
		{
			saveService = Services.GetService<SaveService>();
			group.alpha = 1;
			changed = false;

			InitButtons();
		}

		/// <summary>
		/// Saves only when a setting was changed while the screen was open.
		/// </summary>
		protected override void DoHide()
		{
			group.alpha = 0;
			if (changed)
				saveService.SaveGlobal(() => Kilogger.Debug("GLOBAL SAVED ON SETTINGS EXIT"));
		}
	}
}
