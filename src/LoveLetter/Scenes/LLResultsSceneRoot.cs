/*
 * Builds the end-of-game results list. Players are ordered by score, and one pooled entry per
 * player is initialised with its original index and its rank. The scores then animate one entry at
 * a time. GoRoutine also loads the accolade info dialog, which HandleMessage opens for a
 * ViewAccoladeMsg. Continue, reached by back, a button or automatically in soak games, routes to
 * the network soak scene, the local soak scene or the title.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.CoreLogic;
using Game.Achievements;
using Game.CoreLogic;
using Game.Scenes;
using Game.UI;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using UnityEngine;
using Zenject;

namespace LoveLetter.Scenes {
    public class LLResultsSceneRoot : SceneRootT<ResultsSceneParams>,IGameMessageHandler {
        [Inject]
        private DiContainer _diContainer;
        [Inject]
        private ICurtains _curtains;
        [Inject]
        private SceneDirector _director;
        [Inject]
        private LeaderboardService _leaderboard;
        [Inject]
        private BackButtonManager _backBtnMgr;

        [SerializeField]
        private RectTransform _playerEntriesContainer;

        private PlayerResultsEntry[] _playerEntries;

        protected GameState _gameState;
        private LLAccoladeInfoDialogRoot _accoladeInfoDialog;

        protected override IEnumerator GoRoutine() {
            yield return base.GoRoutine();
            SceneDirector.SceneLoadOp<LLAccoladeInfoDialogRoot> accoladeInfoLoad = _director.AddNewScene<LLAccoladeInfoDialogRoot>();
            yield return accoladeInfoLoad;
            _accoladeInfoDialog = accoladeInfoLoad.Root;
        }

        protected override void Go() {
            _backBtnMgr.Clear();
            _backBtnMgr.Push(Continue);
            _gameState = Parameter.gameState;
            // LINQ ordering is stable, so tied scores keep their seat order: scores 3, 5, 5, 1
            // rank the seats 1, 2, 0, 3.
            Player[] orderedPlayers = _gameState.Players.OrderByDescending(player => player.Score).ToArray();

            _playerEntries = UIUtils.InitPooledList<PlayerResultsEntry>(_playerEntriesContainer, _gameState.Players.Length, _diContainer, (entry, idx) => {
                // Maps the ranked position back to the player's index in the game state, which is
                // what the entry and the local-player check use.
                int gameStateIndex = Array.IndexOf(_gameState.Players, orderedPlayers[idx]);
                entry.Init(gameStateIndex, idx, _gameState, Parameter.localPlayerIdx == gameStateIndex);
            }
                                                 );

            StartCoroutine(AnimateResults());
        }

        private IEnumerator AnimateResults() {
            // Animates from the last-ranked entry up to the winner, 1.5 s apart; with four
            // players, the soak continue comes 6 s after the start.
            for (int i = _playerEntries.Length - 1; i >= 0; --i) {
                StartCoroutine(_playerEntries[i].AnimateScore(_leaderboard));
                yield return new WaitForSeconds(1.5f);
            }

            if (_gameState.Config.Soak) {
                Continue();
            }
        }

        public void Continue() {
            // Removes the back action pushed in Go before the scene changes.
            _backBtnMgr.Pop(Continue, true);
            // Network soak games go back to LLNetSoakRoot, which counts the game and reconnects;
            // other soak games use the local soak scene.
            if (_gameState.Config.Soak && _gameState.Config.GameType == GameConfig.eGameType.Network)
                _curtains.ChangeScene<LLNetSoakRoot>();
            else if (_gameState.Config.Soak)
                _curtains.ChangeScene<LLSoakRoot>();
            else
                _curtains.ChangeSceneT<LLTitleRoot, LLTitleRoot.EntryType>(LLTitleRoot.EntryType.SkipIntro);
        }

        public bool HandleMessage(IGameMessage msg) {
            if(msg is ViewAccoladeMsg viewAccoladeMsg) {
                _accoladeInfoDialog.ShowAccolade(viewAccoladeMsg.infoConfigs, viewAccoladeMsg.focussedAccolade, viewAccoladeMsg.player);
                return true;
            }
            // False means the message was not a ViewAccoladeMsg and was left unhandled here.
            return false;
        }
    }

    public class ViewAccoladeMsg : IGameMessage {
        public LLAccolade focussedAccolade;
        public List<AccoladeInfoConfig> infoConfigs;
        public Player player;

        /// <summary>
        /// The player is optional and defaults to null.
        /// </summary>
        public ViewAccoladeMsg(List<AccoladeInfoConfig> infoConfigs, LLAccolade focussedAccolade, Player player = null) {
            this.infoConfigs = infoConfigs;
            this.focussedAccolade = focussedAccolade;
            this.player = player;
        }
    }

    public class ResultsSceneParams {
        public GameState gameState;
        /// <summary>
        /// Index of the local player in gameState.Players; it is compared against each entry's
        /// original index, not its rank.
        /// </summary>
        public int localPlayerIdx;

        public ResultsSceneParams(GameState gameState, int localPlayerIdx) {
            this.gameState = gameState;
            this.localPlayerIdx = localPlayerIdx;
        }
    }
}
