/*
 * Runs the game scene from setup to exit. PreGo fills in default parameters, publishes a
 * game-start analytics message unless the game is a soak run, and registers this root as a game
 * event handler. GoRoutine loads each dialog sub-scene in turn, builds the game state from the
 * chosen card repository, wires either the tutorial or the achievement listener, starts the
 * GameController and leaves the game loop running in its own coroutine. The pause and rules
 * dialogs follow one pattern: remember the flow's pause state, freeze flow and time scale outside
 * network games, block the game timer, wait for the dialog, then restore everything. Quitting from
 * the pause dialog ends in BackPressed, which resigns, unregisters handlers and returns to the
 * title scene.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Game.CoreLogic;
using Assets.Shared.Scripts.UI;
using Assets.Shared.Scripts;
using Game.Achievements;
using Game.CoreLogic;
using Game.Data;
using Game.Localisation;
using Game.Tutorial;
using Game.UI;
using Game.UI.Events;
using Game.UI.Gameplay;
using JetBrains.Annotations;
using LoveLetter;
using LoveLetter.Scenes;
using LoveLetter.Scripts.Audio;
using Shared.DordaTec;
using Shared.Scripts;
using Shared.Scripts.Achievements;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.Scenes
{
    // Handles all enter/exit presentation logic for the Game scene
    public class LLGameRoot : SceneRootT<LLGameRoot.GameParams>, IGameEventHandler
    {
        /// <summary>
        /// Scene parameter that holds the game configuration; PreGo builds one from
        /// GameConfig.DefaultConfig when none was supplied.
        /// </summary>
        [Serializable]
        public class GameParams
        {
            public GameConfig Config;

            public GameParams(GameConfig i_config)
            {
                Config = i_config;
            }
        }

        /// <summary>
        /// PreGo sets every field of this payload and publishes it on the LLC_GameStart channel,
        /// but only for non-soak games.
        /// </summary>
        public class GameStartMessage
        {
            public string match_session_id;
            public string mode;
            public string activated_dlc;
            public int player_count_human;
            public int player_count_ai;
            public int player_playorder;
            public string launch_method;
            /// <summary>
            /// Nullable: PreGo sets 0 for network games and null for every other game type.
            /// </summary>
            public int? player_clock_sec;
            public string difficulty;
            public bool is_online;
            public bool is_tutorial;
            public bool is_asynchronous;
            public bool is_private;
            public bool is_ranked;
        }

        [SerializeField, Required] protected CardRepository _cardRepository;
        [SerializeField, Required] protected CardRepository _tutorialCardRepository;
        /// <summary>
        /// Replaces whichever other repository was chosen whenever
        /// LoveLetterGlobalSettings.UseRiggedTestDeck is set.
        /// </summary>
        [SerializeField, Required] protected CardRepository _riggedTestRepository;
        /// <summary>
        /// Used only by BackPressed, which disconnects it for network games.
        /// </summary>
        [SerializeField] ConnectionStatusMonitor _reconnector;

        [Header("Tutorial UI References")]
        [SerializeField, Required] protected PlayerHUD _playerTutorialHUD;
        [SerializeField, Required] protected PlayerHUD _aiTutorialHUD;
        [SerializeField, Required] protected RectTransform _deck;
        [SerializeField, Required] protected RectTransform _bank;
        /// <summary>
        /// Passed to TutorialUI; in soak games PreGo also makes it visible.
        /// </summary>
        [SerializeField, Required] protected RectTransform _logButton;

        [Inject] protected ICurtains _curtains;
        [Inject] protected SceneDirector _director;
        [Inject] protected INetService _network;
        [Inject] protected MusicService _music;
        [Inject] protected LLSFXService _sfx;
        [Inject] protected IAnalytics _analytics;
        [Inject] protected LLLocalisationService _localisationService;
        [Inject] protected BackButtonManager _backButtonManager;
        [Inject] protected AchievementService _achievementService;
        [Inject] protected GameTimerService _gameTimerService;
        [Inject] protected PubSubService _pubSub;
        [Inject] protected ApplicationLifecycleService _lifecycleService;

        /// <summary>
        /// These three dialog roots are assigned in GoRoutine after their sub-scenes finish
        /// loading, and are null before then.
        /// </summary>
        protected LLGameLogRoot _gameLogRoot;
        protected LLPauseScreenRoot _pauseGame;
        protected LLRulesDialogRoot _rulesDialog;

        /// <summary>
        /// Set in GoRoutine from the GameController component on this same GameObject; PauseGame
        /// ignores requests while it is still null.
        /// </summary>
        public GameController _gameController;

        /// <summary>
        /// True while the pause or rules dialog is open; OnApplicationFocus checks it so losing
        /// focus does not open a second pause.
        /// </summary>
        private bool _gamePaused;

        /// <summary>
        /// Pauses the game flow before showing the log. Nothing in this method resumes it;
        /// ProcessGameEvent sets the flow from a ToggleEventLogEvent's IsOpen value.
        /// </summary>
        public void OpenGameLog()
        {
            _gameController.PauseGameFlow = true;
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect);
            _gameLogRoot.Show();
        }

        /// <summary>
        /// Event handler registered in PreGo. Only log toggle events have an effect, and the
        /// routine completes at once.
        /// </summary>
        public IEnumerator ProcessGameEvent(IGameEvent gameEvent)
        {
            if (gameEvent is ToggleEventLogEvent logToggle)
            {
                _gameController.PauseGameFlow = logToggle.IsOpen;
            }

            yield break;
        }

        /// <summary>
        /// This parameterless overload is the delegate that GoRoutine pushes onto the back-button
        /// stack and that BackPressed later clears and pops.
        /// </summary>
        public void PauseGame()
        {
            PauseGame(null);
        }

        /// <summary>
        /// The tutorial step is passed on to PauseRoutine so that a quit can be reported for that
        /// step.
        /// </summary>
        public void PauseGame([UsedImplicitly] TutorialStep currentTutorialStep)
        {
            if (_gameController == null)
            {
                return;
            }

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect);
            StartCoroutine(PauseRoutine(currentTutorialStep));
        }

        public void ShowRules(RectTransform startTarget)
        {
            StartCoroutine(ShowRulesRoutine(startTarget));
        }

        /// <summary>
        /// Shared by ShowRulesRoutine and PauseRoutine. It records whether the flow was already
        /// paused when a dialog opened, so that a tutorial leaves the flow paused after the dialog
        /// closes.
        /// </summary>
        private bool _wasFlowAlreadyPaused;

        private IEnumerator ShowRulesRoutine(RectTransform startTarget)
        {
            // Haptics, pause flow
            _wasFlowAlreadyPaused = _gameController.PauseGameFlow;
            // Network games freeze neither the flow nor the time scale; only the timer blocker
            // below applies to them.
            if (Parameter.Config.GameType != GameConfig.eGameType.Network)
            {
                _gameController.PauseGameFlow = true;
                Time.timeScale = 0.0f;
            }

            _gamePaused = true;
            // Paired with RemoveTimerBlocker once the dialog closes.
            _gameTimerService.AddTimerBlocker();

            yield return _rulesDialog.ShowRoutine(startTarget);

            // On Close:
            Time.timeScale = Parameter.Config.Soak
                ? (Parameter.Config.GameType == GameConfig.eGameType.Network
                    ? 2
                    : 100)
                : 1; // Simulate faster when in soak mode.

            // Outside tutorials the flow is always resumed, even if it was paused before the
            // dialog opened and even in network games, where this routine never paused it.
            // Tutorials resume it only if it was running when the dialog opened.
            if (Parameter.Config.GameType != GameConfig.eGameType.Tutorial)
            {
                _gameController.PauseGameFlow = false;
            }
            else
            {
                if (!_wasFlowAlreadyPaused)
                {
                    _gameController.PauseGameFlow = false;
                }
            }

            _gamePaused = false;
            _gameTimerService.RemoveTimerBlocker();
        }

        /// <summary>
        /// Leaves the game in this order: send the resignation, drop the event handlers, disconnect
        /// the network if needed, clean up the back-button stack, record the quit with the timer,
        /// then change scene.
        /// </summary>
        public virtual void BackPressed()
        {
            _gameController.SendGameEndMessage("resign", null, null);

            // Unregisters the handlers added in PreGo and, for tutorials, in SetupTutorial.
            GameEventController.RemoveHandlers();

            // the network service needs to be disconnected 
            // so that when the player heads back to the menus,
            // the network isn't left in an open state that 
            // could cause conflicts when trying to queue up again.
            if (Parameter.Config.GameType == GameConfig.eGameType.Network)
            {
                _reconnector.Disconnect();
            }

            // Removes the back-button entries stacked above PauseGame, then pops the PauseGame
            // entry that GoRoutine pushed.
            _backButtonManager.ClearUntil(PauseGame);
            _backButtonManager.Pop(PauseGame, true);

            _gameTimerService.PlayerQuitGame();

            // head back to the menus
            _curtains.ChangeSceneT<LLTitleRoot, LLTitleRoot.EntryType>(LLTitleRoot.EntryType.SkipIntro);
        }

        /// <summary>
        /// Works like ShowRulesRoutine, except that the dialog's result can end the game.
        /// </summary>
        [NotNull]
        private IEnumerator PauseRoutine(TutorialStep currentTutorialStep = null)
        {
            // Handles haptics, pausing the flow, and time scale.
            _wasFlowAlreadyPaused = _gameController.PauseGameFlow;
            if (Parameter.Config.GameType != GameConfig.eGameType.Network)
            {
                _gameController.PauseGameFlow = true;
                Time.timeScale = 0.0f;
            }

            // Tells the dialog whether this is a network game. Its boolean Result becomes true
            // when the player chooses to quit.
            AsyncTaskStatusT<bool> pauseGame = _pauseGame.RunDialog(Parameter.Config.GameType == GameConfig.eGameType.Network);
            _gamePaused = true;
            _gameTimerService.AddTimerBlocker();

            yield return pauseGame;

            // On Close:
            Time.timeScale = Parameter.Config.Soak
                ? (Parameter.Config.GameType == GameConfig.eGameType.Network
                    ? 2
                    : 100)
                : 1; // Simulate faster when in soak mode.

            if (pauseGame.Result) // user clicked the quit button
            {
                // Send a special message for tutorial analytics.
                if (currentTutorialStep != null)
                {
                    // The step's start time is turned into an elapsed time. For example, a step
                    // that started at 40 and is quit at a game time of 95 is stored as 55.
                    currentTutorialStep._stepTime = _gameTimerService.CurrentGameTime - currentTutorialStep._stepTime;
                    currentTutorialStep._stepStatus = StepStatus.QUIT;
                    _pubSub.Publish(LoveLetterChannels.LLC_Tutorial, currentTutorialStep);
                }

                // Returns before the restoration steps below, so on this path _gamePaused stays
                // true and the timer blocker is not removed.
                BackPressed();
                yield break;
            }

            if (Parameter.Config.GameType != GameConfig.eGameType.Tutorial)
            {
                _gameController.PauseGameFlow = false;
            }
            else
            {
                if (!_wasFlowAlreadyPaused)
                {
                    _gameController.PauseGameFlow = false;
                }
            }

            _gamePaused = false;
            _gameTimerService.RemoveTimerBlocker();
        }

        protected override void PreGo()
        {
            // If the scene was opened without parameters, it falls back to the default
            // configuration.
            Parameter = Parameter ?? new GameParams(GameConfig.DefaultConfig);

            GameConfig config = Parameter.Config;
            //Send inGameStart messages
            if (!config.Soak)
            {
                var gameStartMessage = new GameStartMessage();

                if (config.GameType == GameConfig.eGameType.Network)
                {
                    // A network session id is the room's id joined with the game seed.
                    gameStartMessage.match_session_id = _network.Room.Data.Id + config.Seed;
                }
                else // offline game
                {
                    // An offline id is a UTC timestamp with six fractional-second digits joined
                    // with the seed. It is stored back into the config as OfflineGameId.
                    Parameter.Config.OfflineGameId = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.ffffff") + config.Seed;
                    gameStartMessage.match_session_id = Parameter.Config.OfflineGameId;
                }

                // Only the Local, Network and Tutorial game types are accepted. Any other type
                // throws here, before PreGo reaches AddHandler.
                switch (config.GameType)
                {
                    case GameConfig.eGameType.Local:
                        gameStartMessage.mode = "solo";
                        break;
                    case GameConfig.eGameType.Network:
                        gameStartMessage.mode = "online";
                        break;
                    case GameConfig.eGameType.Tutorial:
                        gameStartMessage.mode = "tutorial";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("config.GameType", config.GameType, null);
                }

                gameStartMessage.activated_dlc = null;
                gameStartMessage.player_count_human = config.Players.Count(p => p.type == GameConfig.ePlayerType.Human);
                gameStartMessage.player_count_ai = config.Players.Count(p => p.type == GameConfig.ePlayerType.AI);
                gameStartMessage.player_playorder = config.StartingPlayer;

                /**
                 * For inviteSent vs inviteReceived:
                 * We record the host of the game as inviteSent, but the clients are recorded as inviteReceived.
                 * This is in part because we currently use master client for host assignment, but eventually
                 * that will need to be factored if it's important to know full relationship in analytics.
                 */
                if (config.GameType == GameConfig.eGameType.Network)
                {
                    // A private room gives inviteSent for the local leader and inviteReceived for
                    // everyone else. Any other room type gives matchmaking, and offline games give
                    // create.
                    switch (_network.Room.Data.RoomType)
                    {
                        case global::Shared.DordaTec.NetRoutines.GetRoomState.Dao.eType.private_room when _network.Room.IsLocalLeader:
                            gameStartMessage.launch_method = "inviteSent";
                            break;
                        case global::Shared.DordaTec.NetRoutines.GetRoomState.Dao.eType.private_room:
                            gameStartMessage.launch_method = "inviteReceived";
                            break;
                        default:
                            gameStartMessage.launch_method = "matchmaking";
                            break;
                    }
                }
                else // offline game
                {
                    gameStartMessage.launch_method = "create";
                }

                gameStartMessage.player_clock_sec = config.GameType == GameConfig.eGameType.Network ? (int?)0 : (int?)null;
                // Reports the highest difficulty among all players, converted to a string.
                gameStartMessage.difficulty = config.Players.Max(p => p.difficulty).ToString();
                gameStartMessage.is_online = config.GameType == GameConfig.eGameType.Network;
                gameStartMessage.is_tutorial = config.GameType == GameConfig.eGameType.Tutorial;
                gameStartMessage.is_asynchronous = false;
                gameStartMessage.is_private = config.GameType == GameConfig.eGameType.Network && _network.Room.Data.RoomType == global::Shared.DordaTec.NetRoutines.GetRoomState.Dao.eType.private_room;
                gameStartMessage.is_ranked = false;

                _pubSub.Publish(LoveLetterChannels.LLC_GameStart, gameStartMessage);
            }
            else
            {
                // Soak runs publish no analytics and show the log button instead.
                _logButton.gameObject.SetActive(true);
            }

            // Registered for every game type, soak or not; BackPressed removes it through
            // RemoveHandlers.
            GameEventController.AddHandler(this);
        }

        protected override IEnumerator GoRoutine()
        {
            // Makes the back button open the pause dialog for the rest of the game.
            _backButtonManager.Push(PauseGame);

            PlayMusic();

            // Load sub-scenes.
            yield return base.GoRoutine();

            // Each dialog scene is awaited before the next one starts, so the loads run one after
            // another. Every Root is read only after all of them have finished.
            SceneDirector.SceneLoadOp<LLGuardSelectDialogRoot> guardSelect = _director.AddNewScene<LLGuardSelectDialogRoot>();
            yield return guardSelect;

            SceneDirector.SceneLoadOp<LLPlayerHandViewDialogRoot> playerHandView = _director.AddNewScene<LLPlayerHandViewDialogRoot>();
            yield return playerHandView;

            SceneDirector.SceneLoadOp<LLMoveViewDialogRoot> moveView = _director.AddNewScene<LLMoveViewDialogRoot>();
            yield return moveView;

            SceneDirector.SceneLoadOp<LLCardInfoDialogRoot> cardInfoView = _director.AddNewScene<LLCardInfoDialogRoot>();
            yield return cardInfoView;

            SceneDirector.SceneLoadOp<LLGameLogRoot> gameLog = _director.AddNewScene<LLGameLogRoot>();
            yield return gameLog;

            SceneDirector.SceneLoadOp<LLRoundCompleteDialogRoot> roundCompleteDialog = _director.AddNewScene<LLRoundCompleteDialogRoot>();
            yield return roundCompleteDialog;

            SceneDirector.SceneLoadOp<LLPauseScreenRoot> pauseGame = _director.AddNewScene<LLPauseScreenRoot>();

            yield return pauseGame;

            SceneDirector.SceneLoadOp<LLRulesDialogRoot> rulesDialogLoad = _director.AddNewScene<LLRulesDialogRoot>();
            yield return rulesDialogLoad;

            LLGuardSelectDialogRoot guardSelectRoot = guardSelect.Root;
            LLPlayerHandViewDialogRoot cardViewRoot = playerHandView.Root;
            LLMoveViewDialogRoot moveViewRoot = moveView.Root;
            LLCardInfoDialogRoot cardInfoViewRoot = cardInfoView.Root;
            LLRoundCompleteDialogRoot roundCompleteDialogRoot = roundCompleteDialog.Root;
            _rulesDialog = rulesDialogLoad.Root;

            //Load in the cards
            CardRepository cardRepo = Parameter.Config.GameType == GameConfig.eGameType.Tutorial ? _tutorialCardRepository : _cardRepository;

            if (LoveLetterGlobalSettings.UseRiggedTestDeck)
            {
                cardRepo = _riggedTestRepository;
            }

            // The same CardIndex is given to both the card factory and the game-state factory.
            var cardIndex = new CardIndex();
            var cardFactory = new CardFactory(cardRepo, cardIndex);
            GameState gameState = new GameStateFactory(cardFactory, cardIndex, Parameter.Config).CreateGameState();

            //Setup objects
            _gameLogRoot = gameLog.Root;
            _pauseGame = pauseGame.Root;

            _gameController = GetComponent<GameController>();

            // Tutorial
            if (Parameter.Config.GameType == GameConfig.eGameType.Tutorial)
            {
                // Awaited so that the tutorial listeners are registered before StartController
                // runs.
                yield return SetupTutorial(gameState, cardInfoViewRoot, moveViewRoot, guardSelectRoot);
            }
            else
            {
                // Non-tutorial games get an achievement listener; the instance is not kept in any
                // field here.
                new LLAchievementEventListener(_achievementService, gameState, _gameController);
            }

            //Start the game
            _gameController.StartController
            (
                guardSelectRoot,
                cardViewRoot,
                moveViewRoot,
                cardInfoViewRoot,
                _gameLogRoot,
                roundCompleteDialogRoot,
                _network,
                gameState,
                _cardRepository,
                _sfx,
                _localisationService,
                _pubSub,
                _gameTimerService
            );

            //Keep the Game Loop running until the Game is complete.
            StartCoroutine(RunGame(gameState));
        }

        private void PlayMusic()
        {
            // Play a random background music.
            switch (UnityEngine.Random.Range(1, 4))
            {
                case 1:
                    _music.PlayTrack(MusicService.Track.Ingame_1);
                    break;
                case 2:
                    _music.PlayTrack(MusicService.Track.Ingame_2);
                    break;
                case 3:
                    _music.PlayTrack(MusicService.Track.Ingame_3);
                    break;
                default:
                    _music.PlayTrack(MusicService.Track.Ingame_1);
                    break;
            }
        }

        /// <summary>
        /// Builds the tutorial UI, controller and listener. It registers the listener for both game
        /// events and actions, waits for setup to finish, then starts the tutorial run without
        /// waiting for it.
        /// </summary>
        protected virtual IEnumerator SetupTutorial(GameState gameState, LLCardInfoDialogRoot cardInfoViewRoot, LLMoveViewDialogRoot moveViewRoot, LLGuardSelectDialogRoot guardSelectRoot)
        {
            var playerHand = GetComponentInChildren<PlayerHand>();
            var tutorialUI = new TutorialUI(this, _localisationService, _director, _playerTutorialHUD, _aiTutorialHUD, playerHand, cardInfoViewRoot, moveViewRoot, guardSelectRoot, _deck, _bank, _logButton);
            var tutorialController = new TutorialController(tutorialUI, _gameController, gameState, _gameTimerService, _pubSub);
            var tutorialListener = new TutorialEventListener(tutorialController);
            GameEventController.AddHandler(tutorialListener); // must be called before any game logic processes
            _gameController.AddActionHandler(tutorialListener);

            yield return tutorialController.SetupTutorial();
            StartCoroutine(tutorialController.RunTutorial());
        }

        protected IEnumerator RunGame(GameState gameState)
        {
            // The gameplay timer starts just before the controller's loop begins.
            _gameTimerService.StartGameplayTimer();
            yield return _gameController.RunGame();
        }

        /// <summary>
        /// Pauses when the app loses focus, unless a dialog already has the game paused or the game
        /// is running in the editor.
        /// </summary>
        protected virtual void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                if (_gamePaused || CalmeFenGlobalSettings.platformInfo.isEditor)
                {
                    return;
                }
                PauseGame();
            }
        }
    }
}
