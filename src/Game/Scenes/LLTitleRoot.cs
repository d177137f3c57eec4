/*
 * Runs the title screen. On entry it disconnects the online service, starts the title music and
 * timers, claims any pending invite, and then either plays the envelope intro or snaps the
 * elements to their final state. GoRoutine waits for the base entry, which calls Go, and sets up
 * back-button handling. It then loads seven dialog scenes one after another, storing each root
 * once its Ready finishes. The button handlers ignore presses until their dialog is stored and
 * ready. Every path that leaves for another scene pops BackPressed from the back-button stack
 * first.
 */
using Zenject;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.DordaTec;
using Shared.DordaTec.Scenes;
using LoveLetter.Scenes;
using LoveLetter.Scripts.Audio;
using Game.CoreLogic;
using Sirenix.OdinInspector;

namespace Game.Scenes
{
  /// <summary>
  /// Scene root whose entry parameter is an EntryType; it drives the intro animation and the title
  /// menu buttons.
  /// </summary>
  public class LLTitleRoot : SceneRootT<LLTitleRoot.EntryType>
  {
    /// <summary>
    /// Go reads this to decide whether the envelope intro plays; PlayIntro is treated as SkipIntro
    /// when running in the editor.
    /// </summary>
    public enum EntryType
    {
      PlayIntro,
      SkipIntro
    }
      
    // services
    [Inject] protected ICurtains _curtains;
    [Inject] protected SceneDirector _director;
    [Inject] INetService _onlineService;
    [Inject] MusicService _music;
    [Inject] LLSFXService _sfx;
    [Inject] FrameRateService _fpsService;
    [Inject] protected BackButtonManager _backButtonManager;
    [Inject] protected PubSubService _pubSubService;
    [Inject] protected GameInviteService _inviteService;
    [Inject] GameTimerService _gameTimerService;
    
    // intro animation elements
    [Header("Intro Animation Elements")]
    [SerializeField, Required] CanvasGroup _title;
    /// <summary>
    /// The background groups are enlarged in PreGo and brought back to their saved scales by the
    /// intro or by SkipIntro.
    /// </summary>
    [SerializeField, Required] CanvasGroup _backgroundRect;
    [SerializeField, Required] CanvasGroup _backgroundCrowd;
    [SerializeField, Required] protected CanvasGroup _princessRect;
    [SerializeField, Required] CanvasGroup _borderFrame;

    // envelope elements
    [Header("Envelope Animation Elements")]
    [SerializeField, Required] CanvasGroup _envelope;
    [SerializeField, Required] RectTransform _envelopeTopFront;
    [SerializeField, Required] RectTransform _envelopeTopInside;
    /// <summary>
    /// Played when the title starts growing out of the opened envelope.
    /// </summary>
    [SerializeField, Required] ParticleSystem _particles;

    // config
    protected LLSettingsRoot _settings;
    /// <summary>
    /// Each dialog root below stays null until GoRoutine has loaded its scene, so the button
    /// handlers check for null first.
    /// </summary>
    NordadexSSORoot _ssoUI;
    NordadexCrossPromoRoot _crossPromo;
    protected LLGameModeSelectDialogRoot _gameModeSelect;
    protected LLGameConfigRoot _gameConfig;
    protected LoveLetter.Scenes.Desktop.LLExitGameRoot _exitGame;
    protected LLLeaderboardRoot _leaderboard;

    /// <summary>
    /// Anchored Y position the princess starts from in PlayIntroSequence before sliding back to
    /// where the layout placed it.
    /// </summary>
    [SerializeField]
    float _princessYOffset = -2390f;

    // internal logic
    private Vector3 _bgOriginalScale;
    /// <summary>
    /// Scales captured in PreGo before enlarging, so both intro paths can restore the layout's own
    /// values.
    /// </summary>
    private Vector3 _bgCrowdOriginalScale;


    protected override void Unload()
    {
    }

    protected override void PreGo()
    {
      // set the start-states of all of our animating elements
      _envelope.alpha = 0;
      _title.alpha = 0;
      _princessRect.alpha = 0;
      _borderFrame.alpha = 0;

      _bgOriginalScale = _backgroundRect.transform.localScale;
      _bgCrowdOriginalScale = _backgroundCrowd.transform.localScale;
      // For example, a saved scale of 1 becomes 1.5 for the background and 1.8 for the crowd on x
      // and y.
      _backgroundRect.transform.localScale = new Vector3(_bgOriginalScale.x + 0.5f, _bgOriginalScale.y + 0.5f);
      _backgroundCrowd.transform.localScale = new Vector3(_bgCrowdOriginalScale.x + 0.8f, _bgCrowdOriginalScale.y + 0.8f);

      // Only the closed front flap shows until the flap-opening tween swaps in the inside piece.
      _envelopeTopInside.gameObject.SetActive(false);
      _envelopeTopFront.gameObject.SetActive(true);
    }

    protected override void Go()
    {
      _onlineService.Disconnect();

      _music.PlayTrack(MusicService.Track.Title);

      if (_inviteService.InviteAvailable)
        _inviteService.ClaimInvite();
        
      _gameTimerService.StartTimers();

      // In the editor the intro is always skipped, whatever the entry parameter is.
      if(Parameter == LLTitleRoot.EntryType.PlayIntro && !LoveLetterGlobalSettings.Platform.isEditor)
        StartCoroutine(PlayEnvelopeOpen());
      else
        SkipIntro();
    }

    override protected IEnumerator GoRoutine() 
    {
      // now run the GoTo of the SceneRoot itself - this will trigger Go()
      yield return base.GoRoutine();

      // add back-button handling
      if (!_backButtonManager.ContainsAction(BackPressed))
      {
        // start us off with a clear stack and a back button action to on our loading screen
        _backButtonManager.Clear();
        // This is a fresh entry, so the stack holds only the title's back action; if the action is
        // already present, the title is being returned to and everything above it is discarded
        // instead.
        _backButtonManager.Push(BackPressed);
      }
      else{
        // pop all the way back to our scene action
        _backButtonManager.ClearUntil(BackPressed);
      }

      // create matching SceneOps so that we can drive our code and validate the ops have successfully loaded
      var gameModeSelect = _director.AddNewScene<LLGameModeSelectDialogRoot>();
      // Each dialog waits for its scene op and then for its root's Ready before the next one
      // loads, so later dialogs become usable only after the earlier ones.
      yield return gameModeSelect;
      _gameModeSelect = gameModeSelect.Root;
      yield return _gameModeSelect.Ready;


      var gameConfig = _director.AddNewScene<LLGameConfigRoot>();
      yield return gameConfig;
      _gameConfig = gameConfig.Root;
      yield return _gameConfig.Ready;
      
      // add the configuration scene
      var settings = _director.AddNewScene<LLSettingsRoot>();
      yield return settings;
      _settings = settings.Root;
      yield return _settings.Ready;
      
      // add Nordadex UI
      var loadSSO = _director.AddNewScene<NordadexSSORoot>();
      yield return loadSSO;
      _ssoUI = loadSSO.Root;
      yield return _ssoUI.Ready;

      // add nordadex cross promo window
      var loadCrossPromo = _director.AddNewScene<NordadexCrossPromoRoot>();
      yield return loadCrossPromo;
      _crossPromo = loadCrossPromo.Root;
      yield return _crossPromo.Ready;

      var exitGame = _director.AddNewScene<LoveLetter.Scenes.Desktop.LLExitGameRoot>();
      yield return exitGame;
      _exitGame = exitGame.Root;
      yield return _exitGame.Ready;

      var leaderboard = _director.AddNewScene<LLLeaderboardRoot>();
      yield return leaderboard;
      _leaderboard = leaderboard.Root;
      yield return _leaderboard.Ready;
    }

    override protected void RunUpdate()
    {
      // Invites that arrive while the title is shown are acted on once the entry transition has
      // ended; as in LoadGameScene, the back action is popped before the scene changes.
      if (_inviteService.InviteAvailable && !IsTransitioningIn)
      {
        var entry = _inviteService.ClaimInvite();
        _backButtonManager.Pop(BackPressed);
        _curtains.ChangeSceneT<NMGameConnectRoot, NMGameConnectRoot.Params>(new NMGameConnectRoot.Params(entry));
      }
    }

    IEnumerator ExitGameRoutine()
    {
      yield return _exitGame.RunDialog();
    }

    public virtual void ExitGame()
    {
      _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
      // On iPhone no exit dialog is shown; only the click sound plays.
      if (CalmeFenGlobalSettings.platformInfo.GetPlatform() != RuntimePlatform.IPhonePlayer)
        StartCoroutine(ExitGameRoutine());
    }

    // ask which mode they want, then take them to the game configuration screen
    virtual protected IEnumerator LoadGameRoutine()
    {
      GameConfig config = null;
      
      // select a mode
      var modeSelectStatus = _gameModeSelect.RunDialog();
      // Waits until the player has picked a mode or cancelled.
      yield return modeSelectStatus;

      // Cancelling the mode choice leaves the player on the title with nothing changed.
      if (modeSelectStatus.Cancelled)
        yield break;
        
      // A non-null result is a preset config that goes straight to the game; null means the player
      // wants to set it up by hand.
      config = modeSelectStatus.Result;
      if (config == null)
      {
        // the user chose no preset, so they'll want to configure the game
        var cfgStatus = _gameConfig.RunDialog();
        yield return cfgStatus;
        
        config = cfgStatus.Result;
        // Going back starts a new LoadGameRoutine, which reopens mode selection, and ends this
        // one.
        if (cfgStatus.GoBack)
        {
          // return back to the previous menu and play again
          StartCoroutine(LoadGameRoutine());
          yield break;
        }
        if (cfgStatus.Cancelled || config == null)
          yield break;
      }

      LoadGameScene(new LLGameRoot.GameParams(config));
    }

    protected void LoadGameScene(LLGameRoot.GameParams gameParams)
    {
      // Leaving the title, so its back action must not stay on the stack for the game scene.
      _backButtonManager.Pop(BackPressed);
      _curtains.ChangeSceneT<LLGameRoot, LLGameRoot.GameParams>(gameParams);
    }

    protected virtual void BackPressed()
    {
      ExitGame();
    }

    public virtual void LocalPlayPressed()
    {
      // Ignored until GoRoutine has loaded the config dialog and it is ready.
      if (_gameConfig == null || _gameConfig.Ready.keepWaiting)
        return;

      // Restores normal speed, which SoakPressed sets to 100.
      Time.timeScale = 1;
      _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
      StartCoroutine(LoadGameRoutine());
    }

    public void SettingsPressed()
    {
      if (_settings == null || _settings.Ready.keepWaiting)
        return;
      
      _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
      _settings.Show();
    }

    public void NordadexPressed()
    {
      if (_ssoUI == null || _ssoUI.Ready.keepWaiting)
        return;
      
      _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
      _ssoUI.Show();
    }

    public void MoreGamesPressed()
    {
      if (_crossPromo == null || _crossPromo.Ready.keepWaiting)
        return;
      
      _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
      _crossPromo.Show();
    }

    public virtual void SoakPressed()
    {
      // The soak scene runs at 100 times normal speed until LocalPlayPressed sets the time scale
      // back to 1.
      Time.timeScale = 100;
      _backButtonManager.Pop(BackPressed);
      _curtains.ChangeScene<LLSoakRoot>();
    }

    public virtual void NetSoakPressed()
    {
      _backButtonManager.Pop(BackPressed);
      _curtains.ChangeScene<LLNetSoakRoot>();
    }

    public virtual void LeaderboardPressed()
    {
      if (_leaderboard == null || _leaderboard.Ready.keepWaiting)
        return;

      _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
      _leaderboard.Show();
    }

    #region On Start

    /// <summary>
    /// The envelope keeps the zero alpha set in PreGo, so it never appears on this path.
    /// </summary>
    void SkipIntro()
    {
      // set the start-states of all of our animating elements to their final values
      _title.alpha = 1;
      _princessRect.alpha = 1;
      _borderFrame.alpha = 1;

      _backgroundRect.transform.localScale = _bgOriginalScale;
      _backgroundCrowd.transform.localScale = _bgCrowdOriginalScale;
    }

    /// <summary>
    /// Asks for a high frame rate while the animation runs; PlayIntroSequence pops the request. The
    /// envelope grows from zero scale to 1.5 over 1 s, turns 40 degrees, and moves to the screen
    /// centre in 0.6 s. At 0.7 s the flap folds open and the title flies out. All later timing is
    /// driven by tween callbacks, and the coroutine itself ends after one frame.
    /// </summary>
    IEnumerator PlayEnvelopeOpen()
    {
      _fpsService.PushObject(this, FrameRatePriority.High);

      var rotationChange = new Vector3(x: 0, y: 0, z: -40);
      var scaleChange = new Vector3(x: 1.5f, y: 1.5f);

      var envelopeRectTransform = _envelope.transform as RectTransform;
      // The blendable scale-by below adds 1.5 to this zero scale, so the envelope grows from
      // nothing to 1.5.
      envelopeRectTransform.localScale = Vector3.zero; // make the envelope hidden as a default

      // setup the initial whole-of-envelope animation
      envelopeRectTransform.DORotate(rotationChange, 1.0f, RotateMode.LocalAxisAdd).SetEase(Ease.OutSine);
      envelopeRectTransform.DOAnchorPos(Vector3.zero, 0.6f).SetEase(Ease.OutSine);
      envelopeRectTransform.DOAnchorMin(new Vector2(0.5f, 0.5f), 0.6f).SetEase(Ease.OutSine);
      envelopeRectTransform.DOAnchorMax(new Vector2(0.5f, 0.5f), 0.6f).SetEase(Ease.OutSine);
      envelopeRectTransform.DOBlendableScaleBy(scaleChange, 1.0f).SetEase(Ease.OutSine);

      // rotate the top of the envelope for it to fold open
      _envelopeTopFront.DOBlendableLocalRotateBy(new Vector3(x: -90, y: 0, z: 0), 0.1f, RotateMode.Fast).SetDelay(0.7f).OnStart(() =>
      {
        // The paper sound starts with the flap fold, 0.7 s in.
        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.PaperEnvelopeOpen);
      }).OnComplete(() =>
      {
        // start to zoom into the envelope's "content"
        envelopeRectTransform.DOBlendableScaleBy(new Vector3(x: 0.3f, y: 0.3f), 2.0f).SetEase(Ease.OutElastic);
        // let the content breathe, then resume the zoom (gives focus to the content)
        envelopeRectTransform.DOBlendableScaleBy(new Vector3(x: -0.3f, y: -0.3f), 2.0f).SetEase(Ease.OutElastic).SetDelay(0.2f);

        // After the 90-degree fold, the front flap is swapped for the inside piece.
        _envelopeTopFront.gameObject.SetActive(false);
        _envelopeTopInside.gameObject.SetActive(true);

        // reset the top of the envelope for it to fold open
        _envelopeTopInside.transform.DOLocalRotate(Vector3.zero, 0.2f, RotateMode.Fast).SetEase(Ease.OutSine).OnComplete(() =>
        {
        });

        // save the values that we're going to fake animate from
        var titlePos = _title.transform.localPosition;
        var titleScale = _title.transform.localScale;

        // set our "from" values
        _title.transform.localPosition = _envelope.transform.position;
        _title.transform.localScale = Vector3.zero;

        // animate the values into place
        _title.transform.DOScale(titleScale, 0.7f).SetEase(Ease.InOutFlash).SetDelay(0.1f).OnStart(() =>
        {
          // The particles burst when the title starts growing, after its 0.1 s delay.
          _particles.Play();
        });
        _title.transform.DOLocalMove(titlePos, 0.7f).SetEase(Ease.InOutSine).SetDelay(0.1f).OnComplete(() =>
        {
          // Once the title is in place, the envelope fades out, and the title pulses by +0.1 and
          // then -0.1, so its final scale is unchanged.
          _envelope.DOFade(0, 0.5f).SetEase(Ease.OutSine);
          _title.transform.DOBlendableScaleBy(new Vector3(x: 0.1f, y: 0.1f), 2.0f).SetEase(Ease.OutElastic);
          _title.transform.DOBlendableScaleBy(new Vector3(x: -0.1f, y: -0.1f), 2.0f).SetEase(Ease.OutElastic).SetDelay(0.2f);
        });

        // This 0.5 s fade has no delay and completes before the 0.8 s move, which starts
        // PlayIntroSequence while the title is still travelling.
        _title.DOFade(1, 0.5f).SetEase(Ease.InOutSine).OnComplete(() =>
        {
          StartCoroutine(PlayIntroSequence());
        });
      });

      // The envelope fades in alongside its opening motion.
      _envelope.DOFade(1, 0.5f).SetEase(Ease.OutSine);

      yield return null;
    }

    IEnumerator PlayIntroSequence()
    {
      // Over 1.8 s both backgrounds shrink back from PreGo's enlarged scales.
      _backgroundRect.transform.DOScale(_bgOriginalScale, 1.8f).SetEase(Ease.InOutSine);
      _backgroundCrowd.transform.DOScale(_bgCrowdOriginalScale, 1.8f).SetEase(Ease.InOutSine);

      var originalPos = _princessRect.GetComponent<RectTransform>().anchoredPosition;
      var originalScalePrincess = _princessRect.transform.localScale;
      var originalScaleFrame = _borderFrame.transform.localScale;
      // set theur initial states
      _princessRect.GetComponent<RectTransform>().anchoredPosition = new Vector3(x: originalPos.x, y: _princessYOffset);
      // The princess starts at scale 4 at _princessYOffset. After a 0.5 s delay she shrinks and
      // slides back over 1.3 s while fading in over 0.8 s.
      _princessRect.transform.localScale = new Vector3(4, 4, originalScalePrincess.z);
      _borderFrame.transform.localScale = new Vector3(originalScaleFrame.x + 0.2f, originalScaleFrame.y + 0.2f);

      // animate
      _princessRect.transform.DOScale(originalScalePrincess, 1.3f).SetEase(Ease.OutSine).SetDelay(0.5f);
      _princessRect.GetComponent<RectTransform>().DOAnchorPos(originalPos, 1.3f).SetEase(Ease.OutSine).SetDelay(0.5f);
      // The frame starts 0.2 larger and settles only after the princess fade completes, about 1.3
      // s in.
      _princessRect.DOFade(1, 0.8f).SetEase(Ease.OutSine).SetDelay(0.5f).OnComplete(() =>
      {
        _borderFrame.transform.DOScale(originalScaleFrame, 0.5f).SetEase(Ease.OutSine);
        _borderFrame.DOFade(1, 0.5f).SetEase(Ease.OutSine);
      });

      // Releases the high frame-rate request pushed in PlayEnvelopeOpen as soon as these tweens
      // are started.
      _fpsService.PopObject(this);
      yield return null;
    }

    public void RestartAnimation()
    {
      // Replays the title pulse; the +0.1 and -0.1 scale-bys cancel, so the title returns to its
      // scale.
      _title.transform.DOBlendableScaleBy(new Vector3(x: 0.1f, y: 0.1f), 2.0f).SetEase(Ease.OutElastic);
      _title.transform.DOBlendableScaleBy(new Vector3(x: -0.1f, y: -0.1f), 2.0f).SetEase(Ease.OutElastic).SetDelay(0.2f);
    }

    #endregion
  }
}
