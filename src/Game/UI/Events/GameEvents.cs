/*
 * Provides a static registry of UI event handlers and the event types they receive. TriggerEvent
 * returns a coroutine that passes one event to each registered handler in turn, in the order they
 * were added, waiting for each handler's coroutine before moving on to the next. The handler list
 * is static, so it stays alive across scenes until RemoveHandlers clears it. The event classes
 * only carry data such as player indices, card values and open/closed flags.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.UI.Events
{
    public static class GameEventController
    {
        /// <summary>
        /// Handlers must not be added or cleared while TriggerEvent is still running, because List
        /// enumeration throws if the list changes mid-loop.
        /// </summary>
        private static List<IGameEventHandler> _eventHandlers = new List<IGameEventHandler>();

        public static void AddHandler( IGameEventHandler eventHandler )
        {
            _eventHandlers.Add( eventHandler );
        }

        public static void RemoveHandlers()
        {
            _eventHandlers.Clear();
        }

        /// <summary>
        /// Must be started with StartCoroutine or yielded from another coroutine; calling it alone
        /// does nothing.
        /// </summary>
        public static IEnumerator TriggerEvent( IGameEvent gameEvent )
        {
            foreach( IGameEventHandler eventHandler in _eventHandlers )
            {
                // Yielding each handler's enumerator makes the next handler wait until this one
                // has finished.
                yield return eventHandler.ProcessGameEvent( gameEvent );
            }
        }
    }

    public class ToggleCardEvent : IGameEvent
    {
        public int CardId;
        public bool IsOpen;

        public ToggleCardEvent( int cardId, bool isOpen )
        {
            CardId = cardId;
            IsOpen = isOpen;
        }
        
    }
    public class ToggleEventLogEvent : IGameEvent
    {
        public bool IsOpen;

        public ToggleEventLogEvent( bool isOpen )
        {
            IsOpen = isOpen;
        }
    }

    public class GuardTargetDialogOpenedEvent : IGameEvent
    {
        public GuardTargetDialogOpenedEvent()
        {
        }
    }
    
    public class TogglePriestViewDialogEvent : IGameEvent
    {
        public bool IsOpen;
        
        public TogglePriestViewDialogEvent( bool isOpen )
        {
            IsOpen = isOpen;         
        }
    }

    public class RoundEndEvent : IGameEvent
    {
        public RoundEndEvent()
        {
        }
    }
    public class MoveDescriptionCycledEvent : IGameEvent
    {
        public MoveDescriptionCycledEvent()
        {
        }
    }

    public class CardDealEvent : IGameEvent
    {
        public CardDealEvent()
        {
        }
    }

    public class GuardUsedEvent : IGameEvent
    {
        public int sourcePlayerIdx;
        public int targetPlayerIdx;
        public int targetCard;
        public bool succeeded;

        public GuardUsedEvent( int sourcePlayerIdx, int targetPlayerIdx, int targetCard, bool succeeded )
        {
            
            this.sourcePlayerIdx = sourcePlayerIdx;
            this.targetPlayerIdx = targetPlayerIdx;
            this.targetCard = targetCard;
            this.succeeded = succeeded;
        }
    }
    public class BaronUsedEvent : IGameEvent
    {
        public int sourcePlayerIdx;
        public int targetPlayerIdx;
        public int sourceCard;
        public int targetCard;
        public bool succeeded;

        /// <summary>
        /// Callers pass targetCard before sourceCard, which is the reverse of the field order.
        /// </summary>
        public BaronUsedEvent( int sourcePlayerIdx, int targetPlayerIdx, int targetCard, int sourceCard, bool succeeded )
        {
            
            this.sourcePlayerIdx = sourcePlayerIdx;
            this.targetPlayerIdx = targetPlayerIdx;
            this.targetCard = targetCard;
            this.sourceCard = sourceCard;
            this.succeeded = succeeded;
        }
    }
    
  
    public class KingUsedEvent : IGameEvent
    {
        public int sourcePlayerIdx;
        public int targetPlayerIdx;
        public int targetCard;


        public KingUsedEvent( int sourcePlayerIdx, int targetPlayerIdx, int targetCard )
        {
            
            this.sourcePlayerIdx = sourcePlayerIdx;
            this.targetPlayerIdx = targetPlayerIdx;
            this.targetCard = targetCard;

        }
    }
    
    public class PrinceUsedEvent : IGameEvent
    {
        public int sourcePlayerIdx;
        public int targetPlayerIdx;
        public int targetCard;

        public PrinceUsedEvent( int sourcePlayerIdx, int targetPlayerIdx, int targetCard )
        {
            
            this.sourcePlayerIdx = sourcePlayerIdx;
            this.targetPlayerIdx = targetPlayerIdx;
            this.targetCard = targetCard;

        }
    }
    
    
    /// <summary>
    /// Both fields are left null by the constructor and have to be assigned after construction.
    /// </summary>
    public class AchievementEarnedEvent : IGameEvent
    {
        public global::Shared.Scripts.Achievements.Achievement earnedAchievement;
        public global::Shared.Scripts.Achievements.AchievementService achievementService;

        public AchievementEarnedEvent()
        {
        }
        
    }

    public class HeartEarnedEvent : IGameEvent
    {
        public HeartEarnedEvent()
        {
        }
    }

    public class PlayerTurnStartEvent : IGameEvent
    {
        public PlayerTurnStartEvent()
        {
        }
    }
}
