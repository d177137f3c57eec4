/*
 * Wraps game and UI events as tutorial action objects. Subclasses that carry data copy the values
 * they need from the source event or action in their constructor, so the action keeps its own copy
 * of those values rather than the event itself. The empty subclasses carry nothing and signal only
 * by their type that something happened, such as a round ending or cards being dealt.
 */
using Game.CoreLogic;
using Game.UI.Events;
namespace Game.Tutorial
{
    public class TutorialAction
    {
        //Any data needs to go here
    }

    public class ToggleCardTutorialAction : TutorialAction
    {
        public int CardId;
        public bool IsOpen;

        /// <summary>
        /// Copies the card id and open state once; changes made to the event afterwards do not
        /// reach these fields.
        /// </summary>
        public ToggleCardTutorialAction(ToggleCardEvent toggleEvent)
        {
            CardId = toggleEvent.CardId;
            IsOpen = toggleEvent.IsOpen;
        }
    }

    public class UseCardTutorialAction : TutorialAction
    {
        public int CardId;
        public int PlayerId;
        public int GuardTargetCard;
        /// <summary>
        /// Copies the card, player and guard target values out of the game action.
        /// </summary>
        public UseCardTutorialAction(UseCardAction useCardAction)
        {
            CardId = useCardAction.CardId;
            PlayerId = useCardAction.PlayerId;
            GuardTargetCard = useCardAction.GuardTargetCard;
        }
    }

    public class ToggleEventLogTutorialAction : TutorialAction
    {
        public bool IsOpen;

        public ToggleEventLogTutorialAction(ToggleEventLogEvent toggleEventLog)
        {
            IsOpen = toggleEventLog.IsOpen;
        }
    }

    public class GuardTargetDialogOpenedTutorialAction : TutorialAction
    {

    }

    public class TogglePriestViewDialogTutorialAction : TutorialAction
    {
        public bool IsOpen;

        public TogglePriestViewDialogTutorialAction(TogglePriestViewDialogEvent togglePriestDialogEvent)
        {
            IsOpen = togglePriestDialogEvent.IsOpen;
        }
    }

    public class RoundEndTutorialAction : TutorialAction
    {

    }

    public class MoveDescriptionCycledTutorialAction : TutorialAction
    {

    }

    public class CardDealTutorialAction : TutorialAction
    {

    }

    public class HeartEarnedTutorialAction : TutorialAction
    {

    }

    public class PlayerTurnStartTutorialAction : TutorialAction
    {

    }
}
