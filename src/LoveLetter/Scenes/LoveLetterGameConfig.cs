/*
 * Plain data describing one game move: a description, two display flags and a list of entries.
 * Each entry names a source and target player index, an effect result and text. Subclasses add a
 * player or a card effect and set Type to match.
 */
using System;
using Game.Data;
using Shared.Scripts.Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace LoveLetter.Scenes
{
    public class MoveInfoConfig
    {
        public MoveInfoEntryConfig[] entries;
        public bool showForLocalPlayer;
        public bool instantDiscard;
        public string moveDescription;

        /// <summary>
        /// params lets entries be passed inline; passing none leaves an empty array.
        /// </summary>
        public MoveInfoConfig(bool showForLocalPlayer, bool instantDiscard, string description,
            params MoveInfoEntryConfig[] entryConfigs)
        {
            this.showForLocalPlayer = showForLocalPlayer;
            this.instantDiscard = instantDiscard;
            this.moveDescription = description;
            entries = entryConfigs;
        }
    }

    public class MoveInfoEntryConfig
    {
        public string text;
        public Game.CoreLogic.Cards.eEffectResult result;
        public MoveInfoEntryType Type;
        public int SourcePlayerIdx;
        public int TargetPlayerIdx;

        /// <summary>
        /// Type is not set here, so a base entry keeps the enum's default value; the two subclasses
        /// set it after this constructor runs.
        /// </summary>
        public MoveInfoEntryConfig(int sourcePlayerIdx, int targetPlayerIdx, Game.CoreLogic.Cards.eEffectResult effectResult, string text)
        {
            SourcePlayerIdx = sourcePlayerIdx;
            TargetPlayerIdx = targetPlayerIdx;
            result = effectResult;
            this.text = text;
        }
    }

    public class MoveInfoPlayerEntryConfig : MoveInfoEntryConfig
    {
        public Game.CoreLogic.GamePlayerConfig playerConfig;
        public int playerIdx;

        /// <summary>
        /// The player's name is stored as the entry's text.
        /// </summary>
        public MoveInfoPlayerEntryConfig(int sourcePlayerIdx, int targetPlayerIdx, int playerIdx, Game.CoreLogic.GamePlayerConfig playerConfig, Game.CoreLogic.Cards.eEffectResult effectResult,
            string playerName) : base(sourcePlayerIdx, targetPlayerIdx, effectResult, playerName)
        {
            this.playerConfig = playerConfig;
            this.playerIdx = playerIdx;
            Type = MoveInfoEntryType.Player;
        }
    }

    public class MoveInfoEffectEntryConfig : MoveInfoEntryConfig
    {
        public Game.CoreLogic.Cards.eEffect effect;
        public CardData cardData;

        /// <summary>
        /// text defaults to null when the caller leaves it out.
        /// </summary>
        public MoveInfoEffectEntryConfig(int sourcePlayerIdx, int targetPlayerIdx, Game.CoreLogic.Cards.eEffect effect, CardData card,
            Game.CoreLogic.Cards.eEffectResult effectResult, string text = null) : base(sourcePlayerIdx, targetPlayerIdx, effectResult, text)
        {
            this.effect = effect;
            this.cardData = card;
            Type = MoveInfoEntryType.Effect;
        }
    }
}
