/*
 * Defines two IGameMessage types. ViewCardsInfo carries a list of CardInfoConfig entries plus the
 * card to focus on, and ViewBank carries no data.
 */
using Game.CoreLogic;
using LoveLetter.Scenes;
using Shared.Scripts;
using System.Collections.Generic;
using UnityEngine;

namespace Game.UI
{
    public class ViewCardsInfo : IGameMessage
    {
        public readonly List<CardInfoConfig> cardConfigs;
        public readonly Card focussedCard;

        public ViewCardsInfo(List<CardInfoConfig> cardConfigs, Card focussedCard)
        {
            this.cardConfigs = cardConfigs;
            this.focussedCard = focussedCard;
        }

        /// <summary>
        /// Shortcut for a single card: wraps it in a one-entry list, with null as the fourth
        /// CardInfoConfig argument, and focuses that same card.
        /// </summary>
        public ViewCardsInfo(Card card, RectTransform cardObj, RectTransform parentContainer)
        {
            cardConfigs = new List<CardInfoConfig>
            {
                new CardInfoConfig(card, cardObj, parentContainer, null)
            };

            focussedCard = card;
        }
    }

    public class ViewBank : IGameMessage
    {
    }
}
