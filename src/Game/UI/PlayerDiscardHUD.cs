/*
 * Shows a player's discarded cards as a grid of DiscardCard clones made from a hidden template.
 * AddCard clones the template, appends the clone to Cards and lays every card out with
 * GetCardLocalPosition. When animated, it flies the clone from its source rect (a hand card or the
 * hand display) into its slot, then plays dust and a sound. Reset clears the grid,
 * AnimateShowCards fades the cards in one after another, and HandleMessage answers a
 * DiscardCardPressed message by sending a ViewCardsInfo up with a config for each discard. Mount
 * hides the template so that only clones are seen.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Events;
using LoveLetter.Scenes;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace Game.UI
{
    public class PlayerDiscardHUD : MonoBehaviour, IGameMessageHandler
    {
        [SerializeField] private DiscardCard _template;
        [SerializeField] private RectTransform _handDisplay;
        [Required][SerializeField] private PlayerHand _localPlayerHand;
        [Required][SerializeField] private CanvasGroup _containerFade;
        [Required][SerializeField] public ParticleSystem dustParticle;
        [Inject] private DiContainer _diContainer;
        [Inject] private LLSFXService _sfx;
        // Config

        [SerializeField] private int _maxHorizontalCards = 4;

        /// <summary>
        /// Grid layout in the template parent's local space: column step and x start, row step and
        /// y start. With the defaults, index 5 falls in column 1, row 1 at (1*25-35, 1*-35+15) =
        /// (-10, -20).
        /// </summary>
        [SerializeField] private float _horizontalSpacing = 25;
        [SerializeField] private float _horizontalOffset = -35;
        [SerializeField] private float _verticalSpacing = -35;
        [SerializeField] private float _verticalOffset = 15;

        // State
        private readonly List<DiscardCard> Cards = new List<DiscardCard>();

        public void Mount()
        {
            _template.gameObject.SetActive(false);
        }

        /// <summary>
        /// Cards that would be visible fade out over 0.3s and are destroyed when the fade
        /// completes. If the HUD is inactive or its container is fully transparent, they are
        /// destroyed at once because no fade could be seen.
        /// </summary>
        public void Reset()
        {
            foreach (DiscardCard card in Cards)
            {
                if (gameObject.activeInHierarchy && _containerFade.alpha > 0)
                {
                    card.GetComponent<CanvasGroup>().DOFade(0, 0.3f).OnComplete(
                        () => { Destroy(card.gameObject); });
                }
                else
                {
                    Destroy(card.gameObject);
                }
            }
            // The list is cleared right away, even while fades are still running, so the next
            // added card takes slot 0.
            Cards.Clear();
        }

        // Animated Methods
        public IEnumerator AddCard(Card card,
            MoveInfoConfig discardInfoConfig,
            bool animate,
            KnownCardCountsLookup known,
            bool fromLocalHuman)
        {
            // The clone is parented next to the template so that grid positions share its local
            // space, and it is created through the DiContainer so its injected fields are filled.
            DiscardCard newCard = _diContainer.InstantiatePrefabForComponent<DiscardCard>(_template, _template.transform.parent);
            newCard.SetCard(card, discardInfoConfig, known, fromLocalHuman);
            newCard.gameObject.SetActive(true);
            // The card is appended before layout so it gets the last slot, and every card's
            // position is reapplied.
            Cards.Add(newCard);
            UpdateCardPositions();

  
            // Even without animation, the local player's matching hand card must still be removed.
            if (!animate)
            {
                if (fromLocalHuman)
                {
                    _localPlayerHand.RemoveCard(card);
                }
                yield break;
            }

            float duration = 0.5f;
            // For the local player, the source is the hand card with the same CardId, and
            // GetCardForId throws if none exists. For others, the source is the hand display rect.
            RectTransform sourceTransform = fromLocalHuman
                ? _localPlayerHand.GetCardForId(card.CardId).transform as RectTransform
                : _handDisplay;

            // The card starts at the source's size and tweens back to scale 1. For example, a
            // 200x300 source and a 100x150 card give a starting scale of (2, 2).
            Vector2 scale = sourceTransform.rect.size / (newCard.transform as RectTransform).rect.size;
            newCard.transform.localScale = new Vector3(scale.x, scale.y, 1);

            UIUtils.EnableFastMode(newCard.transform.DOScale(Vector3.one, duration).SetEase(Ease.OutSine));
            Vector2 targetPos = GetCardLocalPosition(Cards.Count - 1);
            // The world position is set after layout, so the card starts over its source and moves
            // to targetPos, which is the last slot.
            newCard.transform.position = sourceTransform.position;
            UIUtils.EnableFastMode(newCard.transform.DOLocalMove(targetPos, duration).SetEase(Ease.OutSine));

            // Opponent discards flip face-up during the move. The local hand card is removed only
            // after its transform has been read above.
            if (!fromLocalHuman)
            {
                newCard.Flip(duration);
            }
            else
            {
                _localPlayerHand.RemoveCard(card);
            }

            // Dust and sound fire at 70% of the move (0.35s), and the coroutine ends without
            // waiting for the tweens to finish.
            yield return new WaitForSeconds(duration * 0.7f);
            UIUtils.PlayParticle(dustParticle, newCard.transform);
            _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardPlaced);
        }

        public void SetVisible(bool visible)
        {
            // Any running fade is killed so that repeated calls do not fight each other.
            _containerFade.DOKill();
            _containerFade.DOFade(visible ? 1 : 0, 0.3f).SetEase(Ease.OutSine);
        }

        // Simple Methods

        #region Simple Methods

        public IEnumerator AnimateShowCards()
        {
            SetVisible(true);
            
            Tween finalTween = null;
            for (int i = 0; i < Cards.Count; i++)
            {
                DiscardCard discardCard = Cards[i];
                Vector3 localPos = discardCard.transform.localPosition;
                // Each card starts offset by (-25, 50) and slides back over 0.4s, with card i
                // delayed by i*0.15s.
                discardCard.transform.localPosition = localPos + (50 * new Vector3(-0.5f, 1, 0));
                discardCard.transform.DOLocalMove(localPos, 0.4f)
                    .SetEase(Ease.OutSine)
                    .SetDelay(i * 0.15f);
            
                CanvasGroup cg = discardCard.GetComponent<CanvasGroup>();
                cg.alpha = 0;
                // The last card's fade has the largest delay, so waiting on it covers every fade,
                // though the slide tweens may still be running.
                finalTween = cg.DOFade(1, 0.15f).SetDelay(i * 0.15f);
            }
        
            // With no cards there is nothing to wait on.
            if (finalTween == null)
            {
                yield break;
            }
            yield return finalTween.WaitForCompletion();
        }

        private void UpdateCardPositions()
        {
            for (int i = 0; i < Cards.Count; i++)
            {
                DiscardCard card = Cards[i];
                card.transform.localPosition = GetCardLocalPosition(i);
            }
        }

        public Vector2 GetCardLocalPosition(int idx)
        {
            // gridify
            float x = (idx % _maxHorizontalCards) * _horizontalSpacing + _horizontalOffset;
            // Integer division gives the row; for example, index 5 with 4 columns is row 1.
            float y = (idx / _maxHorizontalCards) * _verticalSpacing + _verticalOffset;
            return new Vector2(x, y);
        }

        public Vector2 GetCardWorldPosition(int idx)
        {
            // Converts a slot into world space through the same parent that the clones use.
            return _template.transform.parent.TransformPoint(GetCardLocalPosition(idx));
        }

        public Vector2 GetCardSize()
        {
            return (_template.transform as RectTransform).rect.size;
        }

        public RectTransform GetCardRectTransform()
        {
            return _template.transform as RectTransform;
        }

        public RectTransform GetCardParentContainer()
        {
            return _template.GetParentContainer();
        }

        public void UpdateStars(KnownCardCountsLookup known, Card seenCard)
        {
            foreach (DiscardCard discardCard in Cards)
            {
                discardCard.Stars.UpdateStars(known, seenCard);
            }
        }

        #endregion

        //  Message Handling
        public bool HandleMessage(IGameMessage msg)
        {
            // Builds one config per discard in grid order and sends it up the hierarchy. It
            // returns true to mark the message handled; any other message returns false.
            if (msg is DiscardCardPressed discardPressedMsg)
            {
                List<CardInfoConfig> cardConfigs = new List<CardInfoConfig>();
                // weird things with rect transforms lol.
                foreach (DiscardCard discardCard in Cards)
                {
                    cardConfigs.Add(new CardInfoConfig(discardCard.card,
                        discardCard.transform as RectTransform,
                        discardCard._parentContainer,
                        discardCard.discardInfoConfig));
                }
                
                GameMessage.SendMsgUp(gameObject, new ViewCardsInfo(cardConfigs, discardPressedMsg.pressedCard));
                return true;
            }

            return false;
        }

        public void ToggleDisableDiscardViewing(bool disabled)
        {
            foreach (DiscardCard discardCard in Cards)
            {
                discardCard.DisableDiscardView = disabled;
            }
        }
    }
}
