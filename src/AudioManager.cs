/*
 * Plays the background music by keeping three music sources running at once and cross-fading their
 * volumes from CurrentState, and drives the exposed mixer parameters for music, effects and
 * in-game environment effects. Callers reach it through Instance, call Init once to read the saved
 * sound levels, create the AudioSources and subscribe to ad events, and then change music only by
 * assigning CurrentState. After Init, UpdateCoroutine runs every frame. It restarts sources at
 * fixed playback times, moves three power values toward the current state and copies them to the
 * source volumes. Entering End also starts a delayed fade-out of the in-game effects, and ads
 * force music and effects to off until they close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.ads;

using Services = quarefen.core.Services;

public class AudioManager : MonoBehaviour {

    /// <summary>
    /// We need to access the methods and properties of the AudioManager from everywhere, so we use this singleton design pattern.
    /// 
    /// For more explanations on the singleton pattern, see  http://unitypatterns.com/singletons/
    /// </summary>
	private static AudioManager instance = null ;
	/// <summary>
	/// Looks up an AudioManager in the loaded scenes when the cached reference is null or
	/// destroyed, since Unity's bool conversion is false for destroyed objects. If none exists it
	/// logs a warning and returns null.
	/// </summary>
	public static AudioManager Instance{
		get {
			if(!instance){
				instance = FindObjectOfType (typeof(AudioManager)) as AudioManager;
				if (!instance)
					Kilogger.Warn ("There is no AudioManager but one script is trying to access it");
			}
			return instance;
		}
	}

	/// <summary>
	/// These are created in Init, not assigned in the Inspector. All three play at once, and only
	/// their volumes decide which music is heard.
	/// </summary>
	AudioSource AudioSourceMenu, AudioSourceGame, AudioSourceEndGame;

    //Audio Clips pour les musiques professionelles dignes des grandes entreprises.
    /// <summary>
    /// The main menu music clip.
    /// </summary>
	public AudioClip MainMenuMusic;
    /// <summary>
    /// The game loop music clip.
    /// </summary>
	public AudioClip GameMenuMusic;
    /// <summary>
    /// The end game music clip.
    /// </summary>
	public AudioClip EndMenuMusic;

    /// <summary>
    /// The AudioMixerGroup to whom the main menu AudioSource is connected.
    /// </summary>
	public AudioMixerGroup mixerMainMenu;
    /// <summary>
    /// The AudioMixerGroup to whom the game loop AudioSource is connected.
    /// </summary>
	public AudioMixerGroup mixerGameLoop;
    /// <summary>
    /// The AudioMixerGroup to whom the end game AudioSource is connected.
    /// </summary>
	public AudioMixerGroup mixerEndGame;

    /// <summary>
	/// Spécifie la vitesse de transition de la musique MainMenu vers InGame.
	/// Le nombre renseigné doit être inférieur à 1.
    /// </summary>
	public float GameTransitionSpeed;
    /// <summary>
    /// Spécifie la vitesse de transition de la musique InGame vers GameOver
    /// Le nombre renseigné doit être inférieur à 1.
    /// </summary>
    public float EndTransitionSpeed;

   
    /// <summary>
    /// Holds the state seen on the previous UpdateCoroutine frame, so the first frame of Game can
    /// be detected. Init sets it to End, so the first Game frame after Init counts as an entry.
    /// </summary>
    GameStates previousState;
	/// <summary>
	/// La Game State actuel, utilisé pour déterminer quelle musique jouer à quel moment.
	/// </summary>
	public GameStates CurrentState;

    #region private variables

    private float MusicTimer;
	private int MusicTempo;

	/// <summary>
	/// Each is a 0..1 level that UpdateCoroutine moves a step per frame and copies to the matching
	/// AudioSource.volume.
	/// </summary>
	private float MainMusicPower = 0f;
	private float GameMusicPower = 0f;
	private float EndMusicPower = 0f;

	[Header ("InGame FX Management")]
	[Space]
	public AudioMixerGroup inGameFxAudioMixerGroup;
	private AudioMixer inGameFxAudioMixer;
    private static string GAMEFXVOLUME = "GameFxVolume";
    public readonly float inGameFxVolume = 0f;    //initial volume, must match the one set in the mixers
    public readonly float mutedVolumeValue = -80f;
    
    [Header("Music level management")]
	[Space]
	public AudioMixerGroup MusicAudioMixerGroup;
    private AudioMixer musicAudioMixer;
    [SerializeField]
    private float musicOffVolume = -80.0f;
    [SerializeField]
    private float musicLowVolume = -40.0f;
    [SerializeField]
    private float musicMediumVolume = -20.0f;
    [SerializeField]
    private float musicHighVolume = 0.0f;

    private static string MUSIC_VOLUME = "MusicVolume";    //needs to match the Exposed parameter in the Audio Mixer Group
    
    [Header("fx level management")]
	[Space]
	public AudioMixerGroup FxAudioMixerGroup;
    private AudioMixer fxAudioMixer;
    [SerializeField]
    private float fxOffVolume = -80.0f;
    [SerializeField]
    private float fxLowVolume = -40.0f;
    [SerializeField]
    private float fxMediumVolume = -20.0f;
    [SerializeField]
    private float fxHighVolume = 0.0f;

    private static string FX_VOLUME = "FxVolume";

    
    /// <summary>
    /// Makes Init do its setup once; later calls do nothing.
    /// </summary>
    private bool initDone = false;

    /// <summary>
    /// Holds the running End fade-out so that entering Main or Game can stop it partway.
    /// </summary>
    private Coroutine muteGameCoroutine;
    /// <summary>
    /// delay at which the game is muted between state change
    /// </summary>
    [Range(0, 5)]
    public float gameMuteDelay = 2;
    /// <summary>
    /// delay between the start of the muting and the complete muting of the game 
    /// </summary>
    [Range(0, 5)]
    public float attenuationDelay = 2;

    /// <summary>
    /// Works with muteGameCoroutine so the End fade-out starts at most once per stay in End. It is
    /// cleared on every Main or Game frame.
    /// </summary>
    private bool coroutinePerformed = false;

    [SerializeField] private AudioClip smallButtonIn;
    [SerializeField] private AudioClip bigButtonIn;
    [SerializeField] private AudioClip buttonOut;
    [SerializeField] private AudioMixerGroup buttonsMixer;

    private AudioSource buttonsSource;

    #endregion

    #region Unity methods

    /// <summary>
    /// Keeps the first AudioManager alive across scene loads and destroys any later copy, leaving a
    /// single instance.
    /// </summary>
    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        } else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Needs the SaveService registered in Services, AdsManager.Instance available and all mixer
    /// groups assigned. The mixers are read before SetFxLevel and SetMusicLevel run, because those
    /// return early while their mixer is null.
    /// </summary>
    public void Init()
    {
        if(!initDone)
        {
            SaveService save = Services.GetService<SaveService>();

            buttonsSource = gameObject.AddComponent<AudioSource>();
            buttonsSource.outputAudioMixerGroup = buttonsMixer;
            buttonsSource.playOnAwake = false;
            buttonsSource.loop = false;

            AudioSourceMenu = gameObject.AddComponent<AudioSource>();
            AudioSourceGame = gameObject.AddComponent<AudioSource>();
            AudioSourceEndGame = gameObject.AddComponent<AudioSource>();

            AudioSourceMenu.playOnAwake = false;
            AudioSourceGame.playOnAwake = false;
            AudioSourceEndGame.playOnAwake = false;

            previousState = GameStates.End;
            CurrentState = GameStates.Main;

            //setup inGame fx audio mixer group
            inGameFxAudioMixer = inGameFxAudioMixerGroup.audioMixer;

            //setup music audio mixer group
            musicAudioMixer = MusicAudioMixerGroup.audioMixer;

            //setup fx audio mixer group
            fxAudioMixer = FxAudioMixerGroup.audioMixer;

            SetFxLevel(save.Global.content.settings.FxLevel);
            SetMusicLevel(save.Global.content.settings.MusicLevel);

            //setup music states
            AudioSourceMenu.clip = MainMenuMusic;
            AudioSourceMenu.outputAudioMixerGroup = mixerMainMenu;

            AudioSourceGame.clip = GameMenuMusic;
            AudioSourceGame.outputAudioMixerGroup = mixerGameLoop;

            AudioSourceEndGame.clip = EndMenuMusic;
            AudioSourceEndGame.outputAudioMixerGroup = mixerEndGame;

            // The first UpdateCoroutine frame overwrites these volumes from the power values,
            // which all start at 0, so the menu music then fades in from silence.
            AudioSourceMenu.volume = 1f;
            AudioSourceGame.volume = 0f;
            AudioSourceEndGame.volume = 0f;

            AudioSourceMenu.Play();
            AudioSourceGame.Play();
            AudioSourceEndGame.Play();

            AdsManager.Instance.OnAdClosed += RestoreBackgroundAfterAd;
            AdsManager.Instance.OnAdDisplayed += MuteBackgroundForAd;

            StartCoroutine(UpdateCoroutine());

            initDone = true;
        }
    }

    /// <summary>
    /// Maps a SoundLevel to one of the serialized decibel values and writes it to the exposed
    /// MusicVolume parameter. For example, low writes -40 with the defaults. It does nothing before
    /// Init has read the mixer.
    /// </summary>
    public void SetMusicLevel(Settings.SoundLevel musicLevel)
    {
        if(!musicAudioMixer)
        {
            return;
        }

        switch (musicLevel)
        {
            case Settings.SoundLevel.high:
                musicAudioMixer.SetFloat(MUSIC_VOLUME, musicHighVolume);
                break;
            case Settings.SoundLevel.medium:
                musicAudioMixer.SetFloat(MUSIC_VOLUME, musicMediumVolume);
                break;
            case Settings.SoundLevel.low:
                musicAudioMixer.SetFloat(MUSIC_VOLUME, musicLowVolume);
                break;
            case Settings.SoundLevel.off:
                musicAudioMixer.SetFloat(MUSIC_VOLUME, musicOffVolume);
                break;
        }
    }

    /// <summary>
    /// Applies the same mapping as SetMusicLevel, but to the FxVolume parameter of the effects
    /// mixer.
    /// </summary>
    public void SetFxLevel(Settings.SoundLevel fxLevel) 
    {
        if (!fxAudioMixer)
        {
            return;
        }

        switch (fxLevel)
        {
            case Settings.SoundLevel.high:
                fxAudioMixer.SetFloat(FX_VOLUME, fxHighVolume);
                break;
            case Settings.SoundLevel.medium:
                fxAudioMixer.SetFloat(FX_VOLUME, fxMediumVolume);
                break;
            case Settings.SoundLevel.low:
                fxAudioMixer.SetFloat(FX_VOLUME, fxLowVolume);
                break;
            case Settings.SoundLevel.off:
                fxAudioMixer.SetFloat(FX_VOLUME, fxOffVolume);
                break;
        }
    }

    /// <summary>
    /// Loops once per frame until the component is destroyed. Unity's overloaded null check turns
    /// true after Destroy, which ends the loop.
    /// </summary>
    IEnumerator UpdateCoroutine()
    {
        while (this != null) {
            yield return new WaitForEndOfFrame ();
        
            // When the menu and end sources are not both playing and the state is not Game, all
            // three sources are restarted together from the start.
            if (AudioSourceMenu.isPlaying && AudioSourceEndGame.isPlaying){
            } else {
                if (CurrentState != GameStates.Game) {
                    AudioSourceEndGame.Stop ();
                    AudioSourceEndGame.Play ();

                    AudioSourceMenu.Stop ();
                    AudioSourceMenu.Play ();

                    AudioSourceGame.Stop ();
                    AudioSourceGame.Play ();
                }
            }

            // Once the menu source reaches 12.79 s, the menu and end music restart together. The
            // game source restarts with them only in Main or End and only while its power is 0.
            if (AudioSourceMenu.time >= 12.79) {
                AudioSourceMenu.Stop();
                AudioSourceMenu.Play();
                AudioSourceEndGame.Stop();
                AudioSourceEndGame.Play();
				
                if (CurrentState == GameStates.Main || CurrentState == GameStates.End) {
                    if (GameMusicPower <= 0) {
                        AudioSourceGame.Stop();
                        AudioSourceGame.Play();
                    }
                }
            }

            // In Game, the game track restarts on its own once it reaches 153.59 s.
            if (CurrentState == GameStates.Game && AudioSourceGame.time >= 153.59) {
                AudioSourceGame.Stop ();
                AudioSourceGame.Play ();
            }


            // In Main, any End fade-out is stopped, the in-game effects are kept muted on every
            // frame, and menu music fades up while the others fade down. With GameTransitionSpeed
            // 0.5 and 0.02 s frames, each power moves 0.01 per frame, so a full fade takes 2 s.
            if (CurrentState == GameStates.Main) {
                if (muteGameCoroutine != null)
                {
                    StopCoroutine (muteGameCoroutine);
                    muteGameCoroutine = null;
                }
                coroutinePerformed = false;

                inGameFxAudioMixer.SetFloat (GAMEFXVOLUME, mutedVolumeValue);

                MainMusicPower = Mathf.Clamp (MainMusicPower + Time.deltaTime * GameTransitionSpeed, 0f, 1f);
                GameMusicPower = Mathf.Clamp (GameMusicPower - Time.deltaTime * GameTransitionSpeed, 0f, 1f);
                EndMusicPower = Mathf.Clamp (EndMusicPower - Time.deltaTime * GameTransitionSpeed, 0f, 1f);
            }

            if (CurrentState == GameStates.Game) {
                if (muteGameCoroutine != null)
                {
                    StopCoroutine (muteGameCoroutine);
                    muteGameCoroutine = null;
                }
                coroutinePerformed = false;

                // The in-game effects are restored only on the first Game frame. A pause mute
                // applied during Game therefore lasts until RestoreEnvironementForPause.
                if (previousState != GameStates.Game) {
                    inGameFxAudioMixer.SetFloat (GAMEFXVOLUME, inGameFxVolume);
                }

                MainMusicPower = Mathf.Clamp (MainMusicPower - Time.deltaTime * GameTransitionSpeed, 0f, 1f);
                GameMusicPower = Mathf.Clamp (GameMusicPower + Time.deltaTime * GameTransitionSpeed, 0f, 1f);
                EndMusicPower = Mathf.Clamp (EndMusicPower - Time.deltaTime * GameTransitionSpeed, 0f, 1f);
            }

            // In End, the delayed effects fade-out starts once, and the powers move toward the end
            // music at EndTransitionSpeed.
            if (CurrentState == GameStates.End) {
                if (muteGameCoroutine == null && !coroutinePerformed){
                    muteGameCoroutine = StartCoroutine (muteGameCoroutineFunction ());
                }
                MainMusicPower = Mathf.Clamp (MainMusicPower - Time.deltaTime * EndTransitionSpeed, 0f, 1f);
                GameMusicPower = Mathf.Clamp (GameMusicPower - Time.deltaTime * EndTransitionSpeed, 0f, 1f);
                EndMusicPower = Mathf.Clamp (EndMusicPower + Time.deltaTime * EndTransitionSpeed, 0f, 1f);
            }

            AudioSourceMenu.volume = MainMusicPower;
            AudioSourceGame.volume = GameMusicPower;
            AudioSourceEndGame.volume = EndMusicPower;
            previousState = CurrentState;
        }
    }

    /// <summary>
    /// Waits gameMuteDelay seconds, then ramps the in-game effects parameter linearly from 0 toward
    /// mutedVolumeValue over attenuationDelay seconds. With the defaults, 1 s into the ramp it
    /// writes -80 * 1 / 2 = -40.
    /// </summary>
    IEnumerator muteGameCoroutineFunction()
    {
        Kilogger.Debug("Mutting environnment");
        coroutinePerformed = true;
        float timePassed = 0;
        yield return new WaitForSeconds(gameMuteDelay);
        while (timePassed < attenuationDelay){
            timePassed += Time.deltaTime;
            inGameFxAudioMixer.SetFloat (GAMEFXVOLUME, mutedVolumeValue * timePassed / attenuationDelay);
            yield return new WaitForEndOfFrame();
        }
    }

    public void MuteEnvironmentForPause()
    {
        inGameFxAudioMixer.SetFloat(GAMEFXVOLUME, mutedVolumeValue);
    }

    public void RestoreEnvironementForPause()
    {
        inGameFxAudioMixer.SetFloat(GAMEFXVOLUME, inGameFxVolume);
    }

    public void MuteBackgroundForAd()
    {
        SetMusicLevel(Settings.SoundLevel.off);
        SetFxLevel(Settings.SoundLevel.off);
    }

    /// <summary>
    /// Reads the levels from the save again, so the player's chosen settings replace the forced off
    /// levels.
    /// </summary>
    public void RestoreBackgroundAfterAd()
    {
        SaveService save = Services.GetService<SaveService>();

        SetMusicLevel(save.Global.content.settings.MusicLevel);
        SetFxLevel(save.Global.content.settings.FxLevel);
    }

    #endregion

    #region Sound methods

    public void ButtonClick()
    {
        buttonsSource.PlayOneShot(smallButtonIn);
    }

    public void BigButtonClick()
    {
        buttonsSource.PlayOneShot(bigButtonIn);
    }

    public void ButtonRelease()
    {
        buttonsSource.PlayOneShot(buttonOut);
    }

    #endregion

    #region Game state management

    /// <summary>
    /// Each state selects which power value UpdateCoroutine raises.
    /// </summary>
    public enum GameStates
    {
        Main,
        Game,
        End
    }

    #endregion

}
