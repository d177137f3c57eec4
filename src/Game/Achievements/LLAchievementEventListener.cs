/*
 * Bridges game events and queued game actions to every achievement held by the AchievementService.
 * Constructing it registers the listener with both the GameEventController and the GameController,
 * so one instance serves one game. Each incoming item is offered to every accolade in turn. Any
 * accolade reporting a displayable unlock is passed to AchievementEarned, and then an
 * AchievementEarnedEvent is fed back through the same loop.
 */
using System.Collections;
using Game.CoreLogic;
using Game.UI.Events;
using Shared.Scripts.Achievements;
using GameState = Assets.Game.CoreLogic.GameState;

namespace Game.Achievements
{
    public class LLAchievementEventListener : IGameActionHandler, IGameEventHandler
    {
        private readonly AchievementService _achievementService;
        private readonly GameState _gameState;
        private readonly GameController _gameController;

        public LLAchievementEventListener(AchievementService achievementService, GameState gameState, GameController gameController)
        {
            _achievementService = achievementService;
            _gameState = gameState;
            _gameController = gameController;
            GameEventController.AddHandler(this);
            gameController.AddActionHandler(this);
        }

        public bool CanQueueAction(IGameAction action)
        {
            return true;
        }

        public bool ProcessAction(IGameAction action, GameActionProcessor processor)
        {
            // The achievement coroutine is handed to the processor to run rather than executed
            // here.
            processor.routine = ProcessAchievementEvent(action);
            return false;
        }

        public IEnumerator ProcessGameEvent(IGameEvent gameEvent)
        {
            yield return ProcessAchievementEvent(gameEvent);
        }

        private IEnumerator ProcessAchievementEvent(object gameEvent)
        {
            var achievements = _achievementService.GetAchievements();
            foreach (var achievement in achievements)
            {
                // Every achievement's currentState must be an LLAccolade, or this cast throws.
                var llAccolade = (LLAccolade)achievement.currentState;
                var action = (gameEvent as IGameAction);
                var achievementComplete =  action != null ? llAccolade.OnActionTriggered(_gameState, _gameController, action) : llAccolade.OnEventTriggered(_gameState, _gameController, (IGameEvent)gameEvent);
                if (achievementComplete)
                {
                    // Recursing with the earned event lets other accolades react to an unlock; it
                    // takes the event branch unless AchievementEarnedEvent implements IGameAction.
                    yield return _achievementService.AchievementEarned(llAccolade);
                    //tell achievement earned notification to display
                    yield return ProcessAchievementEvent(
                        new AchievementEarnedEvent
                        {
                            achievementService = _achievementService,
                            earnedAchievement = llAccolade
                        });
                }
            }
        }
    }
}
