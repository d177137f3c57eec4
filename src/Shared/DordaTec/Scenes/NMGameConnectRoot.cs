/*
 * Runs the online lobby scene. It connects to the network service, then joins a public room,
 * creates a private room, joins one by typed key, or follows an invite, and hands a network game
 * config to the game scene once the room starts play. StartJoinGame records a pending join type
 * and connects. OnStatusChanged carries that join out once the status turns Online, and RoomJoined
 * stores the room and subscribes to it. Every player event funnels through RefreshPlayerData.
 * Public rooms run a one-second countdown that starts the game at zero. In private rooms the
 * leader picks tokens to win, turn time and hidden stars before starting. Errors disconnect and
 * show a message, and public mode then returns to the title.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnityCommon.Unity.Logging;
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using Game.Scenes;
using Game.UI.Dialogs;
using Game.UI.Gameplay;
using LoveLetter.Scripts.Audio;
using Shared.DordaTec;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Shared.DordaTec.Scenes
{
    /// <summary>
    /// Scene root that receives connection callbacks as IConnectionDelegate and room callbacks as
    /// IRoomDelegate; it registers for them in Go and RoomJoined and removes itself in Unload.
    /// </summary>
    public class NMGameConnectRoot : Shared.Scripts.SceneRootT<NMGameConnectRoot.Params>, IConnectionDelegate, IRoomDelegate
    {
        /// <summary>
        /// Entry parameter: either an invite id, which always means a private game, or a game type
        /// with an empty id.
        /// </summary>
        public class Params
        {
            public enum eGameType
            {
                Private,
                Public
            }

            public readonly eGameType GameType;
            public readonly string GameId;

            public Params(string gameId)
            {
                this.GameId = gameId;
                this.GameType = eGameType.Private;
            }

            /// <summary>
            /// Sets GameId to the empty string, so WasInvited is false for every instance built
            /// through this constructor.
            /// </summary>
            public Params(eGameType gameType)
            {
                this.GameId = string.Empty;
                this.GameType = gameType;
            }

            /// <summary>
            /// True when GameId differs from the empty string. Go uses this to join straight away
            /// for an invite instead of waiting for the player to choose create or join.
            /// </summary>
            public bool WasInvited { get { return this.GameId != string.Empty; } }
        }

        /// <summary>
        /// DefaultPublic is what Go falls back to when the scene is opened with no parameter.
        /// </summary>
        public static readonly Params DefaultPublic = new Params(Params.eGameType.Public);
        public static readonly Params DefaultPrivate = new Params(Params.eGameType.Private);

        /// <summary>
        /// Reads through Parameter, so it is only meaningful after Go has replaced a null Parameter
        /// with the default.
        /// </summary>
        private Params.eGameType GameType { get { return this.Parameter.GameType; } }

        /// <summary>
        /// Pending action for the next time the connection turns Online, read by OnStatusChanged.
        /// RoomJoined resets it to eInvalid so a later status change does not join a second time.
        /// </summary>
        private enum JoinType
        {
            eInvalid,
            ePublic,
            eJoinPrivate,
            eCreatePrivate,
            eInvite
        }

        /// <summary>
        /// Local view of room membership. UpdateStatus ignores status updates in eNone and
        /// eExiting, and LeaveRoom only calls Leave in eIn.
        /// </summary>
        private enum RoomStatus
        {
            eNone,
            eJoining,
            eExiting,
            eIn
        }

        [SerializeField, Required]
        private ConnectionInfoDisplay _connectionInfo;

        [SerializeField, Required]
        private HelpBar _errorDisplay;

        [SerializeField, Required]
        private TextMeshProUGUI _titleLabel;

        [SerializeField, Required]
        private LLScrollPanel _scrollPanel;
        
        [Header("Private Room")]
        [SerializeField, Required]
        private TextMeshProUGUI _shareCodeLabel;

        [SerializeField, Required]
        private RectTransform _shareCodeContainer;

        [SerializeField, Required]
        private Button _startButton;

        [Space]
        [SerializeField, Required]
        private GameObject[] _leaderControls;

        [SerializeField, Required]
        private Button _addTokensToWinButton;

        [SerializeField, Required]
        private Button _subtractTokensToWinButton;

        [SerializeField, Required]
        private Button _resetTokensToWinButton;

        [SerializeField, Required]
        private TextMeshProUGUI _tokensToWinLabel;

        [SerializeField, Required]
        private Button _addTurnTimeButton;

        [SerializeField, Required]
        private Button _subtractTurnTimeButton;

        [SerializeField, Required]
        private Button _resetTurnTimeButton;

        [SerializeField, Required]
        private TextMeshProUGUI _turnTimeLabel;

        [SerializeField, Required]
        private Button _viewGameSettingsButton;

        [SerializeField, Required]
        private Button _hideGameSettingsButton;

        [SerializeField, Required]
        private Toggle _hideStarsToggle;

        /// <summary>
        /// Kept between GameConfig.MinTokensToWin and MaxTokensToWin by the add and subtract
        /// buttons. ResetTokensToWin sets it from the room's player count.
        /// </summary>
        private int _tokensToWin;

        /// <summary>
        /// Countdown in seconds for public rooms. It holds 99 while fewer than two players are
        /// present. UpdatePublicTimers and OnRoomTimeSync can only lower it, and DecrementTimer
        /// counts it down once a second.
        /// </summary>
        private int _publicGameTimer = 99;
        private int _publicGameTimerTotal = 99;

        /// <summary>
        /// Turn limit in seconds, moved in steps of 30. A value of 0 is shown as the localised off
        /// text.
        /// </summary>
        private int _turnTimeLimit = LoveLetterGlobalSettings.OnlineTurnTimeLimit;

        [Header("Public Room")]
        [SerializeField, Required]
        private GameObject _waitingForPlayersDisplay;

        [SerializeField, Required]
        private GameObject _waitingSpinner;

        [SerializeField, Required]
        private TextMeshProUGUI _waitingForPlayersLabel;

        [SerializeField, Required]
        private TextMeshProUGUI _publicGameTimerText;

        [SerializeField, Required]
        private Image _publicGameTimerFill;

        [SerializeField, Required]
        private GameObject _publicGameTimerObj;

        [Header("")]

        [SerializeField, Required]
        private UserList _playerList;

        [Header("RoomKey Input")]
        [SerializeField, Required]
        private TMP_InputField _roomKeyInput;

        [Header("Content Containers")]

        [SerializeField, Required]
        private RectTransform _privateGameButtonsContent;

        [SerializeField, Required]
        private RectTransform _roomKeyContent;

        [SerializeField, Required]
        private RectTransform _ingameContent;

        [SerializeField, Required]
        private GameConfigScrollSnap _configScrollSnap;

        [Inject]
        private INetService _online;

        [Inject]
        protected ICurtains _curtains;

        [Inject]
        protected SceneDirector _director;

        [Inject]
        private UserService _userService;

        [Inject]
        private LLLocalisationService _localisation;

        [Inject]
        private DeepLinkService _deepLinkService;

        [Inject]
        private BackButtonManager _backBtnMgr;

        [Inject]
        private LLSFXService _sfx;

        /// <summary>
        /// Assigned only in GoRoutine after the invite-friends scene loads. OnFriendsPressed relies
        /// on it outside the tablet path.
        /// </summary>
        private LLInviteFriendsRoot _inviteFriends;

        /// <summary>
        /// Resting scales of the two settings buttons, captured in Go so the tweens that shrink a
        /// button to zero can grow it back to its real size.
        /// </summary>
        private Vector3 _viewSettingsButtonScale;
        private Vector3 _hideSettingsButtonScale;

        private Room _room;
        private JoinType _currentJoinType = JoinType.eInvalid;
        private RoomStatus _roomStatus = RoomStatus.eNone;

        /// <summary>
        /// Set when a join fails and the user id is regenerated. On reconnect it makes
        /// OnStatusChanged rejoin with the key already typed instead of showing the key input
        /// again.
        /// </summary>
        private bool _retryingPrivate;

        /// <summary>
        /// Handle to the public countdown started in RoomJoined, kept so BackPressed can stop it.
        /// </summary>
        private Coroutine _decrementTimer;

        /// <summary>
        /// Order matters here. Button scales are captured before the hide button is zeroed, and the
        /// delegate is registered before StartJoinGame connects so the first status callbacks reach
        /// this object.
        /// </summary>
        protected override void Go()
        {
            _viewSettingsButtonScale = _viewGameSettingsButton.transform.localScale;
            _hideSettingsButtonScale = _hideGameSettingsButton.transform.localScale;
            _hideGameSettingsButton.transform.localScale = Vector3.zero;
            _hideGameSettingsButton.gameObject.SetActive(false);

            // Parameter is defaulted first, as SetInitialUIState reads GameType through it.
            Parameter = Parameter ?? DefaultPublic;

            HideAllUI();
            SetInitialUIState();

            _online.AddDelegate(this);

            _roomKeyInput.onSubmit.AddListener(OnRoomKeyEntered);

            // Soak mode lifts input restrictions on the key field and runs the scene at double
            // time scale.
            if (LoveLetterGlobalSettings.Soak)
            {
                _roomKeyInput.contentType = TMP_InputField.ContentType.Standard;
                _roomKeyInput.characterLimit = 0;
                Time.timeScale = 2f;
            }

            // BackPressed stays on the back-button stack until ChangeScene or BeginGame pops it.
            _backBtnMgr.Push(BackPressed);

            // Public games connect at once. Private games only connect here for an invite;
            // otherwise they wait for the create or join buttons.
            if (Parameter.GameType == Params.eGameType.Public)
            {
                _titleLabel.text = _localisation.GetText("NMN_public_game");
                StartJoinGame(JoinType.ePublic);
            }
            else
            {
                _titleLabel.text = _localisation.GetText("NMN_private_game");
                if (Parameter.WasInvited)
                {
                    StartJoinGame(JoinType.eInvite);
                }
            }
        }

        /// <summary>
        /// After the base routine, loads the invite-friends scene as an extra scene and waits until
        /// it reports ready.
        /// </summary>
        protected override IEnumerator GoRoutine()
        {
            yield return base.GoRoutine();
            var loadInviteFriends = _director.AddNewScene<LLInviteFriendsRoot>();
            yield return loadInviteFriends;

            this._inviteFriends = loadInviteFriends.Root;
            yield return _inviteFriends.Ready;
        }

        /// <summary>
        /// Pops BackPressed first so the handler does not outlive the scene, then switches to the
        /// title scene, skipping its intro.
        /// </summary>
        protected virtual void ChangeScene()
        {
            _backBtnMgr.Pop(BackPressed);
            _curtains.ChangeSceneT<LLTitleRoot, LLTitleRoot.EntryType>(LLTitleRoot.EntryType.SkipIntro);
        }

        /// <summary>
        /// Disconnects, shows the reason, and resets the UI. Only a public game leaves the scene,
        /// and only when the error display reports completion. A private game stays on the create
        /// or join buttons.
        /// </summary>
        private void ErrorExit(string reason)
        {
            Disconnect();
            ShowError(reason, () =>
            {
                if (GameType == Params.eGameType.Public)
                {
                    ChangeScene();
                }
            });
            SetInitialUIState();
        }

        private void Disconnect()
        {
            LeaveRoom();
            _online.Disconnect();
        }

        /// <summary>
        /// Leave is only sent while actually in a room. The status always returns to eNone, which
        /// also silences UpdateStatus.
        /// </summary>
        private void LeaveRoom()
        {
            if (_roomStatus == RoomStatus.eIn)
            {
                _online.Leave();
            }
            _roomStatus = RoomStatus.eNone;
        }

        /// <summary>
        /// Needs a joined room, since it reads the invite key from _room.
        /// </summary>
        public void OnSharePressed()
        {
            _deepLinkService.ShareLink(_room.Data.InviteKey);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
        }

        public void OnFriendsPressed()
        {
            // On a tablet outside the editor this uses the share link instead of the friends
            // panel.
            if (LoveLetterGlobalSettings.Platform.isTablet && !LoveLetterGlobalSettings.Platform.isEditor)
            {
                OnSharePressed();
                return;
            }
            _inviteFriends.Show(_room.Data.InviteKey);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
        }

        /// <summary>
        /// Prefers the input field's text over the submitted argument. When both are empty, nothing
        /// happens and the UI is left as it is.
        /// </summary>
        public virtual void OnRoomKeyEntered(string roomKey)
        {
            var key = string.IsNullOrEmpty(_roomKeyInput.text) ? roomKey : _roomKeyInput.text;
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            HideAllUI();
            
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            // Checks the Photon connection directly. If it is down, the join is not attempted and
            // the text stored under the error-420 key is shown through ErrorExit.
            if (PhotonNetwork.connectionState != ConnectionState.Connected)
            {
                ErrorExit(_localisation.GetText("pun_error_" + 420));
            }
            else
            {
                _online.JoinPrivateRoom(key);
            }
        }

        /// <summary>
        /// Public: disconnect, stop the countdown and leave the scene. Private, while in or joining
        /// a room: disconnect and return to the create or join buttons. Private, otherwise:
        /// disconnect and leave the scene.
        /// </summary>
        public virtual void BackPressed()
        {
            if (Parameter.GameType == Params.eGameType.Public)
            {
                Disconnect();
                // Stops the countdown that RoomJoined started, if a room was joined.
                if (_decrementTimer != null)
                {
                    StopCoroutine(_decrementTimer);
                }
                ChangeScene();
            }
            else if (_roomStatus == RoomStatus.eIn || _roomStatus == RoomStatus.eJoining)
            {
                Disconnect();
                SetInitialUIState();
            }
            else
            {
                Disconnect();
                ChangeScene();
            }
        }

        public virtual void Quit()
        {
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            Disconnect();
            ChangeScene();
        }

        public virtual void OnStartCreatePrivateGame()
        {
            HideAllUI();
            StartJoinGame(JoinType.eCreatePrivate);
        }

        public virtual void OnStartJoinPrivateGame()
        {
            HideAllUI();
            StartJoinGame(JoinType.eJoinPrivate);
        }

        /// <summary>
        /// With no room, logs the full connection state, disconnects unless already offline and
        /// resets the UI, leaving the scene only for a public game. With a room, sends the leader's
        /// chosen tokens, turn time and star setting to it.
        /// </summary>
        public virtual void OnStartGame()
        {
            if (_room == null)
            {
                logger.Error("StartGame pressed in a null room: " +
                             "RoomStatus: " + _roomStatus + " " +
                             "JoinType: " + _currentJoinType + " " +
                             "GameType: " + GameType + " " +
                             "OnlineStatus: " + _online.Status + " " +
                             "PhotonStatus: " + PhotonNetwork.connectionState + " " +
                             "PhotonStatusDetailed: " + PhotonNetwork.connectionStateDetailed);
                if (_online.Status != OnlineStatus.Offline)
                {
                    Disconnect();
                }
                SetInitialUIState();
                if (GameType == Params.eGameType.Public)
                {
                    ChangeScene();
                }
            }
            else
            {
                _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
                _room.StartGame(_tokensToWin, _turnTimeLimit, _hideStarsToggle.isOn);
            }
        }

        /// <summary>
        /// Clamped, so pressing at MaxTokensToWin leaves the value unchanged. UpdateTokensDisplay
        /// then disables the button.
        /// </summary>
        public void AddTokensToWin()
        {
            _tokensToWin = Mathf.Min(GameConfig.MaxTokensToWin, _tokensToWin + 1);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            UpdateTokensDisplay();
        }

        public void SubtractTokensToWin()
        {
            _tokensToWin = Mathf.Max(GameConfig.MinTokensToWin, _tokensToWin - 1);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            UpdateTokensDisplay();
        }

        /// <summary>
        /// Uses at least 2 as the player count, so a room with one player gets the two-player
        /// default. Reads _room, so it needs a joined room.
        /// </summary>
        public void ResetTokensToWin()
        {
            _tokensToWin = GameConfig.GetDefaultTokensToWin(Mathf.Max(_room.Data.PlayerCount, 2), GameConfig.eGameType.Local);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            UpdateTokensDisplay();
        }

        /// <summary>
        /// Adds 30 seconds, capped at MaxOnlinePrivateTurnTime.
        /// </summary>
        public void AddTurnTime()
        {
            _turnTimeLimit = Mathf.Min(LoveLetterGlobalSettings.MaxOnlinePrivateTurnTime, _turnTimeLimit + 30);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            UpdateTurnTimeDisplay();
        }

        /// <summary>
        /// Floors at 0. For example, 30 becomes 0, which is shown as off, and a further press
        /// leaves it at 0.
        /// </summary>
        public void SubtractTurnTime()
        {
            _turnTimeLimit = Mathf.Max(0, _turnTimeLimit - 30);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            UpdateTurnTimeDisplay();
        }
        public void ResetTurnTime()
        {
            _turnTimeLimit = LoveLetterGlobalSettings.OnlineTurnTimeLimit;
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuClick);
            UpdateTurnTimeDisplay();
        }

        /// <summary>
        /// Scrolls to the settings and shrinks the view button over 0.2 seconds. When that tween
        /// ends, it swaps the buttons and grows the hide button back to its captured scale.
        /// </summary>
        public void ViewGameSettings()
        {
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
            _configScrollSnap.ViewGameSettings();
            _viewGameSettingsButton.transform.DOScale(0f, 0.2f).OnComplete(() =>
            {
                _viewGameSettingsButton.gameObject.SetActive(false);
                _hideGameSettingsButton.gameObject.SetActive(true);
                _hideGameSettingsButton.transform.DOScale(_hideSettingsButtonScale, 0.2f);
            });
        }


        /// <summary>
        /// The reverse swap. The view button only comes back while in a room, because
        /// SetInitialUIState also calls this when no room is present.
        /// </summary>
        public void HideGameSettings()
        {
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuOpen);
            _configScrollSnap.CloseGameSettings();
            _hideGameSettingsButton.transform.DOScale(0f, 0.2f).OnComplete(() =>
            {
                _viewGameSettingsButton.gameObject.SetActive(_roomStatus == RoomStatus.eIn);
                _hideGameSettingsButton.gameObject.SetActive(false);
                _viewGameSettingsButton.transform.DOScale(_viewSettingsButtonScale, 0.2f);
            });
        }

        /// <summary>
        /// Drops updates while not joining or in a room, so the connection display stays as it is
        /// during an exit or after leaving.
        /// </summary>
        private void UpdateStatus(OnlineStatus status)
        {
            if (_roomStatus == RoomStatus.eNone || _roomStatus == RoomStatus.eExiting)
            {
                return;
            }
            this._connectionInfo.UpdateStatus(status);
        }

        /// <summary>
        /// Add and subtract are disabled at the bounds. Reset is only interactable while the value
        /// differs from the default for the current player count.
        /// </summary>
        private void UpdateTokensDisplay()
        {
            _tokensToWinLabel.text = _tokensToWin.ToString();
            _addTokensToWinButton.interactable = _tokensToWin < GameConfig.MaxTokensToWin;
            _subtractTokensToWinButton.interactable = _tokensToWin > GameConfig.MinTokensToWin;
            _resetTokensToWinButton.interactable =
                _tokensToWin != GameConfig.GetDefaultTokensToWin(Mathf.Max(_room.Data.PlayerCount, 2), GameConfig.eGameType.Local);
        }

        /// <summary>
        /// A limit of 0 or less shows the localised off text instead of a number.
        /// </summary>
        private void UpdateTurnTimeDisplay()
        {
            _turnTimeLabel.text = _turnTimeLimit <= 0
                ? _localisation.GetText("ui_multiplayer_turntimeroff")
                : _turnTimeLimit.ToString();
            _addTurnTimeButton.interactable = _turnTimeLimit < LoveLetterGlobalSettings.MaxOnlinePrivateTurnTime;
            _subtractTurnTimeButton.interactable = _turnTimeLimit > 0;
            _resetTurnTimeButton.interactable = _turnTimeLimit != LoveLetterGlobalSettings.OnlineTurnTimeLimit;
        }

        /// <summary>
        /// Leadership only counts in private games, so public rooms never show the leader controls.
        /// The start button fades before it is activated or hidden, and it is only interactable
        /// with at least two players.
        /// </summary>
        private void UpdateLeaderControls()
        {
            var isLocalLeader = _room.IsLocalLeader && GameType == Params.eGameType.Private;
            _startButton.GetComponent<CanvasGroup>().DOFade(isLocalLeader ? 1 : 0, 0.5f).OnComplete(() =>
            {
                _startButton.gameObject.SetActive(isLocalLeader);
            });
            _startButton.interactable = _room.Data.PlayerCount > 1;
            _viewGameSettingsButton.gameObject.SetActive(isLocalLeader);

            // Token count is reset to the default while any leader control is still hidden, before
            // the controls are switched, so a new leader starts from it and keeps its own choice.
            if (_leaderControls.Any(element => !element.activeInHierarchy))
            {
                ResetTokensToWin();
            }
            SetLeaderControlsEnabled(isLocalLeader);
            UpdateTokensDisplay();
            UpdateTurnTimeDisplay();
        }

        /// <summary>
        /// Public countdown length falls as players arrive: 2 players give 50 - 20 = 30 seconds and
        /// 3 give 20. Min never raises a countdown that is already lower. At 4 players the timer is
        /// cut to 1 and the game starts directly.
        /// </summary>
        private void UpdatePublicTimers()
        {
            if (_room.Data.PlayerCount == 1)
            {
                _publicGameTimerObj.SetActive(false);
                _waitingForPlayersLabel.text = _localisation.GetText("ui_multiplayer_waiting");
            }

            if (_room.Data.PlayerCount > 1 && _room.Data.PlayerCount < 4)
            {
                _publicGameTimerTotal = 50 - 10 * _room.Data.PlayerCount;
                _publicGameTimer = Mathf.Min(_publicGameTimer, _publicGameTimerTotal);
                _publicGameTimerObj.SetActive(true);
                _waitingForPlayersLabel.text = _localisation.GetText("ui_multiplayer_starting_in");
            }
            else if (_room.Data.PlayerCount == 4)
            {
                _publicGameTimer = Mathf.Min(_publicGameTimer, 1);
                _room.StartGame();
            }

            // The spinner is shown exactly when the timer object is hidden, which covers the
            // one-player waiting state.
            _waitingSpinner.SetActive(!_publicGameTimerObj.activeInHierarchy);

            // The current value is passed to the room's SendRoomTime, and OnRoomTimeSync applies
            // received times by taking the minimum.
            _publicGameTimerText.text = _publicGameTimer.ToString();
            _room.SendRoomTime(_publicGameTimer);
        }

        /// <summary>
        /// Ticks once a second. With two or more players it decrements and updates the fill: a
        /// total of 30 with 29 left gives 29 / 30, about 0.97. Otherwise it resets both values to
        /// 99.
        /// </summary>
        private IEnumerator DecrementTimer()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                if (_room != null && _room.Data.PlayerCount > 1)
                {
                    _publicGameTimer--;
                    _publicGameTimerText.text = _publicGameTimer.ToString();
                    _publicGameTimerFill.fillAmount = (float) _publicGameTimer / (float) _publicGameTimerTotal;
                }
                else
                {
                    _publicGameTimerTotal = 99;
                    _publicGameTimer = _publicGameTimerTotal;
                }

                // Reaching zero or below (a time sync may lower it past zero) ends the loop, so
                // the game starts once and the coroutine stops rather than counting into negatives.
                if (_publicGameTimer <= 0)
                {
                    _room.StartGame();
                    break;
                }
            }
        }

        /// <summary>
        /// Returns to the state before any room: settings closed, key cleared, start and leader
        /// controls hidden, and for private games the create or join buttons.
        /// </summary>
        private void SetInitialUIState()
        {
            HideGameSettings();
            _roomKeyInput.text = string.Empty;
            _startButton.gameObject.SetActive(false);
            _viewGameSettingsButton.gameObject.SetActive(false);
            SetLeaderControlsEnabled(false);
            if (GameType == Params.eGameType.Private)
            {
                _scrollPanel.ChangeContent(_privateGameButtonsContent);
            }
        }

        private void HideAllUI()
        {
            _ingameContent.gameObject.SetActive(false);
            _roomKeyContent.gameObject.SetActive(false);
            _privateGameButtonsContent.gameObject.SetActive(false);
            _startButton.gameObject.SetActive(false);
            SetLeaderControlsEnabled(false);
        }

        private void SetLeaderControlsEnabled(bool enabled)
        {
            foreach (var control in _leaderControls)
            {
                control.SetActive(enabled);
            }
        }

        /// <summary>
        /// The status is set to joining before connecting so that UpdateStatus no longer ignores
        /// updates and shows Connecting straight away.
        /// </summary>
        private void StartJoinGame(JoinType joinType)
        {
            _roomStatus = RoomStatus.eJoining;
            _currentJoinType = joinType;
            _online.Connect(_userService.Username, BuildVersion.OnlineVersion);
            UpdateStatus(OnlineStatus.Connecting);
        }

        /// <summary>
        /// Unregisters from the service and, if one was joined, from the room, so no callbacks
        /// reach the unloaded scene.
        /// </summary>
        protected override void Unload()
        {
            _online.RemoveDelegate(this);
            if (_room != null)
            {
                _room.RemoveDelegate(this);
            }
        }

        /// <summary>
        /// Ignores the start when only one player is present. Otherwise it builds one player config
        /// per room player in room order, with the icon index equal to the seat. Soak mode makes
        /// every player AI.
        /// </summary>
        public void OnGameStarted(GameStartEvent matchParams)
        {
            if (_room.Data.PlayerCount <= 1)
            {
                return;
            }
            var players = new GamePlayerConfig[_room.Data.PlayerCount];
            for (int i = 0; i < players.Length; i++)
            {
                players[i] = new GamePlayerConfig(LoveLetterGlobalSettings.Soak ? GameConfig.ePlayerType.AI : GameConfig.ePlayerType.Human, _room.Data.Players[i].Id, GameConfig.AIDifficulty.Medium)
                {
                    playerIconIndex = i,
                };
            }
            // The starting player is the absolute seed modulo the player count: seed -7 with 3
            // players gives seat 1. Clients with the same seed and count pick the same seat.
            var config = new GameConfig(players, GameConfig.eGameType.Network, matchParams.seed, false)
            {
                TokensToWin = matchParams.tokensToWin,
                StartingPlayer = Mathf.Abs(matchParams.seed) % players.Length,
                NetTurnTimeLimit = matchParams.turnTimeLimit,
                Soak = LoveLetterGlobalSettings.Soak,
                HideCardStars = matchParams.HideStars
            };
            var data = new LLGameRoot.GameParams(config);
            logger.Info(data.Config.Seed.ToString());
            BeginGame(data);
        }

        /// <summary>
        /// Pops BackPressed only if it is still registered, then switches to the game scene with
        /// the built parameters.
        /// </summary>
        protected virtual void BeginGame(LLGameRoot.GameParams gameParams)
        {
            if (_backBtnMgr.ContainsAction(BackPressed))
            {
                _backBtnMgr.Pop(BackPressed);
            }
            _curtains.ChangeSceneT<LLGameRoot, LLGameRoot.GameParams>(gameParams);
        }

        public void OnStatusChanged(OnlineStatus status)
        {
            UpdateStatus(status);
            // Only the Online status triggers the pending join chosen in StartJoinGame or kept
            // through a retry.
            if (status == OnlineStatus.Online)
            {
                if (_currentJoinType == JoinType.eInvite)
                {
                    _online.JoinPrivateRoom(Parameter.GameId);
                }
                else if (_currentJoinType == JoinType.ePublic)
                {
                    _online.JoinPublicRoom();
                }
                else if (_currentJoinType == JoinType.eCreatePrivate)
                {
                    _online.CreateAndJoinPrivateRoom();
                }
                else if (_currentJoinType == JoinType.eJoinPrivate)
                {
                    if (_retryingPrivate)
                    {
                        _online.JoinPrivateRoom(_roomKeyInput.text);
                        _retryingPrivate = false;
                    }
                    else
                    {
                        // A first-time join-by-key shows the key input and focuses it;
                        // OnRoomKeyEntered then makes the join.
                        _scrollPanel.ChangeContent(_roomKeyContent);
                        _roomKeyInput.ActivateInputField();
                    }
                }
            }
        }

        /// <summary>
        /// Error 32750 for a user who is not logged in gets a new user id and a reconnect. On
        /// reconnect OnStatusChanged repeats the pending join type: public joins again, create
        /// creates again, and join-by-key uses the retry flag to rejoin with the typed key. All
        /// other errors end in ErrorExit, with 32758 shown using the message for 32764.
        /// </summary>
        public void RoomJoinError(int error, string result)
        {
            if (error == 32750 && !_userService.IsLoggedIn())
            {
                _online.Disconnect();
                _userService.RegenerateUserId();
                if (GameType == Params.eGameType.Private)
                {
                    _retryingPrivate = true;
                }
                _online.Connect(_userService.Username, BuildVersion.OnlineVersion);
            }
            else
            {
                if (error == 32758)
                {
                    error = 32764;
                }
                ErrorExit(_localisation.GetText("pun_error_" + error));
            }
        }

        /// <summary>
        /// A logged-in user cannot get a new id, so the join ends in an error. Otherwise it
        /// regenerates the id, marks the retry and reconnects.
        /// </summary>
        public void ChannelJoinError()
        {
            if (_userService.IsLoggedIn())
            {
                ErrorExit(_localisation.GetText("ui_multiplayer_user_present"));
            }
            else
            {
                _online.Disconnect();
                _userService.RegenerateUserId();
                logger.Info(_online.UserId + " retrying join");
                _retryingPrivate = true;
                _online.Connect(_userService.Username, BuildVersion.OnlineVersion);
            }
        }

        /// <summary>
        /// Private rooms show the share code and start button. Public rooms show the waiting
        /// display and start the countdown. The room is stored before RefreshPlayerData, which
        /// reads it.
        /// </summary>
        public void RoomJoined(Room room)
        {
            if (room.Data.RoomType == NetRoutines.GetRoomState.Dao.eType.private_room)
            {
                this._shareCodeLabel.text = room.Data.InviteKey;
                this._waitingForPlayersDisplay.gameObject.SetActive(false);
                this._shareCodeContainer.gameObject.SetActive(true);
                this._startButton.gameObject.SetActive(true);
                this._startButton.GetComponent<CanvasGroup>().DOFade(1f, 0.5f).SetEase(Ease.OutSine);
            }
            else
            {
                this._shareCodeContainer.gameObject.SetActive(false);
                this._waitingForPlayersDisplay.gameObject.SetActive(true);
                this._startButton.gameObject.SetActive(false);
                this.SetLeaderControlsEnabled(false);
                _decrementTimer = StartCoroutine(DecrementTimer());
            }
            this._roomStatus = RoomStatus.eIn;
            this._currentJoinType = JoinType.eInvalid;
            _scrollPanel.ChangeContent(_ingameContent);
            _room = room;
            _room.AddDelegate(this);
            this._playerList.SetRoom(_room);
            RefreshPlayerData();
        }

        /// <summary>
        /// Clearing _room makes a later start press take the null-room path in OnStartGame.
        /// </summary>
        public void RoomExited()
        {
            _roomStatus = RoomStatus.eExiting;
            _room = null;
            UpdateStatus(_online.Status);
        }

        public void OnMessage(NetMessage message)
        {
        }

        private void ShowError(string message, System.Action onErrorComplete)
        {
            _errorDisplay.Show(message, null, onErrorComplete, false);
        }

        public void OnRoomMessage()
        {
        }

        public void OnPlayerEnter(string join)
        {
            RefreshPlayerData();
        }

        public void OnPlayerExit(string leave)
        {
            RefreshPlayerData();
        }

        public void OnPlayerList(List<string> players)
        {
            RefreshPlayerData();
        }

        public void OnPlayerJoined(Player newPlayer)
        {
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.AddPlayer);
            RefreshPlayerData();
        }

        public void OnPlayerLeft(string playerId)
        {
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.RemovePlayer);
            RefreshPlayerData();
        }

        public void PlayerList(List<string> players)
        {
            RefreshPlayerData();
        }

        /// <summary>
        /// Shared handler for every player and leader change. It updates the public timers or shows
        /// the private waiting spinner, then refreshes the list and leader controls.
        /// </summary>
        private void RefreshPlayerData()
        {
            if (GameType == Params.eGameType.Public)
            {
                UpdatePublicTimers();
            }
            else
            {
                _publicGameTimerObj.SetActive(false);
                _waitingSpinner.SetActive(true);
            }

            _playerList.Refresh();
            UpdateLeaderControls();
        }

        public void PropertyAdded()
        {
        }

        public void PropertyRemoved()
        {
        }

        public void PropertyList()
        {
        }

        public void OnLeaderChanged()
        {
            RefreshPlayerData();
        }

        /// <summary>
        /// Every NetLog overload ends the session through ErrorExit. The integer forms show the
        /// localised text for that error code.
        /// </summary>
        public void NetLog(string message, Game.UI.UIDelegate.NotificationPriority priority)
        {
            ErrorExit(message);
        }

        public void NetLog(int error, Game.UI.UIDelegate.NotificationPriority priority)
        {
            NetLog(error, priority, null);
        }

        public void NetLog(int error, Game.UI.UIDelegate.NotificationPriority priority, System.Action onErrorComplete)
        {
            ErrorExit(_localisation.GetText("pun_error_" + error));
        }

        public void OnSent(object message)
        {
        }

        /// <summary>
        /// Only ever lowers the local countdown, so a received time can shorten the wait but never
        /// extend it.
        /// </summary>
        public void OnRoomTimeSync(int time)
        {
            _publicGameTimer = System.Math.Min(_publicGameTimer, time);
        }
    }
}
