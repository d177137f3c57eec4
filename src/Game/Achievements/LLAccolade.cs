/*
 * Base for repeatable achievements that award points to a player when a game event or action
 * matches. The listener calls the public OnEventTriggered or OnActionTriggered, which reject soak
 * games and, for online-only accolades, non-network games before handing off to the subclass Impl
 * methods. A subclass that recognises a success calls ProcessUnlock, which asks GetPoints for the
 * score, credits it to the player and updates the shared RepeatableAchievementData counters.
 */
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Events;
using JetBrains.Annotations;
using Shared.Scripts.Achievements;
using UnityEngine;
using GameState = Assets.Game.CoreLogic.GameState;

namespace Game.Achievements
{
    public abstract class LLAccolade : Achievement
    {
        public static readonly string achievement_scoreinfo_prefix = "achievement_scoreinfo_";

        [SerializeField]
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public bool onlineOnly;

        protected LLAccolade()
        {
            // Data must hold a RepeatableAchievementData, because RepeatableData casts with as and
            // would give null if Data were replaced by another type.
            Data = new RepeatableAchievementData();
        }

        [HideInInspector]
        public RepeatableAchievementData RepeatableData
        {
            get { return Data as RepeatableAchievementData; }
        }
        
        public virtual string GetProgressString(AchievementService achievementService)
        {
            return RepeatableData.totalCount.ToString();
        }

        public bool OnEventTriggered(GameState gameState, GameController gameController, IGameEvent triggerEvent)
        {
            if ((onlineOnly && gameState.Config.GameType != GameConfig.eGameType.Network) ||
                gameState.Config.Soak)
                return false;

            return OnEventTriggeredImpl(gameState, gameController, triggerEvent);
        }

        public bool OnActionTriggered(GameState gameState, GameController gameController, IGameAction triggerAction)
        {
            if ((onlineOnly && gameState.Config.GameType != GameConfig.eGameType.Network) ||
                gameState.Config.Soak)
                return false;

            return OnActionTriggeredImpl(gameState, gameController, triggerAction);
        }

        public abstract string GetScoreInfoString(LLLocalisationService localisation);
        public abstract bool OnEventTriggeredImpl(GameState gameState, GameController gameController, IGameEvent triggerEvent);
        public abstract bool OnActionTriggeredImpl(GameState gameState, GameController gameController, IGameAction triggerAction);

        protected void ProcessUnlock(int targetPlayerIdx, GameState gameState, GameController gameController)
        {
            var points = GetPoints(gameState, gameController);
            //double if online
            if (gameState.Config.GameType == GameConfig.eGameType.Network)
                points *= Scoring.OnlineMultiplier;

            // The accolade is credited to any player, AI included, but only a local human advances
            // totalCount, so GetProgressString counts the human's own unlocks.
            gameState.Players[targetPlayerIdx].AddAccolade(achievementID, points);

            RepeatableData.lastScore = points;

            if (gameController.IsLocalHuman(targetPlayerIdx))
                RepeatableData.totalCount++;
        }

        protected abstract int GetPoints(GameState gameState, GameController gameController);
    }
}
