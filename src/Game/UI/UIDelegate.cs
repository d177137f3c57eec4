/*
 * Drives the on-screen side of a card game: it maps game player indices to HUD slots and then
 * animates dealing, discarding, swapping, bank cards, moves and end-of-round results. It also
 * answers UI messages such as card use, drag, hover, bank viewing and taunts. Mount must run
 * first, because it fills the player-to-HUD lookup table and the references that most other
 * methods read. Most public methods are coroutines that the caller yields on, so their waits set
 * the game's pace, and shouldSkipToEndOfRound shortens or drops many of those waits. In network
 * games a queue of notifications is drained into the help bar, and a per-turn countdown ends the
 * game when it runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using AiUnity.NLog.Unity;
using Assets.Game.CoreLogic;
using DG.Tweening;
using Game.CoreLogic;
using Game.Data;
using Game.Localisation;
using Game.Scenes;
using Game.UI.Events;
using Game.UI.Gameplay;
using LoveLetter.Scenes;
using LoveLetter.Scripts.Audio;
using Shared.DordaTec;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Player = Game.CoreLogic.Player;

namespace Game.UI
{
    /// <summary>
    /// Implements IGameMessageHandler through HandleMessage. The other public coroutines run the
    /// visible parts of each step of play.
    /// </summary>
    public class UIDelegate : MonoBehaviour, IGameMessageHandler
    {
        /// <summary>
        /// Used only by Exit to change to the results scene.
        /// </summary>
        [Inject]
        protected ICurtains _curtains;

        [Inject]
        protected INetService _network;

        [Inject]
        protected LLSFXService _sfx;

        /// <summary>
        /// SwapCards pushes and pops this object on the service, and MovePlayerToken uses it to set
        /// the priority of the token tween.
        /// </summary>
        [Inject]
        private FrameRateService _fpsService;

        /// <summary>
        /// Creates the temporary SwapCard copies through the container, so they get their injected
        /// fields like any other scene object.
        /// </summary>
        [Inject]
        private DiContainer _diContainer;

        /// <summary>
        /// Indexed by HUD slot, not by player index. Slot 0 shows the anchor player and the others
        /// follow in seat order. Mount hides slots beyond the player count, so the array must be at
        /// least as long as the player list.
        /// </summary>
        [SerializeField]
        private PlayerHUD[] _playerHUDs;

        [SerializeField]
        private PlayerHand _playerHand;

        /// <summary>
        /// Kept inactive and used only as the prefab for the SwapCard copies made in SwapCards and
        /// GiveBankCard.
        /// </summary>
        [SerializeField]
        private SwapCard _swapCardTemplate;

        /// <summary>
        /// Moved onto the active player's HUD anchor by MovePlayerToken and flipped now and then by
        /// PlayerTokenIdleFlip.
        /// </summary>
        [SerializeField]
        private RectTransform _activePlayerToken;

        [SerializeField]
        private RoundCountdown _roundCountdown;

        [SerializeField]
        private RoundCountdown _turnCountdown;

        [SerializeField]
        private HelpBar _helpBar;

        [SerializeField]
        private BankCard _bank;

        [SerializeField]
        private GameObject _tauntButton;

        [SerializeField]
        private TauntHUD _tauntHUD;

        [SerializeField]
        private DeckDisplay _deckDisplay;

        [SerializeField]
        private Button _nextRoundButton;

        [SerializeField]
        [Required]
        private DrawResultAnim _drawResultAnim;

        [SerializeField]
        private ConnectionStatusMonitor _reconnector;

        /// <summary>
        /// Set by SkipToEndOfRound and cleared by StartRound and StopEndOfRoundSkip. While it is
        /// true, ShowResults does nothing, most fixed waits are skipped and the token and card
        /// animations use shorter durations.
        /// </summary>
        public bool shouldSkipToEndOfRound { get; private set; }

        private GameController _gameController;
        protected GameState _gameState;

        protected LLLocalisationService _localisation;

        private LLGuardSelectDialogRoot _guardSelect;
        private LLMoveViewDialogRoot _moveView;
        private LLCardInfoDialogRoot _cardInfoView;
        private LLGameLogRoot _gameLog;
        protected LLRoundCompleteDialogRoot _roundCompleteDialog;

        /// <summary>
        /// Player index to HUD slot, filled once in Mount. Any index that is not a key throws
        /// KeyNotFoundException on lookup.
        /// </summary>
        private Dictionary<int, int> _playerHUDLookupTable;

        /// <summary>
        /// Keeps the online turn countdown loop running while false. StartPlayerTurn clears it for
        /// a local human's networked turn, and ResetCardStates also clears it. EndRound, EndNetTurn
        /// and non-local turns set it.
        /// </summary>
        private bool bTurnComplete = true;

        /// <summary>
        /// Filled by NotifyUser and emptied one entry at a time by DequeueNetworkNotifications.
        /// That coroutine only runs in network games.
        /// </summary>
        private readonly Queue<NetworkNotification> NetworkNotifications = new Queue<NetworkNotification>();

        /// <summary>
        /// Running total of seconds used by the local player's timed turns, added to at the end of
        /// each DoOnlineTurnCountdown.
        /// </summary>
        public float NetPlayerClock;

        private AiUnity.NLog.Core.NLogger _logger;

        /// <summary>
        /// Handle of the running results coroutine, kept so ShowResults can yield on it.
        /// </summary>
        private Coroutine _showResultsRoutine;

        /// <summary>
        /// Created on first use with the null-coalescing assignment, then reused.
        /// </summary>
        private AiUnity.NLog.Core.NLogger logger {
            get {
                _logger = _logger ?? AiUnity.Common.Patterns.Singleton<AiUnity.NLog.Core.NLogManager>.Instance.GetLogger(this);
                return _logger;
            }
        }

        public void Mount(
            GameController gameController,
            GameState gameState,
            LLLocalisationService localisation,
            LLGuardSelectDialogRoot guardSelect,
            LLPlayerHandViewDialogRoot cardView,
            LLMoveViewDialogRoot moveView,
            LLCardInfoDialogRoot cardInfoView,
            LLGameLogRoot gameLog,
            LLRoundCompleteDialogRoot roundCompleteDialog)
        {
            // The template stays hidden so only its copies appear on screen.
            _swapCardTemplate.gameObject.SetActive(false);

            _gameController = gameController;
            _gameState = gameState;
            _localisation = localisation;
            _guardSelect = guardSelect;
            _moveView = moveView;
            _cardInfoView = cardInfoView;
            _gameLog = gameLog;
            _roundCompleteDialog = roundCompleteDialog;

            // Only slots with a seated player are shown. With 3 players and 4 HUDs, slot 3 is
            // hidden.
            for (int i = 0; i < _playerHUDs.Length; ++i)
            {
                if (i < gameState.Players.Length)
                {
                    _playerHUDs[i].gameObject.SetActive(true);
                }
                else
                {
                    _playerHUDs[i].gameObject.SetActive(false);
                }
            }

            // Ends as the highest index that is a local human, or -1 if there is none.
            int anchorPlayerIdx = -1;
            for (int i = 0; i < gameState.Players.Length; ++i)
            {
                if (gameController.IsLocalHuman(i))
                { 
                    anchorPlayerIdx = i;
                }
            }

            // Soak runs outside network play always anchor on player 0, whatever the local-human
            // check found.
            if (gameState.Config.Soak && gameState.Config.GameType != GameConfig.eGameType.Network)
            {
                anchorPlayerIdx = 0;
            }

            // Maps a game player index to the HUD slot that shows it. The anchor player always
            // gets HUD 0 and the others follow in seat order, wrapping round. With 4 players and
            // anchor 2, the table is 2→0, 3→1, 0→2, 1→3. Every later lookup goes through this
            // table, so it must be built before anything uses a player index. If anchorPlayerIdx is
            // still -1, the keys start at -1 and the table is off by one.
            _playerHUDLookupTable = new Dictionary<int, int>();
            int currentPlayerIdx = anchorPlayerIdx;
            for (int i = 0; i < gameState.Players.Length; ++i)
            {
                _playerHUDs[i].Mount(currentPlayerIdx, gameController, gameState, _localisation);
                _playerHUDLookupTable.Add(currentPlayerIdx, i);
                currentPlayerIdx = (currentPlayerIdx + 1) % gameState.Players.Length;
            }

            _playerHand.Mount(_localisation);

            _gameLog.Mount(_gameState, gameController);

            // Taunts and the notification drain exist only in network games. In other games the
            // taunt HUD is left in whatever state the scene had.
            if (_gameState.Config.GameType == GameConfig.eGameType.Network)
            {
                _tauntButton.SetActive(true);
                _tauntHUD.gameObject.SetActive(true);
                _tauntHUD.Init(anchorPlayerIdx);

                StartCoroutine(DequeueNetworkNotifications());
            }
            else
            {
                _tauntButton.SetActive(false);
            }


            // Starts an endless coroutine that lives as long as this component.
            StartIdleAnims();
        }

        /// <summary>
        /// Also shrinks the next-round button so it cannot be pressed while the skip runs.
        /// </summary>
        public void SkipToEndOfRound()
        {
            shouldSkipToEndOfRound = true;
            StartCoroutine(ToggleDisplayNextRoundButton(false));
        }

        public void StopEndOfRoundSkip()
        {
            shouldSkipToEndOfRound = false;
        }

        /// <summary>
        /// The heart event runs as its own coroutine and is not waited on. The end marker is stored
        /// in the game's action list before it is logged, so the log sees it as part of the
        /// history.
        /// </summary>
        public IEnumerator AddScore(int playerIdx)
        {
            StartCoroutine(GameEventController.TriggerEvent(new HeartEarnedEvent()));
            EndGameMarker endMarker = new EndGameMarker(playerIdx);
            _gameState.GameActions.Add(endMarker);
            _gameLog.LogEvent(_gameController, _gameState, endMarker);
            int hudIdx = _playerHUDLookupTable[playerIdx];
            _playerHUDs[hudIdx].UpdateScore();

            yield return null;
        }

        /// <summary>
        /// Reverses the result-phase state: discard viewing was disabled in ShowResultsRoutine and
        /// is enabled again here, and the skip flag is cleared so the new round animates normally.
        /// </summary>
        public IEnumerator StartRound()
        {
            for (int i = 0; i < _gameState.Players.Length; ++i)
            {
                _playerHUDs[i].GetDiscardHUD().ToggleDisableDiscardViewing(false);
            }

            // Cleared before any HUD reset, so nothing in the new round starts in skip mode.
            shouldSkipToEndOfRound = false;

            StartGameMarker startMarker = new StartGameMarker();
            _gameState.GameActions.Add(startMarker);
            _gameLog.LogEvent(_gameController, _gameState, startMarker);

            for (int i = 0; i < _gameState.Players.Length; ++i) 
            {
                _playerHUDs[i].Reset();
            }

            _playerHand.Reset();
            _playerHand.Show();
            _deckDisplay.Init(_gameState);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardShuffle);

            yield return null;
        }

        /// <summary>
        /// Setting bTurnComplete makes any running DoOnlineTurnCountdown loop stop at its next
        /// check. Both countdowns are aborted before the dialog shows.
        /// </summary>
        public IEnumerator EndRound(int winningPlayerIdx)
        {
            bTurnComplete = true;

            _roundCountdown.AbortNetCountdown();
            _turnCountdown.AbortNetCountdown();

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.RoundComplete);
            yield return _roundCompleteDialog.ShowDialog(winningPlayerIdx);
            yield return new WaitForSeconds(.5f);
        }

        public void InitDeck()
        {
            _deckDisplay.Init(_gameState);
        }

        /// <summary>
        /// The results routine runs as its own coroutine, and the caller waits on its handle.
        /// </summary>
        public IEnumerator ShowResults(PlayerResultData[] playerResults)
        {
            if (shouldSkipToEndOfRound)
            {
                yield break;
            }
            _showResultsRoutine = StartCoroutine(ShowResultsRoutine(playerResults));
            yield return _showResultsRoutine;
        }

        /// <summary>
        /// Expects playerResults[0] to be the round winner, so the array must not be empty.
        /// Discards are hidden and made unviewable first, because the hands are revealed in the HUD
        /// space.
        /// </summary>
        private IEnumerator ShowResultsRoutine(PlayerResultData[] playerResults)
        {

            foreach (var playerResult in playerResults)
            {
                _playerHUDs[_playerHUDLookupTable[playerResult.playerIdx]].GetDiscardHUD().SetVisible(false);
                _playerHUDs[_playerHUDLookupTable[playerResult.playerIdx]].GetDiscardHUD().ToggleDisableDiscardViewing(true);

            }

            // A result counts as a draw partner when it is still in the round, belongs to another
            // player and has the same hand score as entry 0. Partners are sorted by discard score,
            // lowest first.
            PlayerResultData winningPlayer = playerResults[0];

            // players with winning hands in a draw
            var drawingPlayers = playerResults
                .Where(result => !result.outOfRound && result.playerIdx != winningPlayer.playerIdx && result.handScore == winningPlayer.handScore)
                .OrderBy(result => result.discardScore)
                .ToList();

            // Example: A (hand 7), B (hand 7), C (out). The draw list is [B] and winnerDraw is
            // true. If B had hand 5, the list would be empty.
            bool winnerDraw = (drawingPlayers.Count > 0);

            // Hands are revealed from the last entry back to the first, so the winner is shown
            // last. Each reveal is awaited, then 0.4 s passes.
            for (int i = playerResults.Length - 1; i >= 0; --i)
            {
                var result = playerResults[i];

                if (result.outOfRound)
                {
                    continue;
                }

                PlayerHUD playerHUD = _playerHUDs[_playerHUDLookupTable[result.playerIdx]];

                if (_gameController.IsLocalHuman(result.playerIdx))
                {
                    yield return playerHUD.ShowResultHandLocal(result, _playerHand);
                }
                else
                {
                    yield return playerHUD.ShowResultHand(result);
                }

                yield return new WaitForSeconds(.4f);
            }

            // With no draw, the winner's position is shown and the routine ends. The draw
            // animation and discard scores are skipped.
            if (!winnerDraw)
            {
                yield return new WaitForSeconds(.5f);
                yield return _playerHUDs[_playerHUDLookupTable[winningPlayer.playerIdx]].ShowResultPosition(winningPlayer);
                yield return new WaitForSeconds(.4f);
                yield break;
            }

            yield return new WaitForSeconds(.5f);
            yield return _drawResultAnim.Show();
            yield return new WaitForSeconds(.3f);

            // The winner joins the draw list, so discard scores are shown for every tied player,
            // the winner included.
            drawingPlayers.Add(winningPlayer);

            // HUDs of players not in the tie are reset, so only the tied players keep their
            // revealed hands.
            foreach (var result in playerResults)
            {
                if (!drawingPlayers.Contains(result))
                {
                    _playerHUDs[_playerHUDLookupTable[result.playerIdx]].Reset();
                }
            }

            // The tied player with the most discards is shown last and awaited. On equal counts,
            // the first in list order is picked, and the winner comes last in that list. Example:
            // B has 3 discards and A (the winner) has 4, so A is picked and B is shown first.
            int mostCards = drawingPlayers.Max(result => result.discardCount);
            var longestPlayer = drawingPlayers.First(result => result.discardCount == mostCards);
            drawingPlayers.Remove(longestPlayer);

            // The other tied players start their reveals 0.3 s apart without waiting for each to
            // finish.
            foreach (var result in drawingPlayers)
            {
                PlayerHUD playerHUD = _playerHUDs[_playerHUDLookupTable[result.playerIdx]];
                StartCoroutine(playerHUD.ShowResultDiscardScore(result));
                yield return new WaitForSeconds(.3f);
            }
            yield return _playerHUDs[_playerHUDLookupTable[longestPlayer.playerIdx]].ShowResultDiscardScore(longestPlayer);
            yield return new WaitForSeconds(.6f);

            _drawResultAnim.Hide();

            yield return _playerHUDs[_playerHUDLookupTable[winningPlayer.playerIdx]].ShowResultPosition(winningPlayer);

            yield return new WaitForSeconds(1.5f);
        }

        /// <summary>
        /// When skipping, the wait is dropped, but the round-end event and the dialog hide still
        /// run.
        /// </summary>
        public virtual IEnumerator WaitForNextRound(int seconds)
        {
            if (!shouldSkipToEndOfRound)
            {
                yield return new WaitForSeconds(seconds);
            }

            yield return GameEventController.TriggerEvent(new RoundEndEvent());
            yield return _roundCompleteDialog.Hide();
        }

        /// <summary>
        /// Marks the turn as not complete before the hand's card states reset.
        /// </summary>
        public void ResetCardStates()
        {
            bTurnComplete = false;
            _playerHand.ResetCardStates();
        }

        public void ReenableHand()
        {
            _playerHand.EnableCards();
        }


        /// <summary>
        /// The 0.4 s wait runs only if the dialog was open, to give it time to close. Otherwise the
        /// routine ends after one frame.
        /// </summary>
        public IEnumerator HideCardViewDialog()
        {
            if (_cardInfoView.isShown)
            {
                _cardInfoView.Close();
                yield return new WaitForSeconds(.4f);
            }

            yield return null;
        }

        /// <summary>
        /// Returns true when the message type is handled here, even if nothing changed. Returns
        /// false for unhandled types and for some types when no game state or round exists.
        /// </summary>
        public bool HandleMessage(IGameMessage msg)
        {
            switch (msg)
            {
                // A card used on another player's turn is sent back and a wait message appears at
                // the target's HUD. The target index must be a key in the lookup table.
                case UseCard useMsg:
                    int currentPlayerIdx = _gameState.Round.CurrentPlayer;
                    int targetPlayerIdx = useMsg.TargetPlayerIdx;

                    if (!_gameController.IsLocalHuman(currentPlayerIdx))
                    {
                        useMsg.SourceCard.ResetState();

                        int targetHudIdx = _playerHUDLookupTable[targetPlayerIdx];
                        RectTransform helpBarAnchor = _playerHUDs[targetHudIdx].HelpBarAnchor;
                        _helpBar.Show(_localisation.GetText("use_result_reason_wait"), helpBarAnchor);
                        return true;
                    }

                    // The card's behaviour decides if the use is legal. Its reason text is shown
                    // at the target's HUD when the use is refused.
                    var canUse = useMsg.Card.Data.Behaviour.CanUse(_localisation, currentPlayerIdx, targetPlayerIdx, _gameState);
                    if (!canUse.canUse)
                    {
                        useMsg.SourceCard.ResetState();
                        // Error message display for cards that cant be played (eg: countess)
                        int targetHudIdx = _playerHUDLookupTable[targetPlayerIdx];
                        RectTransform helpBarAnchor = _playerHUDs[targetHudIdx].HelpBarAnchor;
                        _helpBar.Show(canUse.reason, helpBarAnchor);
                        return true;
                    }

                    if (_gameController.IsLocalHuman(currentPlayerIdx))
                    {
                        _sfx.PlayEffect(LLSFXRepo.GetCharSound(useMsg.Card.Data.Type));
                    }

                    // The source card is disabled before the effect starts. The effect runs as its
                    // own coroutine, so this handler returns at once.
                    useMsg.SourceCard.enabled = false;

                    StartCoroutine(useMsg.Card.Data.Behaviour.Activate(useMsg.Card, currentPlayerIdx, targetPlayerIdx, _gameState, this, _gameController));

                    return true;
                // Each seated player's HUD is highlighted if the dragged card could target that
                // player from the current player's seat.
                case CardDragStart dragStartMsg:

                    // This can sometimes beencountered while an AI player is dragging a card around while the game is stopped?
                    if (_gameState == null || _gameState.Round == null)
                    {
                        return false;
                    }

                    int dragSourcePlayerIdx = _gameState.Round.CurrentPlayer;
                    for (int i = 0; i < _gameState.Players.Length; ++i)
                    {
                        int hudIdx = _playerHUDLookupTable[i];
                        bool canBeUsedOnPlayer = dragStartMsg.Card.Data.Behaviour.CanUse(
                            _localisation, dragSourcePlayerIdx, i, _gameState).canUse;
                        _playerHUDs[hudIdx].SetHighlight(canBeUsedOnPlayer);
                    }
                    return true;

                // Unlike drag start, this has no null check on the game state.
                case CardDragEnd dragEndMsg:
                    for (int i = 0; i < _gameState.Players.Length; ++i)
                    {
                        int hudIdx = _playerHUDLookupTable[i];
                        _playerHUDs[hudIdx].SetHighlight(false);
                    }
                    return true;

                case CardMouseOver mouseOverMsg:

                    // This can sometimes beencountered while an AI player is dragging a card around while the game is stopped?
                    if (_gameState == null || _gameState.Round == null)
                    {
                        return false;
                    }

                    int hoverSourcePlayerIdx = _gameState.Round.CurrentPlayer;
                    for (int i = 0; i < _gameState.Players.Length; ++i)
                    {
                        int hudIdx = _playerHUDLookupTable[i];
                        bool canBeUsedOnPlayer = mouseOverMsg.Card.Data.Behaviour.CanUse(
                            _localisation, hoverSourcePlayerIdx, i, _gameState).canUse;
                        _playerHUDs[hudIdx].SetHighlight(canBeUsedOnPlayer);
                    }
                    return true;

                case CardMouseOverEnd mouseOverEndMsg:

                    if (_gameState == null)
                    {
                        return false;
                    }

                    for (int i = 0; i < _gameState.Players.Length; ++i)
                    {
                        int hudIdx = _playerHUDLookupTable[i];
                        _playerHUDs[hudIdx].SetHighlight(false);
                    }
                    return true;

                // The local player index lets the view relate known card counts to that player.
                case ViewCardsInfo viewMsg:
                    _cardInfoView.ShowCard(
                        viewMsg.cardConfigs,
                        viewMsg.focussedCard, 
                        new KnownCardCountsLookup(_gameState, _gameController),
                        _gameController.GetLocalPlayerIdx());
                    return true;

                // A bank with exactly one card opens nothing but still counts as handled.
                case ViewBank viewMsg:

                    if (_gameState == null)
                    {
                        return false;
                    }

                    if (_gameState.Bank.Count == 1)
                    {
                        return true;
                    }

                    // Shows bank entries 1 to 3 against image slots 0 to 2, so here the bank must
                    // hold at least four cards. Entry 0 is not shown. Passing -1 as the player
                    // index to ShowCard applies to the whole bank view.
                    List<CardInfoConfig> bankCardConfigs = new List<CardInfoConfig> {
                        new CardInfoConfig(_gameState.Bank[1], _bank.GetCardImageTransform(0) as RectTransform, _bank.GetCardImageTransform(0) as RectTransform),
                        new CardInfoConfig(_gameState.Bank[2], _bank.GetCardImageTransform(1) as RectTransform, _bank.GetCardImageTransform(1) as RectTransform),
                        new CardInfoConfig(_gameState.Bank[3], _bank.GetCardImageTransform(2) as RectTransform, _bank.GetCardImageTransform(2) as RectTransform)
                    };

                    _cardInfoView.ShowCard(bankCardConfigs, bankCardConfigs[0].card, new KnownCardCountsLookup(_gameState, _gameController), -1);

                    return true;

                // A taunt index at or past the end of the repo array is dropped but reported as
                // handled.
                case UseTaunt tauntMsg:
                    TauntConfig[] taunts = _tauntHUD.TauntRepo.taunts;
                    int tauntIdx = tauntMsg.taunt;
                    if (tauntIdx >= taunts.Length)
                    {
                        return true;
                    }

                    // DANGER, we might want to capture this taunt in an object and use it later to save and check if we even call this method. You don't get any information other than the index of the taunt message that sent to you.
                    if (_gameController.IsLocalHuman(tauntMsg.sender))
                    {
                        // A local sender's taunt is handed to the controller and the taunt HUD is
                        // closed. The button then stays off for the TauntTimeout cooldown.
                        NetTaunt netTaunt = new NetTaunt(tauntMsg);
                        _gameController.PushTaunt(netTaunt);

                        _tauntHUD.Hide();

                        _tauntButton.GetComponent<Button>().interactable = false;
                        StartCoroutine(TauntTimeout());
                    }

                    // Every taunt, local or remote, is shown on the sender's HUD.
                    int senderHudIdx = _playerHUDLookupTable[tauntMsg.sender];
                    _playerHUDs[senderHudIdx].ShowTaunt(_tauntHUD.TauntRepo.taunts[tauntMsg.taunt]);

                    return true;
            }

            return false;
        }

        /// <summary>
        /// Refills the button image over two seconds and then re-enables the button.
        /// </summary>
        private IEnumerator TauntTimeout()
        {
            Image tauntImg = _tauntButton.GetComponent<Image>();
            Button tauntBtn = _tauntButton.GetComponent<Button>();
            float cooldown = 2;

            // The fill follows elapsed seconds divided by two. At 1 s the fill is 0.5, and it is
            // set to exactly 1 after the loop.
            for (float i = 0; i < cooldown; i += Time.deltaTime)
            {
                tauntImg.fillAmount = i / cooldown;
                yield return null;
            }

            tauntImg.fillAmount = 1f;
            tauntBtn.interactable = true;
        }

        /// <summary>
        /// In network games this loops forever and takes one chat event per frame. In other games
        /// it ends at once.
        /// </summary>
        public IEnumerator ProcessChat()
        {
            if (_gameState.Config.GameType == GameConfig.eGameType.Network)
            {
                while (true)
                {
                    // Read fresh each frame from the network room, so the queue can be replaced
                    // under it.
                    Queue<GameChatEvent> chatQueue = _network.Room.Data.ChatMessages;
                    if (chatQueue.Count > 0)
                    {
                        GameChatEvent chatEvent = chatQueue.Dequeue();
                        // Events from the local player are dropped without waiting a frame, so
                        // several can be skipped in one frame.
                        if (_network.Room.IsPlayerLocal(chatEvent.senderId))
                        {
                            continue;
                        }

                        // Only taunts are acted on. Other event types are dequeued and discarded.
                        // A remote taunt re-enters HandleMessage as a UseTaunt message.
                        if (chatEvent.eventData is NetTaunt)
                        {
                            NetTaunt netTaunt = chatEvent.eventData as NetTaunt;

                            if (!_gameController.IsLocalHuman(netTaunt.sender))
                            {
                              
                                HandleMessage(new UseTaunt(netTaunt));

                            }
                        }
                    }
                    yield return null;
                }
            }
        }

        /// <summary>
        /// The flag is passed through unchanged to the HUD's SetInactive.
        /// </summary>
        public IEnumerator SetPlayerInactive(bool active, int idx)
        {
            int hudIdx = _playerHUDLookupTable[idx];
            yield return _playerHUDs[hudIdx].SetInactive(active);
        }

        /// <summary>
        /// Switches the HUD to its AI look for a player who has left.
        /// </summary>
        public void SetPlayerDisconnected(int idx)
        {
            int hudIdx = _playerHUDLookupTable[idx];
            _playerHUDs[hudIdx].BecomeAI();
        }

        /// <summary>
        /// Outside network games the taunt HUD never toggles.
        /// </summary>
        public void ToggleTauntHUD()
        {
            if (_gameState.Config.GameType == GameConfig.eGameType.Network)
            {
                _tauntHUD.Toggle();
            }
        }

        /// <summary>
        /// One lookup is built and shared, so every HUD and the hand read the same counts. HUDs are
        /// walked by slot, not by player index.
        /// </summary>
        public IEnumerator UpdateStars(Card seenCard)
        {
            KnownCardCountsLookup knownCardCounts = new KnownCardCountsLookup(_gameState, _gameController);

            for (int i = 0; i < _gameState.Players.Length; i++)
            {
                _playerHUDs[i].UpdateStars(knownCardCounts,seenCard);
            }

            _playerHand.UpdateStars(knownCardCounts, seenCard);
            yield return null;
        }

        /// <summary>
        /// Waits one frame and does nothing else.
        /// </summary>
        public IEnumerator UpdateHands()
        {
            yield return null;
        }

        public void DisablePlayerHand()
        {
            _playerHand.DisableCards();
        }

        /// <summary>
        /// On a turn that is not a local human's, the hand is dimmed and disabled and every
        /// highlight is cleared. On a local human's turn the hand cards are enabled.
        /// </summary>
        public IEnumerator StartPlayerTurn(int playerIdx)
        {
            if (!_gameController.IsLocalHuman(playerIdx))
            {
                _playerHand.HighlightHandToggle(false);
                DisablePlayerHand();

                for (int i = 0; i < _gameState.Players.Length; ++i)
                {
                    int hudIdx = _playerHUDLookupTable[i];
                    _playerHUDs[hudIdx].SetHighlight(false);
                }
            }
            else
            {
                _playerHand.EnableCards();
            }

            // The token move is awaited before any countdown starts.
            yield return MovePlayerToken(playerIdx);

            // The countdown runs only on a local human's networked, non-soak turn with at least
            // one other human present. Otherwise any running countdown is aborted.
            if (_gameState.Config.GameType == GameConfig.eGameType.Network && !_gameState.Config.Soak)
            {
                if (_gameController.IsLocalHuman(playerIdx) && _gameController.AtLeastOneOtherHuman())
                {
                    bTurnComplete = false;

                    StartCoroutine(DoOnlineTurnCountdown());
                }
                else
                {
                    bTurnComplete = true;
                    _turnCountdown.AbortNetCountdown();
                }
            }

            // The turn-start event is not awaited, so this coroutine ends once the token has
            // moved.
            StartCoroutine(GameEventController.TriggerEvent(new PlayerTurnStartEvent()));
        }

        private void StartIdleAnims()
        {
            StartCoroutine(PlayerTokenIdleFlip());
        }

        /// <summary>
        /// Endless loop that flips the token every 10 to 19 whole seconds, because the integer
        /// Random.Range excludes its maximum.
        /// </summary>
        private IEnumerator PlayerTokenIdleFlip()
        {
            float totalFlipDuration = 0.5f;
            float flipAnimDuration = totalFlipDuration * 0.8f;

            while (true)
            {
                // Worked timings: total 0.5 s, flip 0.4 s. After a 0.05 s delay the token turns
                // 90° in 0.2 s and its x scale is mirrored. It then turns another 90° in 0.2 s, is
                // mirrored back and its rotation is zeroed, so it ends in its starting state.
                yield return new WaitForSeconds(UnityEngine.Random.Range(10, 20));

                _activePlayerToken.DOBlendableRotateBy(new Vector3(0f, 90f, 0f), flipAnimDuration * 0.5f)
                    .SetDelay(totalFlipDuration * 0.1f)
                    .OnComplete(() =>
                    {
                        _activePlayerToken.localScale = new Vector3(_activePlayerToken.localScale.x * -1f, _activePlayerToken.localScale.y, _activePlayerToken.localScale.z);
                        _activePlayerToken.DOBlendableRotateBy(new Vector3(0f, 90f, 0f), flipAnimDuration * 0.5f)
                            .OnComplete(() =>
                            {
                                _activePlayerToken.localScale = new Vector3(_activePlayerToken.localScale.x * -1f, _activePlayerToken.localScale.y, _activePlayerToken.localScale.z);
                                _activePlayerToken.localEulerAngles = Vector3.zero;
                            });
                    });
                // At the same time the token lifts to z -20 in 0.3 s and drops back to 0 in 0.2 s,
                // so the lift and the flip both take 0.5 s.
                _activePlayerToken.DOLocalMoveZ(-20.0f, totalFlipDuration * 0.6f)
                    .SetEase(Ease.OutQuad)
                    .OnComplete(() =>
                    {
                        _activePlayerToken.DOLocalMoveZ(0.0f, totalFlipDuration * 0.4f)
                            .SetEase(Ease.InQuad);
                    });
            }
        }

        /// <summary>
        /// The tween is awaited through WaitForCompletion. It takes 0.2 s when skipping and 0.6 s
        /// otherwise.
        /// </summary>
        private IEnumerator MovePlayerToken(int playerIdx)
        {
            int hudIdx = _playerHUDLookupTable[playerIdx];

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CoinSlide);

            Vector3 target = _playerHUDs[hudIdx].activePlayerTokenAnchor.position;
            yield return _activePlayerToken.DOMove(
                target,
                shouldSkipToEndOfRound ? 0.2f : 0.6f)
                .SetEase(Ease.OutSine)
                .SetFrameRatePriority(_fpsService, FrameRatePriority.Medium)
                .EnableFastMode()
                .WaitForCompletion();
        }

        /// <summary>
        /// The deck display is updated before the deal, so the drawn card has already left it.
        /// </summary>
        public IEnumerator GiveCard(int playerIdx, Card newCard, bool waitForDeal = true)
        {
            _deckDisplay.UpdateCards();
            // The deal starts at the deck position one past the remaining count. With 5 cards
            // left, the card animates from index 6.
            int cardIdx = _gameState.Deck.Remaining + 1;
            IEnumerator dealRoutine = _gameController.IsLocalHuman(playerIdx)
                ? _playerHand.AddCard(newCard, _deckDisplay, cardIdx, new KnownCardCountsLookup(_gameState, _gameController), true)
                : _playerHUDs[_playerHUDLookupTable[playerIdx]].AnimateCardDraw(_deckDisplay, cardIdx, shouldSkipToEndOfRound);

            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardDeal);

            // When not waiting, the deal runs in the background. Callers get 0.4 s spacing between
            // deals, and no spacing when skipping.
            if (waitForDeal)
            {
                yield return dealRoutine;
            }
            else
            {
                StartCoroutine(dealRoutine);
                if (!shouldSkipToEndOfRound)
                {
                    yield return new WaitForSeconds(0.4f);
                }
            }

            // Star markers change only when the local human sees the new card.
            if (_gameController.IsLocalHuman(playerIdx))
            {
                yield return UpdateStars(newCard);
            }
        }

        /// <summary>
        /// A discarded card becomes known to every player, with owner -1. Each player's entry is
        /// removed and added back, so an older owner value is replaced.
        /// </summary>
        public IEnumerator DiscardCard(int playerIdx, int cardId, MoveInfoConfig discardInfoConfig, bool animate = true)
        {
            Card oldCard = _gameState.Index.Get(cardId);

            foreach (var player in _gameState.Players)
            {
                player.KnownCardsAndOwners.Remove(oldCard);
                player.KnownCardsAndOwners.Add(oldCard, -1);
            }

            // A discarded Handmaid is darkened when its owner no longer has Handmaid protection
            // and shown normally while the protection holds.
            if (oldCard.Data.Type == CardData.eType.Handmaid)
            {
                if (!_gameState.Players[playerIdx].Handmaid)
                {
                    oldCard.Darken = true;
                }
                else
                {
                    oldCard.Darken = false;
                }
            }

            // When the caller gives no move info, a default single-entry discard description is
            // built. It replaces {n} with the player's configured name.
            if (discardInfoConfig == null)
            {
                string moveDescription = _localisation.GetText("move_description_discard").Replace("{n}", _gameState.Config.Players[playerIdx].playerName); ;
                discardInfoConfig = new MoveInfoConfig(
                    true,
                    true,
                    moveDescription,
                    new MoveInfoEntryConfig[]
                    {
                    new MoveInfoEffectEntryConfig(
                        -1,
                        -1,
                        CoreLogic.Cards.eEffect.Discard,
                        oldCard.Data,
                        CoreLogic.Cards.eEffectResult.None
                    )
                    }
                    );
            }


            // The HUD add is awaited before the stars update for the discarded card.
            int hudIdx = _playerHUDLookupTable[playerIdx];

            yield return _playerHUDs[hudIdx].AddDiscarded(
                oldCard, 
                discardInfoConfig, 
                animate, 
                new KnownCardCountsLookup(_gameState, _gameController),
                _gameController.IsLocalHuman(playerIdx),
                shouldSkipToEndOfRound);

    
            yield return UpdateStars(oldCard);
        }

        /// <summary>
        /// Waits until the card info dialog is closed. In network games it is forced shut each
        /// frame. Offline, this waits for the user to close it.
        /// </summary>
        public IEnumerator ShowMove(int sourcePlayerIdx, UseCardAction action)
        {
            while (_cardInfoView.isShown)
            {
                if (_gameState.Config.GameType == GameConfig.eGameType.Network)
                {
                    _cardInfoView.PreventCardClosing(false);
                    _cardInfoView.Close();
                    yield return null;
                }
                else
                {
                    yield return null;
                }
            }


            // The source card must be in the game's card index and, for a local human, in the
            // hand.
            int hudIdx = _playerHUDLookupTable[sourcePlayerIdx];
            PlayerHUD playerHUD = _playerHUDs[hudIdx];
            Card card = _gameState.Index.Get(action.CardId);

            MoveInfoConfig moveLayout = card.Data.Behaviour.GetMoveLayout(_localisation, sourcePlayerIdx, action, _gameState, _gameController);

            // A local human's move starts from the real hand card. An opponent's move starts from
            // a random card on their HUD. The start card is hidden, so the move view's copy
            // appears to leave it.
            RectTransform startTarget = _gameController.IsLocalHuman(sourcePlayerIdx)
                ? _playerHand.GetCardForId(card.CardId).transform as RectTransform
                : playerHUD.playerCardsHUD.GetRandomCard();
            startTarget.gameObject.SetActive(false);

            yield return _moveView.ShowRoutine(
                _localisation,
                _gameState,
                _gameController,
                sourcePlayerIdx,
                card,
                moveLayout,
                startTarget,
                playerHUD.GetDiscardHUD(),
                new KnownCardCountsLookup(_gameState, _gameController),
                _gameController.GetLocalPlayerIdx(),
                shouldSkipToEndOfRound);
        }

        /// <summary>
        /// Shows the one remaining card of the target player, anchored to the last card on that
        /// player's HUD.
        /// </summary>
        public IEnumerator ShowPlayerHand(int targetPlayerIdx)
        {
            Player targetPlayer = _gameState.Players[targetPlayerIdx];
            Card targetCard = targetPlayer.GetRemainingCard();

            // The name comes from the player config when set. Otherwise it is built from a
            // remote-human or agent template, with {n} replaced by the player index.
            string name;

            if (_gameState.Config.Players[targetPlayerIdx].playerName != null)
            {
                name = _gameState.Config.Players[targetPlayerIdx].playerName;
            }
            else if (_gameController.IsRemoteHuman(targetPlayerIdx))
            {
                name = _localisation.GetText("name_human").Replace("{n}",targetPlayerIdx.ToString());
            }
            else
            {
                name = _localisation.GetText("name_agent").Replace("{n}", targetPlayerIdx.ToString());
            }

            // The card's rectangles come from that player's HUD, found through the lookup table.
            CardInfoConfig cardConfig = new CardInfoConfig(
                targetCard,
                _playerHUDs[_playerHUDLookupTable[targetPlayerIdx]].playerCardsHUD.GetLastCard(),
                _playerHUDs[_playerHUDLookupTable[targetPlayerIdx]].playerCardsHUD.GetParentContainer());

            yield return _cardInfoView.ShowCardsRoutine(
                new List<CardInfoConfig>() { cardConfig },
                targetCard,
                new KnownCardCountsLookup(_gameState, _gameController),
                -1);
        }

        /// <summary>
        /// The dialog opens from the source card's place in the local hand, so the card must be in
        /// that hand.
        /// </summary>
        public IEnumerator SelectGuardTarget(
            Card sourceCard,
            LLGuardSelectDialogRoot.Result result)
        {
            yield return _guardSelect.ShowRoutine(
                _playerHand.GetCardForId(sourceCard.CardId).transform as RectTransform,
                result,
                new KnownCardCountsLookup(_gameState, _gameController));
        }

        /// <summary>
        /// Raises the frame-rate priority for the whole swap and lowers it again one frame after
        /// the clones are destroyed.
        /// </summary>
        public IEnumerator SwapCards(
            int sourcePlayerIdx, 
            Card sourceCard, 
            int targetPlayerIdx, 
            Card targetCard)
        {
            _fpsService.PushObject(this, FrameRatePriority.Medium);

            Player sourcePlayer = _gameState.Players[sourcePlayerIdx];
            Player targetPlayer = _gameState.Players[targetPlayerIdx];
            // HUDs are found by Player reference, not through the lookup table.
            PlayerHUD sourceHUD = _playerHUDs.ToList().Find(p => p.Player == sourcePlayer);
            PlayerHUD targetHUD = _playerHUDs.ToList().Find(p => p.Player == targetPlayer);

            // Two copies of the template carry the two cards across the screen and are destroyed
            // once the swap ends.
            SwapCard sourceSwap = _diContainer.InstantiatePrefabForComponent<SwapCard>(
                _swapCardTemplate, _swapCardTemplate.transform.parent);
            sourceSwap.gameObject.SetActive(true);

            SwapCard destSwap = _diContainer.InstantiatePrefabForComponent<SwapCard>(
                _swapCardTemplate, _swapCardTemplate.transform.parent);
            destSwap.gameObject.SetActive(true);

            KnownCardCountsLookup knownCards = new KnownCardCountsLookup(_gameState, _gameController);

            //figure out if source or target is player, and animate from deck if opponent (i.e swap from hand performed by AI)
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardDeal);

            // When a local human is involved, one copy runs without waiting and the other copy,
            // moving into the hand, is awaited. Its end marks the end of the swap.
            if (_gameController.IsLocalHuman(targetPlayerIdx))
            {
                PlayerCard destHandCard = _playerHand.GetCardForId(targetCard.CardId);
                destSwap.HandToPlayer(_localisation, destHandCard, sourceHUD, sourceCard, knownCards);
                yield return sourceSwap.PlayerToHand(sourceHUD, sourceCard, destHandCard, knownCards);
            }
            else if (_gameController.IsLocalHuman(sourcePlayerIdx))
            {
                PlayerCard sourceHandCard = _playerHand.GetCardForId(sourceCard.CardId);
                sourceSwap.HandToPlayer(_localisation, sourceHandCard, targetHUD, targetCard, knownCards);
                yield return destSwap.PlayerToHand(targetHUD, targetCard, sourceHandCard, knownCards);
            }
            else
            {
                // Between two non-local players both copies run at once, and only the second is
                // awaited. When skipping, neither is waited on before the copies are destroyed.
                StartCoroutine(sourceSwap.PlayerToPlayer(sourceHUD, targetHUD));
                var swapRoutine = StartCoroutine(destSwap.PlayerToPlayer(targetHUD, sourceHUD));

                if (!shouldSkipToEndOfRound)
                {
                    yield return swapRoutine;
                }
            }


            // The placing sound plays just before the copies are removed.
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardPlaced);

            Destroy(sourceSwap.gameObject);
            Destroy(destSwap.gameObject);

            yield return null;
            _fpsService.PopObject(this);
        }

        /// <summary>
        /// Gives the bank display the card data of the whole bank in bank order.
        /// </summary>
        public void SetBank()
        {
            List<Card> cards = _gameState.Bank;
            List<CardData> cardData = cards.Select(card => card.Data).ToList();
            _bank.SetBankCard(cardData);
        }

        /// <summary>
        /// A copy of the template stands in for the hidden bank card and flies to the hand or to
        /// the player's HUD.
        /// </summary>
        public IEnumerator GiveBankCard(int playerIdx, Card newCard)
        {
            //clone the backing card, which is the swap target
            RectTransform hiddenBankCard = _bank.GetHiddenCardRectTransform();
            
            //instantiate a new swap card, and position it where the backing card is
            SwapCard bankSwap = _diContainer.InstantiatePrefabForComponent<SwapCard>(
                _swapCardTemplate, _swapCardTemplate.transform.parent);
            // The copy is placed on the hidden card and scaled to match its size. Example: hidden
            // card 100×140 and copy 200×280 give scale 0.5, 0.5, 1.
            bankSwap.gameObject.SetActive(true);
            bankSwap.transform.position = hiddenBankCard.position;
            Vector3 cardTargetScale = hiddenBankCard.rect.size / (bankSwap.transform as RectTransform).rect.size;
            cardTargetScale = new Vector3(cardTargetScale.x, cardTargetScale.y, 1f);
            bankSwap.transform.localScale = cardTargetScale;
            bankSwap.transform.localRotation = hiddenBankCard.localRotation;

            //hide the bank backing card
            _bank.GetHiddenCardRectTransform().gameObject.GetComponent<CanvasGroup>().alpha = 0;

            //push the new clone to the player hand or player
            if (_gameController.IsLocalHuman(playerIdx))
            {
                bankSwap.BankToHand(newCard, _playerHand, new KnownCardCountsLookup(_gameState, _gameController));
            }
            else
            {
                Player targetPlayer = _gameState.Players[playerIdx];
                PlayerHUD targetHUD = _playerHUDs.ToList().Find(p => p.Player == targetPlayer);
                bankSwap.BankToPlayer(newCard, targetHUD);
            }

            // The fixed 1.7 s gives the flight time to finish. When skipping, the copy is
            // destroyed at once.
            if (!shouldSkipToEndOfRound)
            {
                yield return new WaitForSeconds(1.7f);
            }

            //then destroy it
            Destroy(bankSwap.gameObject);
            yield return null;
        }

        /// <summary>
        /// Uses the controller passed in, not the stored one.
        /// </summary>
        public IEnumerator LogGameEvent(IGameAction action, GameController gameController)
        {
            _gameLog.LogEvent(gameController, _gameState, action);
            yield return null;
        }

        /// <summary>
        /// The highlight changes only after the delay, 3 s by default.
        /// </summary>
        public IEnumerator TogglePlayerHandHighlight(bool highlight, float waitTime = 3f)
        {
            yield return new WaitForSeconds(waitTime);
            _playerHand.HighlightHandToggle(highlight);
            yield return null;
        }

        /// <summary>
        /// Resets the seen-stars preference and removes all game event handlers before the scene
        /// changes. The results scene gets the game state and the local player index.
        /// </summary>
        public virtual void Exit()
        {
            PlayerPrefs.SetInt("hide_seen_stars", 0);
            PlayerPrefs.Save();
            GameEventController.RemoveHandlers();
            _curtains.ChangeSceneT<LLResultsSceneRoot, ResultsSceneParams>(new ResultsSceneParams(_gameState, _gameController.GetLocalPlayerIdx()));
        }

        /// <summary>
        /// A time limit of zero or less turns off the online turn timer.
        /// </summary>
        private IEnumerator DoOnlineTurnCountdown()
        {
            // Leaving here skips the clock update at the end of the method.
            if (_gameState.Config.NetTurnTimeLimit <= 0)
            {
                yield break;
            }

            // Countdowns repeat until the turn is marked complete. On expiry, the local player is
            // notified, the game is ended with "time_up", and the player is disconnected. The time
            // the turn took is added to NetPlayerClock.
            while (!bTurnComplete)
            {
                yield return _turnCountdown.DoNetCountdown(_gameState.Config.NetTurnTimeLimit);

                if (_turnCountdown.CountdownExpired())
                {
                    NotifyUser(_localisation.GetText("pun_locally_timed_out"), NotificationPriority.clearAllOthers, GetComponent<LLGameRoot>().BackPressed, CallbackTrigger.userClick);
                    _playerHand.gameObject.SetActive(false);
                    _gameController.SendGameEndMessage("time_up");
                    _reconnector.Disconnect();
                    break;
                }
            }

            // Adds the time the turn took to the player's clock, then stops the countdown.
            NetPlayerClock += _turnCountdown.GetElapsedTime();
            _turnCountdown.AbortNetCountdown();
        }

        /// <summary>
        /// Marks the turn complete and stops both countdowns. A running turn countdown loop then
        /// exits and records its elapsed time.
        /// </summary>
        public void EndNetTurn()
        {
            bTurnComplete = true;
            _roundCountdown.AbortNetCountdown();
            _turnCountdown.AbortNetCountdown();
        }

        /// <summary>
        /// clearAllOthers empties every queued notification before the new one is added.
        /// </summary>
        public enum NotificationPriority {
            normal,
            clearAllOthers,
        }

        /// <summary>
        /// userClick keeps the help bar message up until the user clicks. auto lets it complete by
        /// itself.
        /// </summary>
        public enum CallbackTrigger {
            auto,
            userClick
        }
        /// <summary>
        /// The shorter overloads default to normal priority, no callback and auto completion.
        /// </summary>
        public void NotifyUser(string message)
        {
            NotifyUser(message, NotificationPriority.normal, null, CallbackTrigger.auto);
        }

        public void NotifyUser(string message, Action onNotificationComplete)
        {
            NotifyUser(message, NotificationPriority.normal, onNotificationComplete, CallbackTrigger.auto);
        }

        public void NotifyUser(string message, NotificationPriority priority, Action onNotificationComplete)
        {
            NotifyUser(message, priority, onNotificationComplete, CallbackTrigger.auto);
        }

        public void NotifyUser(string message, NotificationPriority priority) {
            NotifyUser(message, priority, null, CallbackTrigger.auto);
        }

        /// <summary>
        /// Each message is also written to the game log's debug output before it is queued.
        /// </summary>
        public void NotifyUser(string message, NotificationPriority priority, Action onNotificationComplete, CallbackTrigger trigger) {

            _gameLog.DebugLogEvent(message);

            if (priority == NotificationPriority.clearAllOthers)
            {
                NetworkNotifications.Clear();
            }

            NetworkNotifications.Enqueue(new NetworkNotification() { message = message, onComplete = onNotificationComplete, untilClick = (trigger == CallbackTrigger.userClick) });
        }

        /// <summary>
        /// Shows at most one queued notification per frame at HUD slot 0, the anchor player's slot.
        /// </summary>
        private IEnumerator DequeueNetworkNotifications()
        {
            while (true)
            {
                if (NetworkNotifications.Count > 0)
                {
                    // If the help bar is busy, this waits two seconds once and then shows the next
                    // message without checking again.
                    if (_helpBar.bIsPlaying)
                    {
                        yield return new WaitForSeconds(2f);
                    }

                    NetworkNotification notif = NetworkNotifications.Dequeue();
                    _helpBar.Show(notif.message, _playerHUDs[0].HelpBarAnchor, notif.onComplete, notif.untilClick);
                }

                yield return null;
            }
        }

        /// <summary>
        /// True while a message is showing or one is still queued.
        /// </summary>
        public bool IsDequeuingNotifications()
        {
            return _helpBar.bIsPlaying || NetworkNotifications.Count > 0;
        }

        public void SetOnline(bool bOnline) { }

        /// <summary>
        /// One queued help bar message with its completion callback and its click-to-dismiss flag.
        /// </summary>
        struct NetworkNotification
        {
            public string message;
            public Action onComplete;
            public bool untilClick;
        }
        /// <summary>
        /// The button grows to full size only when asked and not skipping. Any other call shrinks
        /// it to zero over 0.2 s.
        /// </summary>
        public IEnumerator ToggleDisplayNextRoundButton(bool display)
        {
            if (display && !shouldSkipToEndOfRound)
            {
                _nextRoundButton.transform.DOScale(1, 0.2f).SetEase(Ease.OutSine);
            }
            else
            {
                _nextRoundButton.transform.DOScale(0, 0.2f).SetEase(Ease.OutSine);
            }

            yield return null;
        }

        /// <summary>
        /// Runs the deck display's warning and returns after one frame.
        /// </summary>
        public IEnumerator LowCardsWarning()
        {
            _deckDisplay.LowDeckCountWarning();
            yield return null;
        }
    }
}
