/*
 * Shows one star per copy of a card type in the deck and marks as many stars discarded as the
 * known-card lookup counts for that type. SetCard stores the card data, builds the stars, resets
 * each to the default colour and then runs UpdateStars. Both UpdateStars overloads need SetCard to
 * have run first. Both do nothing while the "hide_seen_stars" pref is 1 or the rigged test deck
 * setting is on.
 */
using System;
using AiUnity.NLog.Core;
using Game.CoreLogic;
using Game.Data;
using Shared.Scripts.UI;
using UnityEngine;

namespace Game.UI.Gameplay
{
    public class StarIndicator : MonoBehaviour
    {
        [SerializeField] RectTransform _starContainer;
        
        Star[] _stars;

        CardData _cardData;

        NLogger _logger;

        NLogger logger
        {
            get
            {
                // The logger is fetched on first use and cached, so the manager is asked only once
                // per component.
                _logger = _logger ?? NLogManager.Instance.GetLogger(this);
                return _logger;
            }
        }

        public void SetCard(CardData cardData, KnownCardCountsLookup knownCards, bool freshlyDiscarded, bool skipLastStar = false)
        {
            _cardData = cardData;
            int cardCount = _cardData.DeckCount;
            // The star count comes from DeckCount. The reset callback clears every star without a
            // fade, so marks from an earlier card don't carry over.
            _stars = UIUtils.InitPooledList<Star>(_starContainer, cardCount, null, (star, idx) => star.SetDiscarded(false, false));
            UpdateStars(knownCards, freshlyDiscarded, skipLastStar);
        }

        public void UpdateStars(KnownCardCountsLookup knownCards, bool freshlyDiscarded, bool skipLast)
        {
            if (_cardData == null)
            {
                logger.Error("Attempting to update stars on an unset card");
                return;
            }
            if (PlayerPrefs.GetInt("hide_seen_stars", 0) == 1 || LoveLetterGlobalSettings.UseRiggedTestDeck)
                return;
            int discardedCount = knownCards.OfType(_cardData.Type);
            // With skipLast the newest copy is left unmarked: a count of 3 marks indices 0 and 1.
            // A count of 0 gives a bound of -1, so the loop doesn't run. This loop only sets stars
            // to discarded and never sets them back.
            for (int i = 0; i < (skipLast ? discardedCount - 1 : discardedCount); i++)
            {
                // Only index discardedCount - 1 fades, and only when freshlyDiscarded is set. With
                // skipLast that index is never reached, so nothing fades.
                _stars[i].SetDiscarded(true, (i == discardedCount - 1 && freshlyDiscarded));
            }
        }

        /// <summary>
        /// Marks just the newest copy, with a fade, when seenCard is of this indicator's type. A
        /// count of 0 here would index -1.
        /// </summary>
        public void UpdateStars(KnownCardCountsLookup knownCards, Card seenCard)
        {
            if (_cardData == null)
            {
                logger.Error("Attempting to update stars on an unset card");
                return;
            }
            if (PlayerPrefs.GetInt("hide_seen_stars", 0) == 1 || LoveLetterGlobalSettings.UseRiggedTestDeck)
                return;
            CardData.eType cardType = _cardData.Type;
            if (cardType == seenCard.Data.Type)
            {
                int discardedCount = knownCards.OfType(cardType);
                // Only the newest copy is touched; the lower stars are expected to be marked
                // already by an earlier call.
                _stars[discardedCount - 1].SetDiscarded(true, true);
            }
        }
    }
}
