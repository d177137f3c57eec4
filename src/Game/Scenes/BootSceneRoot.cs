/*
 * Drives the boot screen: it runs the scene's dependency container by hand, shows logo and loading
 * panels while the asynchronous services get ready, and then moves on to the first real scene.
 * Start is a Unity coroutine that enforces a minimum splash time and, on mobile, sets the rotation
 * rules. Exceptions reported while loading switch the screen to a localised error panel with a
 * help button. The loadError flag, shared by the exception callback and Start, cancels the scene
 * change and enables OnHelpPressed. The next scene is chosen by priority: a pending game invite,
 * then soak testing, then the title scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using DG.Tweening;
using Game;
using Game.Localisation;
using Shared.Scenes.Curtains;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Game.Scenes
{
    public class BootSceneRoot : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _logos;
        [SerializeField] private CanvasGroup _logosDesktop;
        [SerializeField] private CanvasGroup _loading;
        [SerializeField] private CanvasGroup _exception;

        /// <summary>
        /// Eight labels for the error text, of which GetLangLabel leaves exactly one visible; all
        /// must be assigned in the inspector because it touches each of them.
        /// </summary>
        [Header("Lang Labels")]
        [SerializeField] private TMP_Text _enLabel;
        [SerializeField] private TMP_Text _deLabel;
        [SerializeField] private TMP_Text _itLabel;
        [SerializeField] private TMP_Text _frLabel;
        [SerializeField] private TMP_Text _ruLabel;
        [SerializeField] private TMP_Text _esLabel;
        [SerializeField] private TMP_Text _jpLabel;
        [SerializeField] private TMP_Text _zhcnLabel;

        [Header("Lang Button Labels")]
        [SerializeField] private TMP_Text _enLabelButton;
        [SerializeField] private TMP_Text _deLabelButton;
        [SerializeField] private TMP_Text _itLabelButton;
        [SerializeField] private TMP_Text _frLabelButton;
        [SerializeField] private TMP_Text _ruLabelButton;
        [SerializeField] private TMP_Text _esLabelButton;
        [SerializeField] private TMP_Text _jpLabelButton;
        [SerializeField] private TMP_Text _zhcnLabelButton;

        /// <summary>
        /// Filled by InjectGameObject in Start after the scene context has run, so these fields are
        /// unset before that point; the list holds every binding registered under the AsyncService
        /// contract.
        /// </summary>
        [Inject] List<AsyncService> _asyncServices;
        [Inject] ICurtains _curtains;
        [Inject] FrameRateService _fpsService;
        [Inject] GameInviteService _gameInvite;
        [Inject] ExceptionService _exceptionService;
        [Inject] HelpshiftService _helpshift;
        [Inject] PubSubService _pubSub;
        [Inject] LLLocalisationService _localisation;

        AiUnity.NLog.Core.NLogger _logger;
        AiUnity.NLog.Core.NLogger logger { get { _logger = _logger ?? NLogManager.Instance.GetLogger(this); return _logger; } }
        /// <summary>
        /// Set once an exception is reported during boot; it keeps the error panel on screen by
        /// cancelling the scene change and is the only condition under which the help button acts.
        /// </summary>
        bool loadError;

        /// <summary>
        /// Picks the error text by system language; the three Chinese variants share one string and
        /// any other language gets English. The English literal is verbatim, so its leading line
        /// break and indentation are part of the displayed text.
        /// </summary>
        public string GetErrorMessage()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.German:
                    return "Es tut uns leid. Es ist ein unerwarteter Fehler aufgetreten. Versuche, das Spiel neu zu starten.";
                case SystemLanguage.Italian:
                    return "Ci scusiamo: si è verificato un errore inatteso. Prova a riavviare il gioco.";
                case SystemLanguage.French:
                    return "Nous sommes désolés. Une erreur inattendue s'est produite. Essayez de redémarrer le jeu.";
                case SystemLanguage.Russian:
                    return "Извините. Возникла неожиданная ошибка. Попробуйте перезапустить игру.";
                case SystemLanguage.Spanish:
                    return "Lo sentimos. Ha tenido lugar un error inesperado. Intenta reiniciar el juego.";
                case SystemLanguage.Japanese:
                    return "申し訳ありません。予期しないエラーが発生しました。ゲームを再起動してみてください。";
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                    return "很抱歉。发生了出乎意料的错误。尝试重新启动游戏";
                default:
                    return @"
We apologise. There has been an unexpected error.  
Try restarting the game.
            ";
            }
        }

        /// <summary>
        /// Every fade of the logo panel goes through this property, so standalone platforms animate
        /// only the desktop panel and others only the default one.
        /// </summary>
        CanvasGroup logos => LoveLetterGlobalSettings.Platform.isStandalone ? _logosDesktop : _logos;

        public string GetSupportMessage()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.German:
                    return "Hilfe";
                case SystemLanguage.Italian:
                    return "Assistenza";
                case SystemLanguage.French:
                    return "Assistance";
                case SystemLanguage.Russian:
                    return "Поддержка";
                case SystemLanguage.Spanish:
                    return "Ayuda";
                case SystemLanguage.Japanese:
                    return "サポート";
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                    return "支持";
                default:
                    return "Support";
            }
        }

        /// <summary>
        /// Hides all eight labels, then activates and returns the one for the system language, with
        /// English as the fallback, so repeated calls still leave just one visible. Example:
        /// SystemLanguage.ChineseTraditional shows _zhcnLabel, and SystemLanguage.Korean shows
        /// _enLabel.
        /// </summary>
        TMP_Text GetLangLabel()
        {
            _enLabel.gameObject.SetActive(false);
            _deLabel.gameObject.SetActive(false);
            _itLabel.gameObject.SetActive(false);
            _frLabel.gameObject.SetActive(false);
            _ruLabel.gameObject.SetActive(false);
            _esLabel.gameObject.SetActive(false);
            _jpLabel.gameObject.SetActive(false);
            _zhcnLabel.gameObject.SetActive(false);

            TMP_Text label = _enLabel;

            switch (Application.systemLanguage)
            {
                case SystemLanguage.German:
                    label = _deLabel;
                    break;
                case SystemLanguage.Italian:
                    label = _itLabel;
                    break;
                case SystemLanguage.French:
                    label = _frLabel;
                    break;
                case SystemLanguage.Russian:
                    label = _ruLabel;
                    break;
                case SystemLanguage.Spanish:
                    label = _esLabel;
                    break;
                case SystemLanguage.Japanese:
                    label = _jpLabel;
                    break;
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                    label = _zhcnLabel;
                    break;
            }

            label.gameObject.SetActive(true);
            return label;
        }

        TMP_Text GetButtonLabel()
        {
            _enLabelButton.gameObject.SetActive(false);
            _deLabelButton.gameObject.SetActive(false);
            _itLabelButton.gameObject.SetActive(false);
            _frLabelButton.gameObject.SetActive(false);
            _ruLabelButton.gameObject.SetActive(false);
            _esLabelButton.gameObject.SetActive(false);
            _jpLabelButton.gameObject.SetActive(false);
            _zhcnLabelButton.gameObject.SetActive(false);

            TMP_Text label = _enLabelButton;

            switch (Application.systemLanguage)
            {
                case SystemLanguage.German:
                    label = _deLabelButton;
                    break;
                case SystemLanguage.Italian:
                    label = _itLabelButton;
                    break;
                case SystemLanguage.French:
                    label = _frLabelButton;
                    break;
                case SystemLanguage.Russian:
                    label = _ruLabelButton;
                    break;
                case SystemLanguage.Spanish:
                    label = _esLabelButton;
                    break;
                case SystemLanguage.Japanese:
                    label = _jpLabelButton;
                    break;
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                    label = _zhcnLabelButton;
                    break;
            }

            label.gameObject.SetActive(true);
            return label;
        }

        /// <summary>
        /// Registered only for the waiting phase of Start. In the Local environment the label shows
        /// the exception's name, reason and stack trace joined by slashes, elsewhere the localised
        /// message; the logo and loading panels fade out over half a second while the error panel
        /// fades in.
        /// </summary>
        void OnException(ExceptionService.LoggedException e)
        {
            loadError = true;

            if (BuildVersion.GetEnvironment() == BuildVersion.Environment.Local)
            {
                GetLangLabel().text = e.Name + "/" + e.Reason + "/" + e.StackTrace;
            }
            else
            {
                GetLangLabel().text = GetErrorMessage();
            }

            GetButtonLabel().text = GetSupportMessage();

            logos.DOFade(0, 0.5f);
            _loading.DOFade(0, 0.5f);
            _exception.DOFade(1, 0.5f);
        }

        /// <summary>
        /// Does nothing until an exception has set loadError, so the FAQ view opens only once the
        /// error panel is showing.
        /// </summary>
        public void OnHelpPressed()
        {
            if (!loadError)
            {
                return;
            }

            _helpshift.ShowFAQs();
        }

        protected IEnumerator Start()
        {
            Debug.unityLogger.logEnabled = true;

            logos.DOFade(1, 0.4f);

            var bootTime = Time.realtimeSinceStartup;
            var sceneContext = GetComponent<SceneContext>();

            // Installs this scene's container manually, then injects this object's components;
            // every [Inject] field above is still unset until both calls finish.
            sceneContext.Run();
            sceneContext.Container.InjectGameObject(gameObject);

            GetLangLabel().text = GetErrorMessage();
            GetButtonLabel().text = GetSupportMessage();

            _exceptionService.RegisterCallback(OnException);
            if (_asyncServices != null)
            {
                bool loadingShown = false;
                // Checks once per frame until no service's Ready instruction reports keepWaiting.
                // Once MinSplashTime has passed, the logos are swapped for the loading panel a
                // single time, unless an error has taken over. Example: with a MinSplashTime of 2
                // seconds and services ready at 5, the loading panel appears near 2 seconds and
                // stays until 5.
                while (_asyncServices.Any(e => e.Ready.keepWaiting))
                {
                    var loadTime = Time.realtimeSinceStartup - bootTime;
                    if (loadTime > LoveLetterGlobalSettings.MinSplashTime && !loadingShown && !loadError)
                    {
                        loadingShown = true;
                        logos.DOFade(0, 0.4f);
                        _loading.DOFade(1, 0.4f);
                    }

                    yield return null;
                }
            }

            // Enforces the minimum splash time when services finish early: with a MinSplashTime of
            // 2 seconds and services ready at 0.8, this loop holds the boot screen about 1.2
            // seconds longer.
            while (true)
            {
                var loadTime = Time.realtimeSinceStartup - bootTime;
                if (loadTime > LoveLetterGlobalSettings.MinSplashTime)
                    break;
                yield return null;
            }

            // Exceptions raised after this point no longer switch to the error panel.
            _exceptionService.DeregisterCallback(OnException);

            if (loadError) // if some error handling is displayed, dont change the scene
            {
                yield break;
            }

            // Tablets may autorotate only between the two landscape orientations and phones only
            // between the portrait ones; these flags take effect once orientation is handed back
            // to AutoRotation below.
            if (!LoveLetterGlobalSettings.Platform.isStandalone)
            {
                var tablet = LoveLetterGlobalSettings.Platform.isTablet;
                Screen.autorotateToPortrait = !tablet;
                Screen.autorotateToPortraitUpsideDown = !tablet;
                Screen.autorotateToLandscapeLeft = tablet;
                Screen.autorotateToLandscapeRight = tablet;
                if (tablet)
                {
                    // Tablets first fade the loading panel out, then force LandscapeLeft, Portrait
                    // and LandscapeLeft again, half a second apart, before waiting for the layout
                    // to report horizontal.
                    yield return _loading.DOFade(0, 0.2f).WaitForCompletion();
                    logger.Info("Enabling Tablet Mode");
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                    yield return new WaitForSeconds(0.5f);
                    Screen.orientation = ScreenOrientation.Portrait;
                    yield return new WaitForSeconds(0.5f);
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                    var breakout = 0;
                    // Waits while the reported layout is not landscape, giving up after 31 frames
                    // so a device that never reports landscape cannot stall the boot.
                    while (CalmeFenGlobalSettings.screenInfo.orientation != ScreenInfo.LayoutOrientation.Horizontal)
                    {
                        yield return null;
                        breakout++;
                        if (breakout > 30)
                            break;
                    }
                }
                yield return new WaitForFrames(2);
                Screen.orientation = ScreenOrientation.AutoRotation;
            }

            if (LoveLetterGlobalSettings.Platform.isStandalone)
            {
                // The first argument is the program path. An argument that begins with
                // InvitePrefix becomes a game invite with the prefix removed, and continue skips
                // the soak checks for it.
                var args = Environment.GetCommandLineArgs();
                foreach (var arg in args)
                {
                    if (arg.StartsWith(LoveLetterGlobalSettings.InvitePrefix))
                    {
                        logger.Info("PC INVITE: " + arg.Substring(LoveLetterGlobalSettings.InvitePrefix.Length));
                        _gameInvite.AddInvite(arg.Substring(LoveLetterGlobalSettings.InvitePrefix.Length));
                        continue;
                    }

                    if (LoveLetterGlobalSettings.Soak)
                    {
                        // In soak mode every non-invite argument reapplies a 640 by 480 windowed
                        // resolution. "lang=N" selects entry N of the supported languages, so
                        // "lang=2" uses index 2; int.Parse throws on non-numeric text and the
                        // indexer throws on an out-of-range index.
                        UIUtils.SetScreenResolution(640, 480, FullScreenMode.Windowed);
                        if (arg.StartsWith("lang="))
                        {
                            _localisation.SetLanguage(LocalisationService<LLLanguageData.LLFontStyle>.GetSupportedLanguages()[int.Parse(arg.Substring(5))]);
                        }
                        else if (arg.Equals("net"))
                        {
                            // The net soak path returns early, so it repeats the touch and
                            // frame-rate setup from below and never publishes the boot message.
                            Input.multiTouchEnabled = false;
                            _fpsService.Initialize();
                            _curtains.ChangeScene<LLNetSoakRoot>();
                            yield break;
                        }
                    }
                }
            }

            Input.multiTouchEnabled = false;
            _fpsService.Initialize();
            // The boot message always carries "boot" as its launch method from here.
            _pubSub.Publish(CalmeFenChannels.Boot, new BootMessage("boot"));

            // A pending invite is claimed and opens the game connect scene with its id, and it
            // takes precedence even in soak mode.
            if (_gameInvite.InviteAvailable)
            {
                var gameId = _gameInvite.ClaimInvite();
                _curtains.ChangeSceneT<global::Shared.DordaTec.Scenes.NMGameConnectRoot, global::Shared.DordaTec.Scenes.NMGameConnectRoot.Params>(new global::Shared.DordaTec.Scenes.NMGameConnectRoot.Params(gameId));
            }
            else if (LoveLetterGlobalSettings.Soak) // soak testing!
            {
                // Soak runs speed game time up a hundredfold; waits measured in real time are
                // unaffected.
                Time.timeScale = 100.0f;
                _curtains.ChangeScene<LLSoakRoot>();
            }
            else // normal startup
            {
                _curtains.ChangeSceneT<LLTitleRoot, LLTitleRoot.EntryType>(LLTitleRoot.EntryType.PlayIntro);
            }
        }

        public class BootMessage
        {
            public string launch_method;

            public BootMessage(string method)
            {
                launch_method = method;
            }
        }
    }
}
