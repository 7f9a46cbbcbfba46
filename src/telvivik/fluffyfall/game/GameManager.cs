/*
 * Runs one round of the falling game from setup to end screen. Init wires the fluffy's death and
 * ice events, the score display listener and the tube pools, and must run before StartGame, which
 * uses the services, fluffy, camera and ice manager it fetches. StartGame resets fluffy, score and
 * UI, picks a challenge and runs StartupLoop until the player first moves; LaunchGameLoop then
 * switches to classic or challenge gameplay and runs GameLoop every frame. A death goes through
 * OnGameLost, which either offers one ad-paid revive (rewind, then ReviveLoop) or runs the end
 * flow: analytics, missions, UI and a delayed save.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;
using quarefen.core;
using quarefen.talvetia.commons;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.ui;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.skins;
using Attribute = telvivik.fluffyfall.skins.Attribute;

namespace telvivik.fluffyfall.game
{
  public class GameManager : MonoBehaviour
  {
    /// <summary>
    /// PlayerPrefs key holding a running count of ended games; EndGameUpdateRatePopup increments it
    /// and nothing in this class reads it back for a decision.
    /// </summary>
    private const string GAME_PLAYED_SINCE_LAST_PROMPT = "GAME_PLAYED_SINCE_LAST_PROMPT";

    private static GameManager instance;
    public static GameManager Instance
    {
      get
      {
        // Unity's overloaded bool test also treats a destroyed GameManager as missing, so a stale
        // reference triggers a fresh scene search; if none is found the getter warns and returns
        // null.
        if (!instance)
        {
          instance = FindObjectOfType<GameManager>();
          if (!instance)
          {
            Kilogger.Warn("There is no GameManager but one script is trying to access it");
          }
        }
        return instance;
      }
    }

    SaveService saveService;

    #region Inspector
    
    [Header("Gameplay Setup")]
    [SerializeField] private GameplaySetup pregameGameplay;
    [SerializeField] private GameplaySetup gameplaySetup;
    /// <summary>
    /// Delay before tubes stop pooling once a game has ended, so the tubes stay on screen while the
    /// end UI comes in.
    /// </summary>
    [SerializeField] [Range(0, 5)]  private float clearTubesDelay = 1.0f;

    /// <summary>
    /// Set by StartGame; true when a failed challenge is replayed, which keeps the current
    /// challenge and pools and skips mission setup and the saved skin.
    /// </summary>
    bool retryChallenge = false;

    /// <summary>
    /// Delay after LaunchGameLoop before points and mission progress start counting.
    /// </summary>
    [SerializeField] [Range(0, 5)] float startGameDelay;

    /// <summary>
    /// Gate read by UpdateScore; false from StartGameResetScore until StartCountingPointsCoroutine
    /// opens it.
    /// </summary>
    bool startAcknowledgePoints = false;

    [Header ("Pooling")]
    [SerializeField] private TubesPool tubesPool;
    [SerializeField] private GoldPooling goldPooling;

    [Header("Fluffy")]
    private FluffyManager fluffy;
    private CameraFollow fluffyCamera;

    [Header("Fog")]
    [SerializeField] [Range(0,200)]  private float fogDistanceStartup;
    [SerializeField] [Range(0,200)]  private float fogDistanceGame;
    [SerializeField] [Range(0,10)] private float fogAnimationTime;
    /// <summary>
    /// Time scale reached at the end of the slow-motion tween before the revive screen appears.
    /// </summary>
    [SerializeField] private float slowMotionFinalValue;

    [Header ("Revive")]
    [SerializeField] private float slowMotionInitialValue = 1.0f;
    [SerializeField] private float slowMotionDuration = 1.0f;
    /// <summary>
    /// Passed to tubesPool.PopBehind to decide how far back the fluffy is rewound on revive.
    /// </summary>
    [SerializeField] private float moveBackDistance = 30.0f;
    /// <summary>
    /// Duration of the rewind tweens and of the unscaled delay before the revive loop starts.
    /// </summary>
    [SerializeField] private float moveBackTime = 2.0f;

    #endregion

    #region Variables
    /// <summary>
    /// True only while StartupLoop waits for the first move; the decline callback uses it to show
    /// the mission UI only if play has not begun.
    /// </summary>
    bool IsInStartupLoop = false;
    IceManager iceManager;
    /// <summary>
    /// Becomes true once the score passes the saved best outside an accepted challenge, or from the
    /// start when the saved best is 0; it stops the banner repeating and picks the best score shown
    /// on revive and end screens.
    /// </summary>
    bool bestScoreBeaten;
    #endregion

    #region Properties
    /// <summary>
    /// Set only by SwitchGameplay; its acceleration curve and pointsPerMeter drive fall speed and
    /// scoring.
    /// </summary>
    public GameplaySetup CurrentGameplay { get; private set; }
    #endregion

    #region Score & Time

    /// <summary>
    /// Created fresh by each StartGame, counts gold popped and collected during the round, and is
    /// completed and sent in EndGameSendAnalytics.
    /// </summary>
    telvivik.fluffyfall.analytics.GameEvent gameEvent;

    public event Action<float> OnScoreChanged;
    public event Action OnGameInit;
    public event Action OnGameLostEvent;
    public event Action OnGamePaused;
    public event Action OnGameResumed;

    private float currentGameTime;
    #endregion

    /// <summary>
    /// Holds whichever loop coroutine is running (startup, game or revive) so it can be stopped on
    /// its own without touching other coroutines.
    /// </summary>
    IEnumerator currentLoop;

    #region Monobehaviour
    /// <summary>
    /// Keeps a single instance: a second GameManager destroys its whole GameObject, while the first
    /// one registers itself.
    /// </summary>
    private void Awake()
    {
      if (instance != null)
      {
        if (instance != this)
          Destroy(gameObject);
      }
      else
      {
        instance = this;
      }
    }
    #endregion

    #region Interface

    public Challenge CurrentChallenge { get; private set; }
    /// <summary>
    /// A picked challenge starts unaccepted, so this stays false until the player accepts it or a
    /// retry reuses an accepted one.
    /// </summary>
    public bool IsInChallenge { get { return CurrentChallenge && CurrentChallenge.Accepted; } }

    public GoldPooling GoldPooling
    {
      get
      {
        return goldPooling;
      }
    }

    public FluffyManager Fluffy
    {
      get
      {
        return fluffy;
      }
    }

    public Camera GameCamera
    {
      get
      {
        // fluffyCamera is only assigned in Init, so this getter cannot be used before Init.
        return fluffyCamera.Camera;
      }
    }

    /// <summary>
    /// True while a startup, game or revive loop runs; OnGameLost clears it and uses it to ignore a
    /// second death.
    /// </summary>
    public bool Ingame { get; private set; }

    public IceManager IceManager
    {
      get
      {
        return iceManager;
      }
    }

    public void Init()
    {
      Kilogger.Debug("GAME MANAGER :: INIT GAME");

      saveService = quarefen.core.Services.GetService<SaveService>();

      fluffyCamera = GetComponentInChildren<CameraFollow>();

      fluffy = GetComponentInChildren<FluffyManager>();
      fluffy.SetIdle();
      fluffy.OnFluffyDeath += OnGameLost;
      fluffy.OnIceCollision += OnIceCollision;

      UIManager.Instance.GameUI.HidePauseButton();

      // Outside an accepted challenge, the best-score UI is shown once the score exceeds 90% of
      // the saved best, e.g. a best of 1000 triggers above 900; the score display is updated in
      // every case.
      OnScoreChanged += delegate (float newScore)
      {
        if(CurrentChallenge == null || !CurrentChallenge.Accepted)
        {
          if(currentScore > saveService.Save.BestScore * 0.9f)
          {
            UIManager.Instance.GameUI.ShowBestScore();
          }
        }

        UIManager.Instance.GameUI.UpdateScore(newScore);
      };

      // The IceManager sits on this same GameObject and is tied to the game UI's ice display and
      // to the fluffy's appearance.
      iceManager = GetComponent<IceManager>();
      iceManager.Init(UIManager.Instance.GameUI.IceManager, Fluffy.Appearance);

      // Loads the pregame tubes up front so StartGame can switch to them at once.
      tubesPool.CreateAndLoadPool(pregameGameplay);
      tubesPool.LoadRewindPool();
    }

    public void StartGame(bool retryChallenge = false)
    {
      Kilogger.Debug("GAME MANAGER :: START GAME");

      // Stops coroutines and tube pooling left over from a previous round before anything is
      // reset, and GC.Collect forces a full collection at this point between rounds.
      StopAllCoroutines();
      tubesPool.StopPooling();

      System.GC.Collect();

      GameCamera.enabled = true;

      // Cleared every round so CanShowRevive again allows one revive.
      wasRevived = false;
      this.retryChallenge = retryChallenge;

      // On retry the challenge stays accepted and no accept button is shown, so it is marked
      // started here.
      if(this.retryChallenge && CurrentChallenge)
      {
        CurrentChallenge.SetChallengeStarted();
      }

      if (OnGameInit != null)
        OnGameInit();

      StopAllCoroutines();

      StartGamePrepareFluffy();

      StartGameResetScore();

      // A retry keeps the pools already loaded; a fresh game loads the classic gameplay now so
      // LaunchGameLoop can switch to it later.
      if(!retryChallenge)
      {
        tubesPool.CreateAndLoadPool(gameplaySetup);
      }

      // Resetting tubes here rebuilds the column for the pregame setup.
      SwitchGameplay(pregameGameplay, true);

      tubesPool.StartPooling();

      // A retry keeps CurrentChallenge; only a fresh game picks and loads a new one.
      if(!retryChallenge)
      {
        PickAndLoadChallenge();
      }

      // Removing before adding keeps exactly one subscription of each handler however often
      // StartGame runs.
      goldPooling.OnGoldPopped -= GoldPoped;
      goldPooling.OnGoldPopped += GoldPoped;

      goldPooling.OnGoldCollected -= GoldCollected;
      goldPooling.OnGoldCollected += GoldCollected;

      // Cleared here and set again by StartGamePrepareUI on a retry or when the player accepts.
      UIManager.Instance.GameUI.SetIsChallenge(false);

      StartGamePrepareUI();

      AudioManager.Instance.CurrentState = AudioManager.GameStates.Game;

      iceManager.ResetIce();

      // Missions are only set up on fresh games; accepting a challenge removes them again in
      // OnChallengeAccepted.
      if(!retryChallenge)
      {
        MissionsAndAchievementsManager.Instance.SetupMission();
        MissionsAndAchievementsManager.Instance.OnGameStart();
      }

      // Records the saved skin's name, which for a random skin differs from the skin actually
      // shown.
      gameEvent = new analytics.GameEvent 
      { 
        fluffyPlayed = saveService.Save.Skin.name
      };
      
      StartPregameLoop();
    }

    /// <summary>
    /// Draws a new challenge, always unaccepted, loads its gameplay pool and unloads the previous
    /// challenge's pool unless both share the same gameplay; e.g. two challenges with the same
    /// setup keep the loaded pool. If the service returns none, only the old pool is unloaded.
    /// </summary>
    private void PickAndLoadChallenge()
    {
      Challenge previousChallenge = CurrentChallenge;
      CurrentChallenge = quarefen.core.Services.GetService<ChallengeService>().GetChallenge();

      if(CurrentChallenge)
      {
        CurrentChallenge.Accepted = false;
      }

      if(CurrentChallenge)
      {
        tubesPool.CreateAndLoadPool(CurrentChallenge.Config.gameplay);
      }

      if(previousChallenge)
      {
        if(CurrentChallenge)
        {
          if(previousChallenge.Config.gameplay != CurrentChallenge.Config.gameplay)
          {
            tubesPool.Unload(previousChallenge.Config.gameplay);
          }
        }
        else
        {
          tubesPool.Unload(previousChallenge.Config.gameplay);
        }
        
      }
    }

    /// <summary>
    /// A fresh game uses the saved skin: a random-attribute skin shows a random skin at scale 1, a
    /// big skin scales to 1.5. A retry takes skin and scale from the challenge config, so
    /// CurrentChallenge must be set then.
    /// </summary>
    private void StartGamePrepareFluffy()
    {
      fluffy.transform.localScale = Vector3.one;
      fluffy.ResetFluffy();
      fluffy.SetControlled();

      fluffyCamera.Enable();
      fluffyCamera.ResetPosition();
      
      if(!retryChallenge)
      {
        if(saveService.Save.Skin.HasAttribute(Attribute.random))
        {
          fluffy.Appearance.SetSkin(DataManager.Instance.Skins.GetRandomSkin());
        }
        else
        {
          fluffy.Appearance.SetSkin(saveService.Save.Skin);
          
          if(saveService.Save.Skin.HasAttribute(Attribute.big))
          {
            fluffy.transform.localScale = Vector3.one * 1.5f;
          }
          else
          {
            fluffy.transform.localScale = Vector3.one;
          }
        }
      }
      else
      {
        if(CurrentChallenge.Config.setSkin)
        {
          fluffy.Appearance.SetSkin(DataManager.Instance.Skins[CurrentChallenge.Config.challengeSkinId]);
        }

        if(CurrentChallenge.Config.gameplay.changeFluffySize)
        {
          fluffy.transform.localScale = Vector3.one * CurrentChallenge.Config.gameplay.fluffyScale;
        }
        else
        {
          fluffy.transform.localScale = Vector3.one;
        }
      }
    }

    /// <summary>
    /// A saved best of 0 marks the best score as already beaten, so no banner shows but the end
    /// flow still treats the score as a new best.
    /// </summary>
    private void StartGameResetScore()
    {
      TotalDistance = 0.0f;
      currentScore = 0.0f;
      currentGameTime = 0.0f;
      bestScoreBeaten = saveService.Save.BestScore == 0;

      // Pushes the zero score to listeners so the display resets before play.
      if(OnScoreChanged != null)
        OnScoreChanged(currentScore);

      startAcknowledgePoints = false;
    }

    /// <summary>
    /// A fresh game with a challenge shows the accept button; declining hides it and shows missions
    /// only while still in the startup loop. A fresh game without a challenge hides the challenge
    /// HUD. A retry goes straight to the objective panel.
    /// </summary>
    private void StartGamePrepareUI()
    {
      Kilogger.Debug("GAME MANAGER :: PREPARING UI");
      UIManager.Instance.GameUI.WaterEffect.SlideOut();
      UIManager.Instance.ShowGameUI();

      UIManager.Instance.GameUI.HidePauseButton();

      UIManager.Instance.GameUI.EnableHint();

      if(!retryChallenge)
      {
        if(CurrentChallenge != null)
        {
          UIManager.Instance.GameUI.ChallengeHUD.Prepare(CurrentChallenge);
          UIManager.Instance.GameUI.ChallengeHUD.Show();

          UIManager.Instance.GameUI.ChallengeHUD.ShowChallengeButton(delegate(bool accepted)
          {
            if(accepted)
            {
              UIManager.Instance.GameUI.HideBestScore();
              UIManager.Instance.GameUI.SetIsChallenge(true);
              OnChallengeAccepted();
            }
            else
            {
              UIManager.Instance.GameUI.ChallengeHUD.HideChallengesButtonAnim();

              if(IsInStartupLoop)
              {
                UIManager.Instance.GameUI.MissionUI.Show();
              }
            }
          });
        }
        else
        {
          UIManager.Instance.GameUI.ChallengeHUD.Hide();
          UIManager.Instance.GameUI.MissionUI.Show();
        }
      }
      else
      {
        UIManager.Instance.GameUI.SetIsChallenge(true);

        UIManager.Instance.GameUI.HideBestScore();

        UIManager.Instance.GameUI.ChallengeHUD.Prepare(CurrentChallenge);
        UIManager.Instance.GameUI.ChallengeHUD.Show();
        UIManager.Instance.GameUI.ChallengeHUD.ShowObjectivePanel();
        ScoreStepsManager.Instance.SetChallengeStep();
      }
    }

    public float TotalDistance { get; private set; }
    /// <summary>
    /// Accumulated from fall movement in UpdateScore and kept as a float; displays and saves cast
    /// it to int.
    /// </summary>
    public float currentScore { get; private set; }
    #endregion
    #region Launch Game Loops

    /***
     * Starts a pregame loop that updates all the various UI elements
     * Is based on a ready state achieved by checking player inputs
     ***/
    private void StartPregameLoop()
    {
      // Set before the loop so a death during the pregame phase is handled by OnGameLost.
      Ingame = true;

      // One update before the first frame; UpdateScore adds nothing yet because the points gate is
      // closed.
      UpdatePlayTime();
      UpdateSpeed();
      UpdateScore();

      if(currentLoop != null)
        StopCoroutine(currentLoop);

      currentLoop = StartupLoop(); 
      
      StartCoroutine(currentLoop);
    }

    /// <summary>
    /// Stops only the tracked loop, leaving StartCountingPointsCoroutine running, and needs
    /// currentLoop to have been set.
    /// </summary>
    private void StopCurrentLoop()
    {
      Kilogger.Debug("GAME MANAGER :: STOP CURRENT LOOP");
      StopCoroutine(currentLoop);
    }

    private IEnumerator StartupLoop()
    {
      Kilogger.Debug ("GAME MANAGER :: STARTUP LOOP STARTED");

      IsInStartupLoop = true;

      RenderSettings.fogEndDistance = fogDistanceStartup;

      // Updates distance each frame until the fluffy first moves; the challenge only receives
      // positions once accepted.
      while (true)
      {
        UpdateDistance();

        if (Fluffy.HasMoved)
          break;

        yield return null;
      }

      IsInStartupLoop = false;

      UIManager.Instance.GameUI.DisableHint();
      UIManager.Instance.GameUI.ShowPauseButton();

      // A challenge accepted before the first move subscribes OnChallengeWon here; it is
      // unsubscribed in GameLostToEndGame and OnDestroy. Otherwise the challenge button goes and
      // missions show briefly.
      if(CurrentChallenge && CurrentChallenge.Accepted)
      {
        UIManager.Instance.GameUI.ChallengeHUD.ObjectivePanelShowScoreOnly();
        CurrentChallenge.OnWin += OnChallengeWon;
      }
      else
      {
        UIManager.Instance.GameUI.ChallengeHUD.HideChallengesButtonAnim();
        UIManager.Instance.GameUI.MissionUI.Show();
        UIManager.Instance.GameUI.MissionUI.Hide(3);
      }

      Kilogger.Debug ("GAME MANAGER :: STARTUP LOOP ENDED");

      LaunchGameLoop();
    }

    /// <summary>
    /// Can run during the startup loop from the accept button: marks the challenge accepted, swaps
    /// missions out and tweens skin and size. Scale returns to 1 when the challenge does not set
    /// one, undoing a big skin's 1.5.
    /// </summary>
    private void OnChallengeAccepted()
    {
      CurrentChallenge.Accepted = true;
      UIManager.Instance.GameUI.ChallengeHUD.ShowObjectivePanel();
      ScoreStepsManager.Instance.SetChallengeStep();

      MissionsAndAchievementsManager.Instance.UnSetupMission();

      if(CurrentChallenge.Config.setSkin)
      {
        ChangeSkinIngame(DataManager.Instance.Skins[CurrentChallenge.Config.challengeSkinId]);
      }

      if(CurrentChallenge.Config.gameplay.changeFluffySize)
      {
        ChangeFluffyScaleIngame(CurrentChallenge.Config.gameplay.fluffyScale);
      }
      else
      {
        ChangeFluffyScaleIngame(1.0f);
      }

      CurrentChallenge.SetChallengeStarted();
    }

    private void OnChallengeDeclined()
    {

    }

    /// <summary>
    /// Tweens scale over 0.5 with an InOutBack ease and calls the optional callback when the tween
    /// completes.
    /// </summary>
    private void ChangeFluffyScaleIngame(float fluffyScale, Action callback = null)
    {
      Kilogger.Debug("GAME MANAGER :: CHANGE FLUFFY SCALE");
      fluffy.transform.DOScale(fluffyScale, 0.5f).SetEase(Ease.InOutBack).OnComplete(() =>
      {
        if (callback != null)
          callback();
      });
    }

    /// <summary>
    /// resetTubes is true only at StartGame; mid-game switches keep the tubes already placed.
    /// </summary>
    private void SwitchGameplay(GameplaySetup setup, bool resetTubes)
    {
      CurrentGameplay = setup;
      tubesPool.SwitchPool(setup, resetTubes);
    }

    private void ChangeSkinIngame(Skin skin, Action callback = null)
    {
      fluffy.Appearance.ChangeSkin(skin, callback);
    }

    /**
     * Launch the gameplay loops
     */
    private void LaunchGameLoop()
    {
      if (CurrentChallenge && CurrentChallenge.Accepted)
      {
        Kilogger.Debug("GAME MANAGER :: STARTING CHALLENGE GAMEPLAY " + CurrentChallenge.Config.name);
        SwitchGameplay(CurrentChallenge.Config.gameplay, false);
        tubesPool.Unload(gameplaySetup);
        CurrentChallenge.SetGameStarted();
      }
      else
      {
        Kilogger.Debug("GAME MANAGER :: STARTING CLASSIC GAMEPLAY");
        SwitchGameplay(gameplaySetup, false);
        if(CurrentChallenge != null)
        {
          tubesPool.Unload(CurrentChallenge.Config.gameplay);
        }
      }

      tubesPool.IncreaseBufferToIngame();

      if(currentLoop != null)
        StopCoroutine(currentLoop);

      // Not stored in currentLoop, so StopCurrentLoop leaves it running; OnGameLost's
      // StopAllCoroutines does stop it.
      StartCoroutine(StartCountingPointsCoroutine());

      currentLoop = GameLoop(); 

      StartCoroutine(currentLoop);

      DOTween.To(() => RenderSettings.fogEndDistance, (v) => RenderSettings.fogEndDistance = v, fogDistanceGame, fogAnimationTime);
      // Widens the camera field of view to 100 over 1.4 as play starts.
      fluffyCamera.FovTo(100.0f, 1.4f);
    }


    /// <summary>
    /// WaitForSeconds runs on scaled time, so pausing delays the start of scoring.
    /// </summary>
    IEnumerator StartCountingPointsCoroutine() 
    {
      yield return new WaitForSeconds(startGameDelay);
      startAcknowledgePoints = true;
      MissionsAndAchievementsManager.Instance.StartAcknowlegdeProgression();
    }
    /***
     * Starts the main loop of the game.
     * Updates global datas
     ***/
    private IEnumerator GameLoop()
    {
      Kilogger.Debug("GAME MANAGER :: GAME LOOP STARTED");

      // Runs until stopped by OnGameLost, QuitGame or a new StartGame.
      while (true)
      {
        UpdateDistance();
        UpdatePlayTime();
        UpdateSpeed();
        UpdateScore();

        yield return null;
      }
    }

    /***
     * Adds the points scored since the last frame to the current total score
     ***/
    private void UpdateScore()
    {
      // Each frame adds pointsPerMeter times the fall movement, e.g. 2 points per meter and 0.5 m
      // fallen gives 1 point. An accepted challenge receives only the total; otherwise missions
      // are fed and the best-score banner shows once per game.
      if (startAcknowledgePoints)
      {
        float deltaScore = CurrentGameplay.pointsPerMeter * Fluffy.FallDeltaPosition.magnitude;
        currentScore += deltaScore;

        if(CurrentChallenge && CurrentChallenge.Accepted)
        {
          CurrentChallenge.UpdateScore(currentScore);
        }
        else
        {
          MissionsAndAchievementsManager.Instance.OnPointScored(deltaScore);
          MissionsAndAchievementsManager.Instance.OnBestScore(currentScore);
          MissionsAndAchievementsManager.Instance.OnDistanceFall(Fluffy.FallDeltaPosition.magnitude);
          
          if(currentScore > saveService.Save.BestScore && !bestScoreBeaten)
          {
            UIManager.Instance.GameUI.DisplayBestScoreBanner((int)currentScore);
            bestScoreBeaten = true;
          }
        }

        if(OnScoreChanged != null)
          OnScoreChanged(currentScore);
      }
    }

    /***
     * Updates current amount of time spent in game
     ***/
    private void UpdatePlayTime()
    {
      // Uses scaled delta time, so time paused at a time scale of 0 is not counted.
      currentGameTime += Time.deltaTime;
    }

    private void UpdateDistance()
    {
      if(CurrentChallenge && CurrentChallenge.Accepted)
      {
        CurrentChallenge.UpdatePosition(Fluffy.DeltaPosition, Fluffy.FallDeltaPosition, Fluffy.HorizontalDeltaPosition);
      }

      // Depth is the negated height, e.g. y = -120 gives 120, so falling down increases it.
      TotalDistance = -fluffy.transform.position.y;
    }

    private void UpdateSpeed()
    {
      UpdateFallSpeed();
    }

    private void UpdateFallSpeed()
    {
      // Base speed comes from the gameplay curve at the current score. For early speed-down skins
      // the multiplier rises from earlySpeedDownMultiplier at score 0 to 1 at earlyGameLimit, e.g.
      // 0.5, limit 1000, score 500 gives 0.75. Speed-up applies only outside challenges; a skin
      // with both only gets speed-down.
      float targetSpeed = CurrentGameplay.acceleration.Evaluate(currentScore);

      if(fluffy.Appearance.Skin.HasAttribute(Attribute.earlySpeedDown))
      {
        if(currentScore < DataManager.Instance.Skins.earlyGameLimit)
        {
          targetSpeed *= Mathf.Lerp(DataManager.Instance.Skins.earlySpeedDownMultiplier, 1.0f, currentScore / DataManager.Instance.Skins.earlyGameLimit);
        }
      }
      else if(fluffy.Appearance.Skin.HasAttribute(Attribute.earlySpeedUp))
      {
        if(!IsInChallenge)
        {
          if(currentScore < DataManager.Instance.Skins.earlyGameLimit)
          {
            targetSpeed *= Mathf.Lerp(DataManager.Instance.Skins.earlySpeedUpMultiplier, 1.0f, currentScore / DataManager.Instance.Skins.earlyGameLimit);
          }
        }
      }

      
      fluffy.SetFallSpeed(targetSpeed);
    }
    #endregion

    #region Event Management
    
    /// <summary>
    /// Checks the saved skin's attribute, not the skin on screen; with it each pickup counts
    /// goldValueMultiplier times, e.g. 3 gives three gold.
    /// </summary>
    private void GoldCollected()
    {
      if(saveService.Save.HasSkinAttribute(Attribute.goldValueUp))
      {
        for(int i = 0; i < DataManager.Instance.Skins.goldValueMultiplier; i++)
        {
          OneGoldCollected();
        }
      }
      else
      {
        OneGoldCollected();
      }
    }

    /// <summary>
    /// Each unit updates analytics, the UI counter, the save and missions together.
    /// </summary>
    private void OneGoldCollected()
    {
      gameEvent.goldCollected = gameEvent.goldCollected + 1;
      UIManager.Instance.GameUI.AddOneGold();
      saveService.Save.AddOneGold();
      MissionsAndAchievementsManager.Instance.OnGatherGold();
    }

    private void GoldPoped()
    {
      gameEvent.goldPopped = gameEvent.goldPopped + 1;
    }

    private void OnIceCollision()
    {
      iceManager.AddIce();
    }

    /// <summary>
    /// Stops the fluffy and after a delay of 1.0 routes the win through OnGameLost as an obstacle
    /// death; CanShowRevive excludes challenges, so this always reaches the end flow.
    /// </summary>
    private void OnChallengeWon()
    {
      fluffy.SetIdle();
      this.DelayInvoke(() => 
      {
        OnGameLost(ObstacleType.Obstacle);
      }, 1.0f);
     
    }

    void OnDestroy()
    {
      if(CurrentChallenge)
      {
        CurrentChallenge.OnWin -= OnChallengeWon;
      }
    }

    /// <summary>
    /// Sets Ingame again and starts the revive loop; the earlier loop was already stopped in
    /// OnGameLost.
    /// </summary>
    private void StartReviveLoop(float reviveDistance)
    {
      Kilogger.Debug("GAME MANAGER :: START REVIVE LOOP UNTIL " + reviveDistance + ", CURRENT DISTANCE IS " + TotalDistance);

      Ingame = true;

      fluffy.SetControlled();
      currentLoop = ReviveLoop(reviveDistance);
      UIManager.Instance.GameUI.ShowPauseButton();
      UIManager.Instance.GameUI.EnableHint();
      StartCoroutine(currentLoop);
    }

    /// <summary>
    /// First holds fall speed at 0 until the player moves, then ramps the speed back until the
    /// rewound fluffy reaches the depth of its death and hands over to GameLoop. UpdateScore is not
    /// called here, so the replayed stretch earns no points.
    /// </summary>
    private IEnumerator ReviveLoop(float reviveDistance)
    {
      float initialDistance = TotalDistance;

      while (true)
      {
        if (Fluffy.HasMoved)
        {
          Kilogger.Debug("GAME MANAGER :: REVIVE LOOP FLUFFY HAS MOVED ");
          UIManager.Instance.GameUI.DisableHint();
          break;
        }

        fluffy.SetFallSpeed(0);

        yield return null;
      }

      while (true)
      {
        UpdateDistance();
        ReviveLoop_UpdateFallSpeed(TotalDistance, reviveDistance, initialDistance);
        UpdatePlayTime();

        if (TotalDistance >= reviveDistance)
        {

          Kilogger.Debug("GAME MANAGER :: REVIVE LOOP ENDED AT " + TotalDistance);

          // Replacing currentLoop lets later stops reach the new GameLoop; this coroutine then
          // ends via break.
          currentLoop = GameLoop();

          StartCoroutine(currentLoop);
          break;
        }

        yield return null;
      }
    }

    /// <summary>
    /// ratio runs from 0 at the rewind point to 1 at the death depth and Mathf.Lerp clamps it, so
    /// speed moves from 500 to the curve value; e.g. start 470, target 500, current 485 gives ratio
    /// 0.5, halfway.
    /// </summary>
    private void ReviveLoop_UpdateFallSpeed(float currentDistance, float targetDistance, float initialDistance)
    {
      float ratio = (currentDistance - initialDistance)/(targetDistance - initialDistance);
      float speed = Mathf.Lerp(500,CurrentGameplay.acceleration.Evaluate(currentScore),ratio);
      fluffy.SetFallSpeed(speed);
    }

    /***
     * Restarts the game
     * This method is called when player restarts a game while still ingame
     ***/
    public void RestartGame()
    {
      // Tears down ice, gold handlers, fluffy control and pooling, then runs the full StartGame
      // reset.
      UIManager.Instance.GameUI.MissionUI.Hide(0);
      iceManager.ResetIce();
      goldPooling.OnGoldPopped -= GoldPoped;
      goldPooling.OnGoldCollected -= GoldCollected;
      fluffy.SetIdle();
      tubesPool.StopPooling();

      StartGame();
    }

    /***
     * Quits the game
     * This method is called when player hit quit game while ingame
     ***/
    public void QuitGame()
    {
      // Stops only the tracked loop before handing over to the application manager's quit.
      iceManager.ResetIce();
      goldPooling.OnGoldCollected -= GoldCollected;
      goldPooling.OnGoldPopped -= GoldPoped;

      fluffy.SetIdle();

      StopCurrentLoop();
      ApplicationManager.Instance.QuitGame();
    }
    
    /***
     * Makes the game stop time
     ***/
    public void Pause()
    {
      // Loops keep running at a time scale of 0 but see zero delta time; tweens marked
      // SetUpdate(true) still advance.
      Time.timeScale = 0;

      if (OnGamePaused != null)
        OnGamePaused();
    }
    
    /***
     * Makes the game resume
     ***/
    public void UnPause()
    {
      // Restores control before setting the time scale to 1, whatever value was set before
      // pausing.
      Fluffy.UnPauseControl();
      Time.timeScale = 1;

      if (OnGameResumed != null)
        OnGameResumed();
    }
    #endregion

    bool CanShowRevive
    {
      get
      {
        // Needs remote permission, no accepted challenge, no revive yet this round and a score
        // strictly above the remote minimum; the ad is only checked if all of these pass.
        ReviveRemoteData reviveConfig = quarefen.core.remote.RemoteModels.GetRemoteModel<ReviveRemoteData>();

        return  reviveConfig.isReviveAllowed && !IsInChallenge &&
                !wasRevived && currentScore > reviveConfig.minScoreToRevive &&
                AdsManager.Instance.IsAdAvailable(AdsVideoEnum.ingame_revive);
      }
    }

    /// <summary>
    /// Reached from the fluffy's death event and from a challenge win; with Ingame already false
    /// the call is ignored, so two deaths in a row end the game once.
    /// </summary>
    private void OnGameLost(ObstacleType obstacleDeath)
    {
      Kilogger.Debug("GAME MANAGER :: ON GAME LOST");

      if(!Ingame)
      {
        Kilogger.Warn("GAME MANAGER :: DEAD TWICE, NOT SENDING SECOND DEATH");
        return;
      }

      Ingame = false;

      AudioManager.Instance.CurrentState = AudioManager.GameStates.End;

      // StopCurrentLoop ends the active loop and StopAllCoroutines also ends the points counter.
      StopCurrentLoop();
      StopAllCoroutines();

      this.DelayInvoke(() =>
      {
        iceManager.ResetIce();
      }, 1);
      

      GameLostDisableGameUI();

      if(CanShowRevive)
      {
        Kilogger.Info("GAME MANAGER :: SHOW REVIVE");

        GameLostToRevive(obstacleDeath);
      }
      else
      {
        Kilogger.Info("GAME MANAGER :: SHOW END GAME");

        GameLostToEndGame(obstacleDeath);
      }
    }

    /// <summary>
    /// Hides in-game controls and writes the final score to the display.
    /// </summary>
    private void GameLostDisableGameUI()
    {
      UIManager.Instance.GameUI.HidePauseButton();
      UIManager.Instance.GameUI.DisableHint();

      UIManager.Instance.GameUI.MissionUI.Hide(0);
      UIManager.Instance.GameUI.UpdateScore(currentScore);
    }

    /// <summary>
    /// Rebuilt for each revive offer and sent once per outcome: declined, ad rewarded or ad failed.
    /// </summary>
    private analytics.PointcutEvent revivePointcutEvent;

    private void GameLostToRevive(ObstacleType obstacleDeath)
    {
      revivePointcutEvent = new analytics.PointcutEvent
      {
        pointcut = AdsVideoEnum.ingame_revive.ToString(),
        skipped = false,
        triggered = false
      };

      // The slow-motion tween runs on unscaled time so lowering the time scale does not slow the
      // tween itself; the time scale stays at the final value until the player decides.
      DOVirtual.Float(slowMotionInitialValue, slowMotionFinalValue, slowMotionDuration, (v) => 
      {
        Time.timeScale = v;
      }).SetEase(Ease.OutExpo).SetUpdate(true)
      .OnComplete(delegate()
      {
        ui.ReviveScreenController controller = ReviveScreenController.Instance;

        ReviveScreenVM vm = new ReviveScreenVM();
        // Shows the saved best unless it was beaten this round, in which case the current score is
        // the best.
        vm.bestScore = !bestScoreBeaten ? saveService.Save.BestScore : currentScore;
        vm.score = currentScore;
        vm.callback = delegate(bool revive)
        {
          if(revive)
          {
            Kilogger.Debug("GAME MANAGER :: REVIVE ACCEPTED");

            ShowReviveAd(obstacleDeath);
          }
          else
          {
            Kilogger.Debug("GAME MANAGER :: REVIVE DECLINED");

            quarefen.core.Services.GetService<quarefen.services.analytics.AnalyticsService>().SendEvent(revivePointcutEvent);

            // Restores normal time before the end flow, which otherwise stays in slow motion.
            Time.timeScale = 1;

            GameLostToEndGame(obstacleDeath);
          }
        };

        controller.SetModel(vm);
      });
    }

    /// <summary>
    /// Marks the offer triggered; a rewarded ad rewinds and marks the round revived, any other
    /// result restores time and ends the game.
    /// </summary>
    private void ShowReviveAd(ObstacleType obstacleDeath)
    {
      revivePointcutEvent.triggered = true;

      AdsManager.Instance.ShowRewardedAd((success)=>
      {
        Kilogger.Debug("GAME MANAGER :: REVIVE AD CALLBACK, REWARD IS " + success);

        if(success)
        {
          revivePointcutEvent.skipped = false;
          quarefen.core.Services.GetService<quarefen.services.analytics.AnalyticsService>().SendEvent(revivePointcutEvent);
          wasRevived = true;
          RewindSequence();
        }
        else
        {
          Time.timeScale = 1;

          revivePointcutEvent.skipped = true;
          quarefen.core.Services.GetService<quarefen.services.analytics.AnalyticsService>().SendEvent(revivePointcutEvent);

          GameLostToEndGame(obstacleDeath);
        }
        
      }, AdsVideoEnum.ingame_revive);
    }

    /// <summary>
    /// Pops tubes behind the fluffy and gets back the depth to rewind to, moves the fluffy there,
    /// then revives it. TotalDistance is set to that depth so ReviveLoop ramps from it, e.g. died
    /// at 500 and rewound to 470, the loop runs until 500.
    /// </summary>
    private void RewindSequence()
    {
      Time.timeScale = 1.0f;

      float moveBackPosition =  GenerateBackTubes();

      MoveCameraBack(moveBackPosition, () => 
      {
        AudioManager.Instance.CurrentState = AudioManager.GameStates.Game;
        ReviveFluffy();

        // Read before TotalDistance is overwritten, since it is the revive loop's target.
        float distanceReached = TotalDistance;
        TotalDistance = moveBackPosition;

        StartReviveLoop(distanceReached);
      });

    }

    /// <summary>
    /// Set only after a rewarded revive ad and cleared in StartGame, limiting revives to one per
    /// round.
    /// </summary>
    private bool wasRevived = false;

    private float GenerateBackTubes()
    {
      return tubesPool.PopBehind(moveBackDistance);
    }

    private void MoveCameraBack(float moveBackPosition, Action callback)
    {
      Kilogger.Debug("GAME MANAGER :: MOVE CAMERA BACK");
      // The tweens use SetUpdate(true) and the callback waits the same unscaled time, so they
      // finish together; x and z return to 0 to centre the fluffy.
      Fluffy.transform.DOMoveY(-moveBackPosition, moveBackTime).SetUpdate(true);
      fluffy.transform.DOMoveX(0, moveBackTime).SetUpdate(true);
      fluffy.transform.DOMoveZ(0, moveBackTime).SetUpdate(true);

      this.DelayInvokeUnscaled(() =>
      {
        if (callback != null)
          callback();
      }, moveBackTime);
    }

    private void ReviveFluffy()
    {
      fluffy.ResetRotation();
      Fluffy.ResetAppearance();
      Fluffy.ResetPhysics();
    }

    /// <summary>
    /// Tubes stop pooling only after clearTubesDelay so they stay visible under the end UI. Only
    /// non-challenge games are saved, after a 0.3 delay.
    /// </summary>
    private void GameLostToEndGame(ObstacleType obstacleDeath)
    {
      this.DelayInvoke(tubesPool.StopPooling, clearTubesDelay);
      goldPooling.OnGoldCollected -= GoldCollected;
      goldPooling.OnGoldPopped -= GoldPoped;

      // The cast maps by underlying numeric value, so ObstacleType and DeathType values must line
      // up.
      MissionsAndAchievementsManager.Instance.OnDeath((MissionsAndAchievementsManager.DeathType)obstacleDeath);
      MissionsAndAchievementsManager.Instance.OnGameEnd();

      EndGameSendAnalytics(obstacleDeath);

      EndGameUpdateRatePopup();

      if (CurrentChallenge != null && CurrentChallenge.Accepted)
      {
        // Removes the win handler added in StartupLoop before the challenge is closed.
        CurrentChallenge.OnWin -= OnChallengeWon;
        CurrentChallenge.SetGameOver();
      }

      GameLostUIsToEndGame();

      if (OnGameLostEvent != null)
        OnGameLostEvent();

      if(CurrentChallenge == null || !CurrentChallenge.Accepted)
      {
        this.DelayInvoke(SaveDataEndgame, 0.3f);
      }
    }

    /// <summary>
    /// Counts the game, applies mission changes, stores the score and saves, logging whether the
    /// save succeeded.
    /// </summary>
    private void SaveDataEndgame()
    {
      saveService.Save.AddGamePlayed();
      MissionsAndAchievementsManager.Instance.ApplyChanges();
      DataManager.Instance.StoreScore(currentScore);
      saveService.SaveGame((success) => 
      {
        Kilogger.Debug("GAME MANAGER :: ENDGAME SAVE " + success);
      }, true);
    }

    /// <summary>
    /// Outside an accepted challenge, a beaten best with an int score above 0 shows the best score
    /// screen, then the rating prompt, unless the FTUE flag is set. The water effect then decides
    /// the next screen: a challenge win or fail, where a retry calls StartGame(true), or the end
    /// game UI.
    /// </summary>
    private void GameLostUIsToEndGame()
    {
      if(CurrentChallenge == null || !CurrentChallenge.Accepted)
      {
        if(bestScoreBeaten && (int)currentScore > 0 && !(saveService.Global.content.FTUE))
        {
          UIManager.Instance.BestScore.Show((int)currentScore, ()=> 
          {
            UIManager.Instance.RateMe.Show();
          });
        }
      }
        

      UIManager.Instance.GameUI.ChallengeHUD.HideObjectivePanel();
      UIManager.Instance.GameUI.WaterEffect.SlideIn(() =>
      {
        if(CurrentChallenge && CurrentChallenge.Accepted)
        {
          if (CurrentChallenge.Won)
          {
            UIManager.Instance.GameUI.ChallengeHUD.ShowChallengeEndWon();
          }
          else
          {
            UIManager.Instance.GameUI.ChallengeHUD.ShowChallengeEndFailed(delegate(bool retry)
            {
              if(retry)
              {
                StartGame(true);
              }
              else
              {
                UIManager.Instance.ShowEndGameUI();
              }
            });
          }
        }
        else
        {
          UIManager.Instance.ShowEndGameUI();
        }
        
      }, CurrentChallenge && CurrentChallenge.Accepted);
    }

    /// <summary>
    /// A missing key starts the count at 0, so the first ended game stores 1; PlayerPrefs.Save
    /// writes it to disk at once.
    /// </summary>
    private void EndGameUpdateRatePopup()
    {
      int gamePlayedSincePrompt = 0;
      if(PlayerPrefs.HasKey(GAME_PLAYED_SINCE_LAST_PROMPT))
      {
        gamePlayedSincePrompt = PlayerPrefs.GetInt(GAME_PLAYED_SINCE_LAST_PROMPT);
      }
      gamePlayedSincePrompt++;
      PlayerPrefs.SetInt(GAME_PLAYED_SINCE_LAST_PROMPT, gamePlayedSincePrompt);
      PlayerPrefs.Save();
    }

    /// <summary>
    /// Completes the round's event with time, death type and int score, adds one to the session's
    /// game count, then sends the round event.
    /// </summary>
    private void EndGameSendAnalytics(ObstacleType obstacleDeath)
    {
      quarefen.services.analytics.AnalyticsService analyticsService = quarefen.core.Services.GetService<quarefen.services.analytics.AnalyticsService>();
      gameEvent.gameTime = currentGameTime;
      gameEvent.deathType = obstacleDeath.ToString();
      gameEvent.score = (int)currentScore;

      fluffyfall.analytics.SessionEvent sessionEvent = analyticsService.SessionEvent as fluffyfall.analytics.SessionEvent;
      sessionEvent.gamesCount = sessionEvent.gamesCount + 1;

      analyticsService.SendEvent(gameEvent);
    }
  }
}
