/*
 * Runs an unattended network soak loop: each visit bumps a static game counter, doubles the time
 * scale, forces a fresh connection under a random AI name and creates or joins a soak room once
 * online. When the room reaches the desired player count, the local leader starts the match after
 * half a second. On the start event this client builds an all-AI network game from the room's
 * players and the match seed, then changes to the game scene. Join errors clear the create flag
 * and reconnect under a new name, so the next Online status tries the room again.
 */
using System.Collections;
using Game.CoreLogic;
using Game.Scenes;
using Game.UI;
using Shared.DordaTec;
using Shared.Scripts;
using TMPro;
using UnityEngine;
using Zenject;

namespace Game.Scenes {
    public class LLNetSoakRoot : SceneRoot, IConnectionDelegate, IRoomDelegate {
#pragma warning disable 0649

        [SerializeField]
        private TextMeshProUGUI _completedGames;
#pragma warning restore

        [Inject]
        private INetService _online;
        [Inject]
        private ICurtains _curtains;
        [Inject]
        private BackButtonManager _backBtnMgr;

        private global::Shared.DordaTec.Room _room;
        private bool _createAttempted;
        private bool _started;
        private bool _gameStarted;
        /// <summary>
        /// The leader starts the match only when the room holds exactly this many players.
        /// </summary>
        private int _desiredPlayerCount = 4;

        /// <summary>
        /// Static so the count survives scene reloads; it starts at -1 so the first Go shows 0.
        /// </summary>
        private static int GamesPlayed = -1;

        protected override void Go() {
            _backBtnMgr.Clear();
            _completedGames.text = (++GamesPlayed).ToString();
        }

        public override void OnTransitionInComplete() {
            base.OnTransitionInComplete();
            logger.Info($"Games played: {GamesPlayed}");
            _online.AddDelegate(this);
            // Game time runs at double speed for as long as this setting stays in place.
            Time.timeScale = 2;

            // An existing connection is dropped first; the resulting status change reaches
            // OnStatusChanged, which calls Connect again.
            if (_online.Status == OnlineStatus.Online) {
                _online.Disconnect();
            } else {
                // Random.Range with ints excludes the maximum, so the numeric suffix runs from 1
                // to 9999.
                _online.Connect(GamePlayerConfig.GetRandomAINameUnlocalised() + Random.Range(1, 10000), BuildVersion.OnlineVersion);
            }
        }

        public void OnGameStarted(GameStartEvent matchParams) {
            // Guards against a repeated start event building and loading the game twice.
            if (!_gameStarted) {
                _gameStarted = true;
                GamePlayerConfig[] players = new GamePlayerConfig[_room.Data.PlayerCount];
                for (int i = 0; i < players.Length; ++i) {
                    // Every seat is a medium AI, with player ids taken in room order and the icon
                    // index equal to the seat.
                    players[i] = new GamePlayerConfig(GameConfig.ePlayerType.AI, _room.Data.Players[i].Id, GameConfig.AIDifficulty.Medium) { playerIconIndex = i };
                }

                // The starting seat comes from the seed: for example, seed -7 with 4 players gives
                // 7 % 4 = 3.
                LLGameRoot.GameParams gameParams = new LLGameRoot.GameParams(new GameConfig(players, GameConfig.eGameType.Network, matchParams.seed, true) {
                    TokensToWin = matchParams.tokensToWin,
                    StartingPlayer = System.Math.Abs(matchParams.seed) % players.Length,
                    NetTurnTimeLimit = matchParams.turnTimeLimit
                });
                logger.Info(gameParams.Config.Seed.ToString());
                _curtains.ChangeSceneT<LLGameRoot, LLGameRoot.GameParams>(gameParams);
            }
        }

        public void OnStatusChanged(OnlineStatus status) {
            logger.Info($"Status changed: {status}");
            // Only the first Online status after a reset creates or joins the room; every other
            // status, including a later Online, calls Connect with a null name.
            if (status == OnlineStatus.Online && !_createAttempted) {
                logger.Info($"{_online.UserId} creating");
                _createAttempted = true;
                _online.CreateOrJoinSoakRoom(GamesPlayed);
            }
            else {
                _online.Connect(null, BuildVersion.OnlineVersion);
            }
        }

        public void RoomJoinError(int error, string result) {
            logger.Warn($"Room join error: {error} {result}");
            // Clearing the flag lets the next Online status try the room again, under a freshly
            // drawn random name.
            _createAttempted = false;
            _online.Disconnect();
            _online.Connect(GamePlayerConfig.GetRandomAINameUnlocalised() + Random.Range(1, 10000), BuildVersion.OnlineVersion);
        }

        public void ChannelJoinError() {
            logger.Warn("Channel join error: Duplicate name");
            _createAttempted = false;
            _online.Disconnect();
            _online.Connect(GamePlayerConfig.GetRandomAINameUnlocalised() + Random.Range(1, 10000), BuildVersion.OnlineVersion);
        }

        public void RoomJoined(global::Shared.DordaTec.Room room) {
            _room = room;
            // Registering as the room's delegate is what routes room callbacks such as
            // OnPlayerJoined to this object.
            _room.AddDelegate(this);
        }

        public void RoomExited() {
            _room = null;
        }

        public void OnMessage(NetMessage message) {}
        public void NetLog(string message, UIDelegate.NotificationPriority priority) {}
        public void NetLog(int error, UIDelegate.NotificationPriority priority) {}
        public void NetLog(int error, UIDelegate.NotificationPriority priority, System.Action onErrorComplete) {}

        #region IRoomDelegate
        public void OnRoomMessage() {}
        public void OnPlayerEnter(string join) {}
        public void OnPlayerExit(string leave) {}
        public void OnPlayerList(System.Collections.Generic.List<string> players) {}

        public void OnPlayerJoined(global::Shared.DordaTec.Player player) {
            // Only the local leader starts, only at exactly the desired count, and _started stops
            // later joins from starting a second time.
            if (_room.IsLocalLeader && _room.Data.PlayerCount == _desiredPlayerCount && !_started) {
                logger.Info($"{_online.UserId} starting game in ½");
                _started = true;
                StartCoroutine(DelayedStart());
            }
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so with the doubled time scale this is about a quarter
        /// of a real second.
        /// </summary>
        IEnumerator DelayedStart() {
            yield return new WaitForSeconds(0.5f);
            logger.Info($"{_online.UserId} starting game");
            _room.StartGame();
        }

        public void OnPlayerLeft(string playerId) {}
        public void PropertyAdded() {}
        public void PropertyRemoved() {}
        public void PropertyList() {}
        public void OnLeaderChanged() {}
        #endregion

        protected override void Unload() {
            // Both delegate registrations are removed, so this instance stops receiving connection
            // and room callbacks once the scene unloads.
            _online.RemoveDelegate(this);
            if (_room != null) {
                _room.RemoveDelegate(this);
            }
        }

        public void OnSent(object message) {}
        public void OnRoomTimeSync(int time) {}
    }
}
