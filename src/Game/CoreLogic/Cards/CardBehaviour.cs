/*
 * Defines the common shape of a card's behaviour as a Unity component. CanUse checks a target,
 * Activate turns a player's choice into a queued action, Apply carries that action out, and
 * GetMoveLayout describes the move for display. CanUse refuses any out-of-round target for every
 * card, then hands the remaining checks to the subclass's CheckCanUse.
 */
using System.Collections;
using UnityEngine;
using Assets.Game.CoreLogic;

namespace Game.CoreLogic.Cards
{
    /// <summary>
    /// Some subclasses fill reason even when canUse is true, so only canUse gives the outcome.
    /// </summary>
    public class CanUseResult
    {
        public bool canUse;
        public string reason;
    }

    /// <summary>
    /// Unity allows only one component of this type on a GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class CardBehaviour : MonoBehaviour
    {
        protected abstract CanUseResult CheckCanUse(Localisation.LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState);

        public abstract LoveLetter.Scenes.MoveInfoConfig GetMoveLayout(Localisation.LLLocalisationService localisation, int sourcePlayerIdx, UseCardAction action, GameState gameState, GameController gameController);

        public abstract IEnumerator Activate(Card card, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState, Game.UI.UIDelegate ui, GameController gameController);

        public abstract IEnumerator Apply(Localisation.LLLocalisationService localisation, Card card, int sourcePlayerIdx, UseCardAction action, GameState gameState, Game.UI.UIDelegate ui, GameController gameController);

        public CanUseResult CanUse(Localisation.LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            CanUseResult result = new CanUseResult();

            if (gameState.Players[targetPlayerIdx].OutOfRound)
            {
                string name = gameState.Config.Players[targetPlayerIdx].playerName;

                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_out_of_round").Replace("{player}", name);

                return result;
            }

            return CheckCanUse(localisation, sourcePlayerIdx, targetPlayerIdx, gameState);
        }
    }
}
