/*
 * Manages the local player's hand as PlayerCard clones of a hidden template, laid out for one or
 * two cards. Adding creates the card inactive and sets its target pose through Update.
 * AnimateAddedCard then shows the card, lets the DeckDisplay fly it to that pose and fires a
 * CardDealEvent. Removing a card destroys it without reapplying the layout directly. Mount must
 * run before any add, because it supplies the localisation service passed to each card. The
 * remaining methods forward calls to every card or to one card by index, and PlayingTutorial
 * suppresses idle pulses and highlights.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Events;
using Game.UI.Gameplay;
using LoveLetter.Scripts.Audio;
using Shared.Scripts.UI;
using UnityEngine;
using Zenject;

namespace Game.UI
{
    public class PlayerHand : MonoBehaviour
    {
        [Inject] private DiContainer _diContainer;
        [SerializeField] private PlayerCard _template;
        private LLLocalisationService _localisation;
        
        // State
        private readonly List<PlayerCard> _cards = new List<PlayerCard>();

        // config
        [SerializeField] private int _cardOffset = 95;
        /// <summary>
        /// With the defaults, two cards sit at x = -95 and x = 95, tilted +5 and -5 degrees about
        /// z.
        /// </summary>
        [SerializeField] private float _cardRotationOffset = 5f;
        
        // Whether to enable/disable specific functionalities of the hand (i.e. disable card idle pulse)
        public bool PlayingTutorial;

        public void Mount(LLLocalisationService localisation)
        {
            _localisation = localisation;
            _template.gameObject.SetActive(false);
        }

        public void SetEnabled(bool enabled)
        {
            foreach (PlayerCard card in _cards)
            {
                card.SetEnabled(enabled);
            }
        }

        public void Reset()
        {
            foreach (PlayerCard card in _cards)
            {
                Destroy(card.gameObject);
            }
            _cards.Clear();
        }

        /// <summary>
        /// Linear search by CardId that throws when no card matches, so callers must know the card
        /// is held.
        /// </summary>
        public PlayerCard GetCardForId(int id)
        {
            foreach (PlayerCard card in _cards)
            {
                if (card.Card.CardId == id)
                {
                    return card;
                }
            }

            throw new System.Exception("Card not found in hand");
        }

        // Animated Methods
        public IEnumerator AddCard(Card newCard, DeckDisplay deckDisplay, int cardIdx, KnownCardCountsLookup known, bool fromDeal)
        {
            // The card is created and posed first, then flown in from deck slot cardIdx. The deal
            // event fires only after the flight.
            PlayerCard newCardUI = AddCard(newCard, known, fromDeal);
            yield return AnimateAddedCard(newCardUI, deckDisplay, cardIdx);
            // send deal event
            yield return GameEventController.TriggerEvent(new CardDealEvent());
        }

        /// <summary>
        /// Skips the flight and the deal event; the card stays inactive until Show activates it.
        /// </summary>
        public void AddCardFromBank(Card newCard, KnownCardCountsLookup known)
        {
            AddCard(newCard, known, true);
        }

        private PlayerCard AddCard(Card newCard, KnownCardCountsLookup known, bool fromDeal)
        {
            // Created inactive so it does not flash at the template's spot before the flight
            // starts.
            PlayerCard newCardUI = _diContainer.InstantiatePrefabForComponent<PlayerCard>(_template, _template.transform.parent);
            newCardUI.SetCard(_localisation, newCard, known, fromDeal);
            newCardUI.gameObject.SetActive(false);
            _cards.Add(newCardUI);
            
            // Called directly so the target position and rotation exist before AnimateAddedCard
            // reads them.
            Update();
            return newCardUI;
        }

        private IEnumerator AnimateAddedCard(PlayerCard newCardUI, DeckDisplay deckDisplay, int cardIdx)
        {
            // Waits one frame before activating the card.
            yield return null;
            
            newCardUI.gameObject.SetActive(true);
            
            // have to disable the script to do tween onstart lol
            newCardUI.enabled = false;
            // Stops the card's own tweens so the deck animation alone drives it until the script
            // is re-enabled.
            newCardUI.KillTweenTargets();
            
            // The target pose is converted from the parent's local space into the world point the
            // deck animation expects.
            yield return deckDisplay.AnimateCardDraw(
                newCardUI.GetComponent<CanvasGroup>(),
                cardIdx,
                newCardUI.transform.parent.TransformPoint(newCardUI.GetTargetPosition()),
                newCardUI.GetTargetRotation(), 0.6f);
            newCardUI.enabled = true;
        }


        // Simple Methods

        public void RemoveCard(PlayerCard card)
        {
            _cards.Remove(card);
            Destroy(card.gameObject);
            // don't update, just leave a gap
        }

        public void RemoveCard(Card card)
        {
            // Matches using == on Card. If nothing matches, every card reruns its target tweens
            // and an exception is thrown.
            foreach (PlayerCard playerCard in _cards)
            {
                if (playerCard.Card == card)
                {
                    RemoveCard(playerCard);
                    return;
                }
            } 
            
            // make sure they're all clicked properly
            foreach (PlayerCard playerCard in _cards)
            {
                playerCard.DoTweenTargets();
            }
            throw new System.Exception("Card does not exist in hand");
        }

        /// <summary>
        /// Unity calls this every frame as well as from AddCard. Only one or two cards get poses;
        /// other counts leave cards untouched. Dragged cards keep their current pose, and
        /// PreventIdlePulse follows PlayingTutorial.
        /// </summary>
        private void Update()
        {
            // Set Card Positions with animations
            if (_cards.Count == 1)
            {
                PlayerCard playerCard = _cards[0];
                playerCard.SetTargetPosition(Vector3.zero);
                playerCard.SetTargetRotation(Vector3.zero);
                if (PlayingTutorial)
                {
                    playerCard.PreventIdlePulse = true;
                }
                else
                {
                    playerCard.PreventIdlePulse = false;
                }
            }
            else if (_cards.Count == 2)
            {
                PlayerCard left = _cards[0];
                PlayerCard right = _cards[1];
                if (!left.IsBeingDragged())
                {
                    left.SetTargetPosition(new Vector3(-_cardOffset, 0, 0));
                    left.SetTargetRotation(new Vector3(0, 0, _cardRotationOffset));
                }

                if (!right.IsBeingDragged())
                {
                    right.SetTargetPosition(new Vector3(_cardOffset, 0, 0));
                    right.SetTargetRotation(new Vector3(0, 0, -_cardRotationOffset));
                }

                if (PlayingTutorial)
                {
                    left.PreventIdlePulse = true;
                    right.PreventIdlePulse = true;
                }
                else
                {
                    left.PreventIdlePulse = false;
                    right.PreventIdlePulse = false;
                }
            }
        }

        public void UpdateStars(KnownCardCountsLookup known, Card seenCard)
        {
            foreach (PlayerCard playerCard in _cards)
            {
                playerCard.Stars.UpdateStars(known, seenCard);
            }
        }

        public void EnableCards()
        {
            SetEnabled(true);
        }

        public void DisableCards()
        {
            SetEnabled(false);
        }
        
        public void ToggleTutorialOverride(bool tutOverride)
        {
            foreach (PlayerCard playerCard in _cards)
            {
                playerCard.ToggleTutorialOverride(tutOverride);
            }
        }

        public void EnableCard(int cardIndex)
        {
            // Only indexes past the end are ignored.
            if (cardIndex > _cards.Count - 1)
            {
                return;
            }
            _cards[cardIndex].SetEnabled(true);
            // Enabling a card clears its tutorial override, while DisableCard sets it.
            _cards[cardIndex].ToggleTutorialOverride(false);
        }

        public void DisableCard(int cardIndex)
        {
            if (cardIndex > _cards.Count - 1)
            {
                return;
            }
            _cards[cardIndex].SetEnabled(false);
            _cards[cardIndex].ToggleTutorialOverride(true);
        }

        public void HighlightCard(int cardIndex)
        {
            if (cardIndex > _cards.Count - 1)
            {
                return;
            }
            _cards[cardIndex].HighlightCard();
        }
        
        public void StopHighlightCard(int cardIndex)
        {
            if (cardIndex > _cards.Count - 1)
            {
                return;
            }
            _cards[cardIndex].StopHighlightCard();
        }
        
        public void HighlightHandToggle(bool highlight)
        {
            // During the tutorial, idle highlight requests are ignored.
            if (PlayingTutorial)
            {
                return;
            }
            
            foreach (PlayerCard playerCard in _cards)
            {
                playerCard.ToggleIdleHighlight(highlight);
            }
        }

        public void ResetCardStates()
        {
            foreach (PlayerCard playerCard in _cards)
            {
                playerCard.ResetState();
            }
        }

        public void Show()
        {
            // Show activates both the hand object and each card, while Hide deactivates only the
            // cards.
            gameObject.SetActive(true);
            foreach (PlayerCard playerCard in _cards)
            {
                playerCard.gameObject.SetActive(true);
            }
        }
        
        public void Hide()
        {
            foreach (PlayerCard playerCard in _cards)
            {
                playerCard.gameObject.SetActive(false);
            }
        }
    }
}
