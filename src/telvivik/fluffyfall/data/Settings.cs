/*
 * Holds the player's serializable preferences: control scheme, language, notification toggle, and
 * music and effects volume. The two sound properties pass each new value to AudioManager.Instance
 * when set. The other properties only store the value.
 */
using System;
using telvivik.fluffyfall.game;
using UnityEngine;

namespace telvivik.fluffyfall.data {
  [Serializable]
  public class Settings {
    public enum Control {
      touch, gyroscope
    }

    public enum Language {
            eng = 1,
            /// <summary>
            /// fre has the underlying value 0, so default(Language) and an unset integer both map
            /// to fre. The language field below therefore sets eng explicitly.
            /// </summary>
            fre = 0,
            ger = 2,
            ind = 3,
            ita = 4,
            jpn = 5,
            kor = 6,
            por_BR = 7,
            rus = 8,
            spa = 9,
            tha = 10,
            tur = 11,
            zho_CN = 12,
            zho_TW = 13
     }
    public enum Notifications {
      On, Off
    }

    public enum SoundLevel {
      off, low, medium, high
    }

    [SerializeField]
    Notifications notificationActivated;

    public Language language = Language.eng;

    [Header( "Sound" )]
    [SerializeField] SoundLevel musicLevel = SoundLevel.medium;
    public SoundLevel MusicLevel {
      get => musicLevel;
      set {
        // Deserialization writes musicLevel directly and skips this setter, so loading a saved
        // level does not by itself reach AudioManager.
        musicLevel = value;
        AudioManager.Instance.SetMusicLevel( musicLevel );
      }
    }

    [SerializeField] SoundLevel fxLevel = SoundLevel.medium;
    public SoundLevel FxLevel {
      get => fxLevel;
      set {
        fxLevel = value;
        AudioManager.Instance.SetFxLevel( fxLevel );
      }
    }

    [Header( "Controls" )]
    [SerializeField] Control controlType = Control.gyroscope;
    public Control ControlType {
      get => controlType;
      set {
        controlType = value;
      }
    }

    public Notifications NotificationActivated {
      get => notificationActivated;
      set { 
        notificationActivated = value; 
      }
    }

  }
}
