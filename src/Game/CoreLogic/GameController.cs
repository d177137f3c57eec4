/*
 * Runs a match as Unity coroutines once StartController has supplied the services and the
 * GameState. RunGame loops over rounds: it resets the players, prepares the Deck, fills the bank
 * and deals one card per seat. It then repeats turns in which the current seat draws and its move
 * arrives through the shared _events queue. Moves come from EnqueueAction for local seats, from
 * AI.EnqueueAIMove, or from room messages in network games, and ProcessActionHandlers dispatches
 * them; this controller, registered first, turns a UseCardAction into the UseCard coroutine that
 * applies the card's behaviour. After each round the players are ranked and the winner gets a
 * token, and reaching TokensToWin publishes a GameEndMessage and exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AiUnity.NLog.Core;
using AiUnity.Common.Patterns;
using Assets.Game.CoreLogic;
using Game.Data;
using Game.Localisation;
using Game.UI;
using LoveLetter.Scenes;
using LoveLetter.Scripts.Audio;
using Shared.DordaTec;
using Shared.Scripts.Services;

namespace Game.CoreLogic
{
    public class GameController : MonoBehaviour, IGameActionHandler
    {
        [SerializeField]
        private UIDelegate _delegate;

        private CardRepository _cardRepository;
        private INetService _network;
        private LLSFXService _sfx;
        private LLLocalisationService _localisation;
        private PubSubService _pubSub;
        private GameTimerService _gameTimer;
        /// <summary>
        /// Actions waiting to run. EnqueueAction and the network intake in RunGame add to it, and
        /// the turn loop takes at most one action per frame.
        /// </summary>
        readonly Queue<IGameAction> _events = new Queue<IGameAction>();
        /// <summary>
        /// Handlers are asked in registration order. StartController adds the controller itself
        /// first, so it sees each action before any handler added later.
        /// </summary>
        readonly List<IGameActionHandler> _actionHandlers = new List<IGameActionHandler>();
        private GameState _gameState;
        /// <summary>
        /// While this is set, every WaitForResumeFlow call holds RunGame or UseCard at that point,
        /// one frame at a time.
        /// </summary>
        public bool PauseGameFlow;
        private NLogger _logger;
        /// <summary>
        /// Set when DealCard takes a card from the bank and cleared at the start of each pass over
        /// the seats. It decides which animation DealCard shows.
        /// </summary>
        private bool _bankCardUsed = false;

        private NLogger logger
        {
            get
            {
                _logger = _logger ?? NLogManager.Instance.GetLogger(this);
                return _logger;
            }
        }
        
        public bool IsLocalHuman(int idx)
        {
            // In network games a seat is local when the room says its player name belongs to this
            // client. Otherwise the configured player type decides.
            if (_gameState.Config.GameType == GameConfig.eGameType.Network)
            {
                return _network.Room.IsPlayerLocal(_gameState.Config.Players[idx].playerName);
            }

            return _gameState.Config.Players[idx].type == GameConfig.ePlayerType.Human;
        }

        public bool IsRemoteHuman(int idx)
        {
            if (_gameState.Config.GameType != GameConfig.eGameType.Network)
            {
                return false;
            }
            // The seat index is used directly as an index into the room's player list, and an
            // index past its end counts as not remote.
            List<global::Shared.DordaTec.Player> players = _network.Room.Data.Players;
            if (idx >= players.Count) return false;
            return _network.Room.IsPlayerRemote(players[idx].Id);
        }
       
        public bool IsAI(int idx)
        {
            return _gameState.Config.Players[idx].type == GameConfig.ePlayerType.AI;
        }

        public bool IsLocalAI(int idx)
        {
            // The && binds first, so only in a network soak game are this client's own seats
            // driven by AI. In every other case the configured AI type decides.
            return _gameState.Config.Soak && _gameState.Config.GameType == GameConfig.eGameType.Network ? IsLocalHuman(idx) : IsAI(idx);
        }

        public int GetLocalPlayerIdx()
        {
            // Stays -1 when no seat is a local human; otherwise the lowest such seat is returned.
            int result = -1;
            for (int i = 0; i < _gameState.Players.Length; i++)
            {
                if (!IsLocalHuman(i))
                {
                    continue;
                }
                result = i;
                break;
            }
            return result;
        }
        
        public bool AtLeastOneOtherHuman()
        {
            // The room list includes this client too, so a count above 1 means another player is
            // present.
            return _network.Room.Data.Players.Count > 1;
        }

        public bool HasDisconnected(int idx)
        {
            // A seat counts as disconnected when no room player's id equals the seat's configured
            // player name.
            return !_network.Room.Data.Players.Any(p => p.Id.Equals(_gameState.Config.Players[idx].playerName));
        }

        public bool IsActive(int idx)
        {
            return _network.Room.IsPlayerActive(_gameState.Config.Players[idx].playerName);
        }

        public CardData GetCard(CardData.eType type)
        {
            return _cardRepository.GetCardForType(type);
        }

        public void StartController(
             LLGuardSelectDialogRoot guardSelect
            ,LLPlayerHandViewDialogRoot playerHandView
            ,LLMoveViewDialogRoot moveView
            ,LLCardInfoDialogRoot cardInfoView
            ,LLGameLogRoot gameLog
            ,LLRoundCompleteDialogRoot roundCompleteDialog
            ,INetService network
            ,global::Assets.Game.CoreLogic.GameState gameState
            ,CardRepository cardRepository
            ,LLSFXService sfx
            ,LLLocalisationService localisation
            ,PubSubService pubSub
            ,GameTimerService gameTimer
        )
        {
            _sfx = sfx;
            _localisation = localisation;
            _network = network;
            AddActionHandler(this);

            _gameState = gameState;
            _cardRepository = cardRepository;
            _pubSub = pubSub;
            _gameTimer = gameTimer;

            // Stores HideCardStars as 1 or 0 under hide_seen_stars and saves the prefs at once.
            PlayerPrefs.SetInt("hide_seen_stars",_gameState.Config.HideCardStars ? 1 : 0);
            PlayerPrefs.Save();


            _delegate.Mount(
                 this
                ,_gameState 
                ,_localisation
                ,guardSelect
                ,playerHandView
                ,moveView
                ,cardInfoView
                ,gameLog
                ,roundCompleteDialog
            );
            
            // Chat and the inactivity monitor run only in network games, as coroutines alongside
            // RunGame.
            if (gameState.Config.GameType == GameConfig.eGameType.Network)
            {
                StartCoroutine(_delegate.ProcessChat());
                StartCoroutine(MonitorInactivity());
            }
        }
        //monitor activity for each network client in the background while the game is updating.
        private IEnumerator MonitorInactivity()
        { 
            // Loops until the coroutine is stopped. Every half second, each seat's active flag is
            // passed to the delegate, and missing seats are marked disconnected again on each
            // pass.
            while (true)
            {
                yield return new WaitForSeconds(0.5f);
                for (int i = 0; i < _gameState.Players.Length; i++)
                {
                    yield return _delegate.SetPlayerInactive(IsActive(i),i);
                    if (HasDisconnected(i))
                    {
                        _delegate.SetPlayerDisconnected(i);
                    }
                }
            }
        }

        //used to pause the game flow using the progressbar in window center
        public IEnumerator WaitForResumeFlow()
        {
            while (PauseGameFlow)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Draws the next card. When the deck is empty, the first bank card is taken instead only
        /// if bankEnabled is set; otherwise no card is given. RunGame calls this without
        /// bankEnabled.
        /// </summary>
        public IEnumerator DealCard(Player player, int playerIdx, bool bankEnabled=false)
        {
            Card newCard = _gameState.Deck.Take();
            if (newCard == null)
            {
                if (!bankEnabled)
                {
                    yield break;
                }
                newCard = _gameState.Bank[0];
                _gameState.Bank.Remove(newCard);
                _bankCardUsed = true;
            }
            player.GiveCard(newCard);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardFlip,0);
            // Shows the bank animation while _bankCardUsed is set, and the normal deal animation
            // otherwise.
            yield return _bankCardUsed ? _delegate.GiveBankCard(playerIdx, newCard) : _delegate.GiveCard(playerIdx, newCard, true);
        }

        public IEnumerator RunGame()
        {
            // Holds the seat that starts each round: the configured starting seat at first, then
            // the winner of the previous round.
            int winningPlayerIdx = _gameState.Config.StartingPlayer;
            while (true)
            {
                // Fast mode is allowed in every game type except tutorial, and it is switched off
                // again when the round's results are built.
                if(_gameState.Config.GameType != GameConfig.eGameType.Tutorial)
                {
                    LoveLetterGlobalSettings.FastModeSupported = true;
                }
                else
                {
                    LoveLetterGlobalSettings.FastModeSupported = false;
                }

                StartCoroutine(_delegate.ToggleDisplayNextRoundButton(false));
                for (int i = 0; i < _gameState.Players.Length; i++)
                {
                    Player player = _gameState.Players[i];
                    player.Reset();
                }
                _gameState.Round.Reset(winningPlayerIdx);
                _gameState.Bank.Clear();
                Deck deck = _gameState.Deck;
                deck.PrepareDeck();
                yield return _delegate.StartRound();
                // The first card drawn goes to the bank unseen. With two players, three more
                // follow, so the bank ends with 4 cards.
                _gameState.Bank.Add(deck.Take());
                if (_gameState.Players.Length <= 2)//add hidden cards if 2 player game
                {
                    for (int i = 0; i < 3; i++)
                    {
                        _gameState.Bank.Add(deck.Take());
                        foreach (var player in _gameState.Players)
                        {
                            // Bank indices 1 to 3 are the extra cards, skipping the unseen card at
                            // index 0. Each player records them as known, with owner -1.
                            player.KnownCardsAndOwners.Add(_gameState.Bank[i + 1],-1);
                        }
                    }
                }
               
                _delegate.SetBank();
                yield return WaitForResumeFlow();
                // One starting card goes to each seat in seat order, and only the last deal passes
                // true to GiveCard.
                for (int i = 0; i < _gameState.Players.Length; i++)
                {
                    Player player = _gameState.Players[i];
                    Card newCard = deck.Take();
                    player.GiveCard(newCard);
                    _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardFlip,0);
                    yield return _delegate.GiveCard(i, newCard, i == _gameState.Players.Length - 1);
                    _delegate.InitDeck();
                }
                yield return _delegate.UpdateHands();
                while (true)
                {
                    _bankCardUsed = false;
                    // One pass gives up to one turn per seat. The enclosing loop repeats passes
                    // until the deck is empty or at most one player is left.
                    for (int turns = 0; turns < _gameState.Players.Length; ++turns)
                    {
                        // In local games, whenever a human seat is out, the next-round button is
                        // shown only while more than one player remains and fast mode is off. One
                        // frame passes per seat.
                        if (_gameState.Config.GameType == GameConfig.eGameType.Local)
                        {
                            for (int i = 0; i < _gameState.Players.Length; i++)
                            {
                                if (_gameState.Config.Players[i].type == GameConfig.ePlayerType.Human &&
                                    _gameState.Players[i].OutOfRound)
                                {
                                    yield return _delegate.ToggleDisplayNextRoundButton(_gameState.Players.Count(p => !p.OutOfRound) > 1 && !LoveLetterGlobalSettings.FastModeInEffect);
                                }

                                yield return null;
                            }
                        }

                        int playerIdx = _gameState.Round.CurrentPlayer;
                        Player player = _gameState.Players[playerIdx];
                        // Out-of-round seats are skipped without a draw, yet each still uses up
                        // one of this pass's turns.
                        if (player.OutOfRound)
                        {
                            _gameState.Round.Increment();
                            continue;
                        }

                        // With one player or none left, the pass ends before any draw.
                        if (_gameState.Players.Count(p => !p.OutOfRound) <= 1)
                        {
                            break;
                        }

                        // A player's Handmaid protection lasts until that player's next turn
                        // begins.
                        player.Handmaid = false;
                        yield return WaitForResumeFlow();
                        yield return DealCard(player, playerIdx);
                        if (deck.Remaining <= LoveLetterGlobalSettings.LowDeckCountWarningMinAmount)
                        {
                            StartCoroutine(_delegate.LowCardsWarning());
                        }
                        yield return _delegate.StartPlayerTurn(playerIdx);
                        StartCoroutine(_delegate.TogglePlayerHandHighlight(IsLocalHuman(playerIdx),3f));
                        // True for a local AI seat, or for a network game in which this seat has
                        // disconnected. In either case the AI queues the move instead of waiting
                        // for input.
                        if (IsLocalAI(playerIdx) || _gameState.Config.GameType == GameConfig.eGameType.Network && HasDisconnected(playerIdx))
                        {
                            yield return WaitForResumeFlow();
                            yield return AI.EnqueueAIMove(playerIdx, _gameState, this, _localisation, _delegate, _cardRepository, _delegate.shouldSkipToEndOfRound || LoveLetterGlobalSettings.FastModeInEffect);
                        }

                        // Waits frame by frame for queued actions. Any action is processed, but
                        // only a UseCardAction ends the turn.
                        while (true)
                        {
                            //NetInput
                            yield return null;
                            if (_gameState.Config.GameType == GameConfig.eGameType.Network)
                            {
                                // If the current seat drops out while its move is pending and
                                // nothing is queued, the AI plays for it.
                                if (HasDisconnected(playerIdx) && _events.Count == 0)
                                {
                                    yield return AI.EnqueueAIMove(playerIdx, _gameState, this, _localisation, _delegate, _cardRepository, _delegate.shouldSkipToEndOfRound || LoveLetterGlobalSettings.FastModeInEffect);
                                }

                                Queue<GameEvent> messages = _network.Room.Data.Messages;
                                while (messages.Count != 0)
                                {
                                    GameEvent message = messages.Dequeue();
                                    // Local senders are skipped because EnqueueAction has already
                                    // queued their action here.
                                    if (_network.Room.IsPlayerLocal(message.senderId))
                                    {
                                        continue;//ignore local messages
                                    }
                                    var useCard = message.eventData as UseCardAction;
                                    // ProcessAction records each processed UseCardAction in
                                    // GameActions, so a repeated UID means the move was already
                                    // applied.
                                    if (useCard != null && _gameState.GameActions.Where(a => a is UseCardAction).Any(a => ((UseCardAction)a).UID == useCard.UID))
                                    {
                                        continue;
                                    }
                                    if (useCard != null &&
                                        (!object.Equals(message.senderId, _gameState.Config.Players[playerIdx].playerName) ||
                                         useCard.PlayerId < 0 || useCard.PlayerId >= _gameState.Players.Length))
                                    {
                                        continue;//only the current player may play a card, and only on a seated player
                                    }
                                    _events.Enqueue(message.eventData);//queue regular play
                                }
                            }

                            if (_events.Count == 0)
                            {
                                continue;
                            }

                            IGameAction currentEvent = _events.Dequeue();
                            yield return ProcessActionHandlers(currentEvent);
                            if (currentEvent is UseCardAction)
                            {
                                break;
                            }
                        }

                        // An empty deck ends the pass at once, without advancing to the next seat.
                        if (deck.Remaining == 0)
                        {
                            break;
                        }

                        _gameState.Round.Increment();
                    }

                    int remainingPlayerCount = _gameState.Players.Count(p => !p.OutOfRound);
                    if (deck.Remaining == 0 || remainingPlayerCount <= 1)
                    {
                        break;
                    }
                }

                //Round Finished 
                yield return _delegate.ToggleDisplayNextRoundButton(false);
                _delegate.StopEndOfRoundSkip();
                yield return _delegate.HideCardViewDialog(); 
                PlayerResultData[] playerResults = new PlayerResultData[_gameState.Players.Length];

                for( int i = 0; i < _gameState.Players.Length; ++i )
                {
                    Player player = _gameState.Players[i];
                    PlayerResultData playerResult = new PlayerResultData
                    {
                        playerIdx = i,
                        handScore = player.OutOfRound ? 0:player.GetScoringCard().Data.Score,
                        discardScore = player.GetDiscardScore(),
                        outOfRound = player.OutOfRound,
                        outOfRoundTurn = player.OutOfRound ? player.OutOfRoundTurn : 100,
                        outOfRoundPlayer = player.OutOfRound ? player.OutOfRoundPlayer : 100,
                        discardCount = player.DiscardPile.Count,
                    };
                    playerResults[i] = playerResult;
                }

                LoveLetterGlobalSettings.FastModeSupported = false;
                // Players still in the round rank first, tied with each other on the two 100
                // fields, and are then ordered by hand score and then discard score. Knocked-out
                // players follow, with the higher OutOfRoundTurn first. For example, two remaining
                // players with hand scores 5 and 3 rank the 5 first.
                playerResults =  playerResults
                    .OrderBy(result => result.outOfRound)
                    .ThenByDescending(result => result.outOfRoundTurn)
                    .ThenByDescending(result => result.outOfRoundPlayer)
                    .ThenByDescending(result => result.handScore)
                    .ThenByDescending(result => result.discardScore)
                    .ToArray();

                int lastRoundStarter = winningPlayerIdx;
                // The top result wins the round and starts the next one. lastRoundStarter keeps
                // the seat that started the round just played, for the end message.
                winningPlayerIdx = playerResults[0].playerIdx;
                
                for (int i = 0; i < playerResults.Length; ++i)
                {
                    PlayerResultData playerResult = playerResults[i];
                    // positionIdx is the 0-based rank.
                    playerResult.positionIdx = i;
                    logger.Info($"{i+1}. {_gameState.Config.Players[playerResult.playerIdx].playerName}\n " +
                             $"\t Discarded Score: {playerResult.discardScore}\n\t Hand Score: {playerResult.handScore}\n\t OoR Turn: {playerResult.outOfRoundTurn} - {playerResult.outOfRoundPlayer}"); 
                }

                _gameState.Players[winningPlayerIdx].AddScore();
                _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.RoundComplete,0);
                yield return _delegate.EndRound(winningPlayerIdx);

                yield return _delegate.ShowResults(playerResults);
                yield return _delegate.AddScore(winningPlayerIdx);
                // Reaching TokensToWin ends the match: the end message is published, the loop
                // exits and the delegate's Exit runs.
                if (_gameState.Players[winningPlayerIdx].Score >= _gameState.Config.TokensToWin)
                {
                    SendGameEndMessage("match_completed",lastRoundStarter, winningPlayerIdx);
                    yield return _delegate.WaitForNextRound(1);
                    break;
                }
                yield return _delegate.WaitForNextRound(2);
                yield return WaitForResumeFlow();
                yield return _delegate.HideCardViewDialog();
            }
            _delegate.Exit();
        }

        /// <summary>
        /// Applies a card play. The source is always the seat whose turn it is, the target comes
        /// from the action's PlayerId, and the card's behaviour makes the changes to GameState.
        /// </summary>
        private IEnumerator UseCard(UseCardAction useCard)
        {
            StartCoroutine(_delegate.TogglePlayerHandHighlight(false,0.1f));
            Card card = _gameState.Index.Get(useCard.CardId);
            int sourcePlayerIdx = _gameState.Round.CurrentPlayer;
            int targetPlayerIdx = useCard.PlayerId;
            Player sourcePlayer = _gameState.Players[sourcePlayerIdx];
            Player targetPlayer = _gameState.Players[targetPlayerIdx];
            
            yield return WaitForResumeFlow();
            // Soak games skip the move display.
            if( !_gameState.Config.Soak ) yield return _delegate.ShowMove(sourcePlayerIdx, useCard);
            yield return card.Data.Behaviour.Apply(_localisation,card, sourcePlayerIdx, useCard, _gameState, _delegate, this);
            yield return _delegate.LogGameEvent(useCard, this);
            yield return _delegate.UpdateStars(card);
            // A player knocked out during their own play also discards the card still in their
            // hand.
            if (sourcePlayer.OutOfRound)
            {
                logger.Info("Became out of round");

                Card remainingCard = sourcePlayer.GetRemainingCard();
                if (remainingCard != null)
                {
                    logger.Info("Discarding remaining card due to being out of round");

                    sourcePlayer.Discard(remainingCard.CardId);
                    yield return _delegate.DiscardCard(_gameState.Round.CurrentPlayer, remainingCard.CardId, null,true);
                }
            }

            if (_gameState.Config.GameType == GameConfig.eGameType.Network &&
                sourcePlayerIdx != targetPlayerIdx)
            {
                // Only a disconnected target, or any target in a soak game, gets an AI taunt when
                // this play knocked it out.
                if (HasDisconnected(targetPlayerIdx) || _gameState.Config.Soak)
                {
                    if (targetPlayer.OutOfRound)
                    {
                        AI.TauntOnDefeated(targetPlayer, targetPlayerIdx,_delegate);
                    } 
                }
            }
        }
        /// <summary>
        /// Drops the action when any other handler refuses it. In network games, a move by a local
        /// seat is also sent to the room and ends the net turn. The action is queued here in either
        /// case, which is why RunGame skips room messages from local senders.
        /// </summary>
        public void EnqueueAction(IGameAction newAction)
        {
            if (!CanQueueAction(newAction))
            {
                return;
            }
            bool isNet = _gameState.Config.GameType == GameConfig.eGameType.Network;
            bool isLocalPlayer = IsLocalHuman(_gameState.Round.CurrentPlayer) || IsLocalAI(_gameState.Round.CurrentPlayer);

            if (isNet && isLocalPlayer)
            {
                _network.Room.Send("game_action", newAction);
                _delegate.EndNetTurn();
            }

            _events.Enqueue(newAction);
        }
        
        /// <summary>
        /// Taunts are sent only in network games, and only for seats this client drives; otherwise
        /// nothing happens.
        /// </summary>
        public void PushTaunt(IGameChat newChat)
        {
            bool isNet = _gameState.Config.GameType == GameConfig.eGameType.Network;
            bool isLocalPlayer = IsLocalHuman(newChat.sender)  || IsLocalAI(newChat.sender);
            
            if (isNet && isLocalPlayer)
            {
                _network.Room.SendChat("game_chat", newChat);
            }
        }
        
        public bool CanQueueAction(IGameAction action)
        {
            foreach (var handler in _actionHandlers)
            {
                // The controller skips itself, since asking itself would call this same method
                // again without end.
                if (handler.Equals(this))
                {
                    continue;
                }
                if (!handler.CanQueueAction(action))
                {
                    return false;
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// All handlers share one processor. After each call, its routine, if set, runs to
        /// completion before the next handler is asked, and the first handler to return true ends
        /// the search.
        /// </summary>
        public IEnumerator ProcessActionHandlers(IGameAction action)
        {
            GameActionProcessor actionProcessor = new GameActionProcessor();
            foreach (IGameActionHandler handler in _actionHandlers)
            {
                bool actionHandled = handler.ProcessAction(action, actionProcessor);
                if (actionProcessor.routine != null)
                {
                    yield return actionProcessor.routine;
                }

                if (actionHandled)
                {
                    break;
                }
            }
        }

        public bool ProcessAction(IGameAction action, GameActionProcessor processor)
        {
            // The loop body always returns, so this works as a single check. The action is
            // recorded before its routine runs.
            while (action is UseCardAction actionToPlay)
            {
                _gameState.GameActions.Add(actionToPlay);
                processor.routine = UseCard(actionToPlay);
                return true;
            }
            return false;
        }

        public void AddActionHandler(IGameActionHandler handler)
        {
            _actionHandlers.Add(handler);
        }
        
        /// <summary>
        /// Set after publishing, so the end message goes out at most once per controller.
        /// </summary>
        private bool bGameEnded = false;

        public class GameEndMessage
        {
            public string match_session_id;
            public string mode; //solo, online, tutorial
            public string activated_dlc;
            public int player_count_human;
            public int player_count_ai;
            public int player_playorder;
            public float time_active_sec;
            public string end_reason; //abort, match_completed, time_up
            public string player_result; //victory, defeat
            public int? player_clock_sec;
            public string difficulty;
            public bool is_online;
            public bool is_tutorial;
            public bool is_asynchronous;
            public bool is_private;
            public bool is_ranked;
            public int turn_count;
            public int player_score;
            public int player_rank;
        }

        public void SendGameEndMessage(string end_reason, int? lastRoundStarter = null, int? winningPlayerIdx = null)
        {
            // Repeat calls and soak games publish nothing.
            if (bGameEnded)
            {
                return;
            }

            GameConfig gameConfig = _gameState.Config;

            if (gameConfig.Soak)
            {
                return;
            }

            int localPlayerIdx = GetLocalPlayerIdx();
            Player localPlayer = _gameState.Players[localPlayerIdx];
            var message = new GameEndMessage();

            if (gameConfig.GameType == GameConfig.eGameType.Network)
            {
                // Network sessions are identified by the room id combined with the seed, and
                // offline games use OfflineGameId.
                message.match_session_id = _network.Room.Data.Id + gameConfig.Seed;
            }
            else
            {
                message.match_session_id = gameConfig.OfflineGameId;
            }

            switch (gameConfig.GameType)
            {
                case GameConfig.eGameType.Local:
                    message.mode = "solo";
                    break;
                case GameConfig.eGameType.Network:
                    message.mode = "online";
                    break;
                case GameConfig.eGameType.Tutorial:
                    message.mode = "tutorial";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("config.GameType", gameConfig.GameType, null);
            }

            message.activated_dlc = null;
            message.player_count_human = gameConfig.Players.Count(p => p.type == GameConfig.ePlayerType.Human);
            // Besides configured AI seats, network seats that have disconnected are counted as AI.
            message.player_count_ai = gameConfig.Players.Count(p => p.type == GameConfig.ePlayerType.AI || (gameConfig.GameType == GameConfig.eGameType.Network && HasDisconnected(Array.IndexOf(gameConfig.Players, p))));
            message.player_playorder = lastRoundStarter ?? gameConfig.StartingPlayer;
            message.time_active_sec = _gameTimer.CurrentGameTime;
            message.end_reason = end_reason;

            // Without a winner index the result stays null. Otherwise it is victory only when the
            // winner is the first local human seat.
            if (!winningPlayerIdx.HasValue)
            {
                message.player_result = null;
            }
            else if (winningPlayerIdx == localPlayerIdx)
            {
                message.player_result = "victory";
            }
            else
            {
                message.player_result = "defeat";
            }

            // The player clock is rounded to whole seconds and sent only for network games.
            message.player_clock_sec = gameConfig.GameType == GameConfig.eGameType.Network ? 
                (int?) Math.Round(_delegate.NetPlayerClock) : null;
            
            // Reports the highest difficulty among the seats by enum order, so a single Tutorial
            // seat outranks Hard.
            message.difficulty = gameConfig.Players.Max(p => p.difficulty).ToString();
            message.is_online = gameConfig.GameType == GameConfig.eGameType.Network;
            message.is_tutorial = gameConfig.GameType == GameConfig.eGameType.Tutorial;
            message.is_asynchronous = false;
            message.is_private = gameConfig.GameType == GameConfig.eGameType.Network ? _network.Room.Data.RoomType == global::Shared.DordaTec.NetRoutines.GetRoomState.Dao.eType.private_room : false;
            message.is_ranked = false;
            message.turn_count = _gameState.Round.AllTurns;
            message.player_score = localPlayer.Score;
            // Rank is the 0-based position in score-descending order. Ties keep seat order because
            // OrderByDescending is stable.
            message.player_rank = Array.IndexOf(_gameState.Players.OrderByDescending(p => p.Score).ToArray(),localPlayer);

            _pubSub.Publish(LoveLetterChannels.LLC_GameEnd,message);
            bGameEnded = true;
        }
    }
}
