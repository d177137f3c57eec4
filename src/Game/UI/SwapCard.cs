/*
 * Animates one card object as it moves between player HUDs, the local hand and the bank, using
 * DOTween tweens run from coroutines. PlayerToPlayer and PlayerToHand are coroutines the caller
 * must run. HandToPlayer starts its tweens directly, and the two bank methods start their own
 * coroutines on this component. Every method moves the same root transform and toggles the same
 * front and back objects, and each works out a scale by dividing a target rect size by
 * _cardTransform's own rect size. The real destination slot is hidden during the flight and shown
 * again when the move completes, except in PlayerToHand.
 */
using DG.Tweening;
using Game.CoreLogic;
using Game.Localisation;
using Shared.Scripts;
using Shared.Scripts.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class SwapCard : MonoBehaviour
    {
        /// <summary>
        /// Reference rect for every scale ratio; Flip rotates this child rather than the root
        /// transform.
        /// </summary>
        [SerializeField] private RectTransform _cardTransform;

        [Header("Elements")]
        [SerializeField] private GameObject _cardBack;
        [SerializeField] private GameObject _cardFront;
        [SerializeField] private Image _cardImage;
        [SerializeField] private TextLocalizer _cardNameLabel;
        [SerializeField] private Gameplay.StarIndicator _starIndicator;

        /// <summary>
        /// Picks how the bank methods lift the card: a 20 unit local upward move when true, a 50
        /// unit local Z move when false.
        /// </summary>
        public bool DrawVertical;
        
        
        //Swaps player 1 cards with player 2 cards
        public IEnumerator PlayerToPlayer(PlayerHUD sourcePlayer, PlayerHUD destPlayer)
        {
            // The card travels face down in this swap.
            _cardFront.gameObject.SetActive(false);
            _cardBack.gameObject.SetActive(true);
            RectTransform sourceCard = sourcePlayer.playerCardsHUD.GetLastCard();
            RectTransform targetCard = destPlayer.playerCardsHUD.GetLastCard();
            //get scalar for correct size
            Vector2 targetScale = targetCard.rect.size / _cardTransform.rect.size;
            //hack to encourage correct position on ugui layout
            _cardTransform.gameObject.SetActive(false);
            //wait for ugui
            yield return new WaitForFrames(2);
            _cardTransform.gameObject.SetActive(true);
            // Positioned on the source card only after re-enabling, so the placement happens after
            // the frame wait.
            transform.position = sourceCard.position;

            // This is the only tween awaited at the end. Its completion re-shows the source slot,
            // which is hidden below while the copy flies.
            Tweener moveTween = UIUtils.EnableFastMode(transform.DOMove(targetCard.position, 1f))
                .OnComplete(() =>
                {
                    sourceCard.gameObject.SetActive(true);
                });

            transform.eulerAngles = sourceCard.eulerAngles;
            // Relative rotation added over one second: a source z of 10 and a target z of 30 give
            // a delta of 20.
            Vector3 deltaRot = targetCard.eulerAngles - transform.eulerAngles;
            UIUtils.EnableFastMode(transform.DOBlendableRotateBy(deltaRot, 1f));
            sourceCard.gameObject.SetActive(false);
            // Both start at 0.8 s. The fade ends at 1.1 s, after the 1 s move the coroutine waits
            // on, so the fade can still be running when the coroutine returns.
            UIUtils.EnableFastMode(_cardImage.DOFade(0f, 0.3f)).SetDelay(0.8f);
            UIUtils.EnableFastMode(_cardTransform.DOScale(targetScale, 0.2f)).SetDelay(0.8f);
            yield return moveTween.WaitForCompletion();
        }

        public IEnumerator PlayerToHand(PlayerHUD sourcePlayer, Card sourceCard, PlayerCard targetCard, KnownCardCountsLookup knownCards)
        {
            // Hides the hand slot the card flies into.
            targetCard.SetActive(false);
            _cardImage.sprite = sourceCard.Data.SmallImage;
            // The localisation key is the prefix plus CardName, so a name X gives "card_name_X".
            _cardNameLabel.SetKey("card_name_" + sourceCard.Data.CardName);
            _starIndicator.SetCard(sourceCard.Data, knownCards, false, true);
            RectTransform sourceCardDisplay = sourcePlayer.playerCardsHUD.GetLastCard();
            transform.position = sourceCardDisplay.position;
            // Hides the player's displayed card, so only the moving copy is visible.
            sourceCardDisplay.gameObject.SetActive(false);
            transform.eulerAngles = sourceCardDisplay.eulerAngles;

            // Flips face up while turning toward the hand card's rotation, in parallel with the
            // move and scale below.
            Flip(true, targetCard.transform.eulerAngles);
            Tween moveTween = UIUtils.EnableFastMode(transform.DOMove(targetCard.GetTargetPositionWorldSpace(), 1f));
            //get target scale
            Vector3 cardTargetScale = (targetCard.transform as RectTransform).rect.size / _cardTransform.rect.size;
            // Dividing Vector2 values leaves z at 0, so z is set to 1 to keep the depth scale from
            // being zero.
            cardTargetScale = new Vector3(cardTargetScale.x, cardTargetScale.y, 1);
            Tween scaleTween = UIUtils.EnableFastMode(transform.DOScale(cardTargetScale, 1f));
            // Both tweens last 1 s, so the second wait usually finishes at once.
            yield return moveTween.WaitForCompletion();
            yield return scaleTween.WaitForCompletion();
        }

        /// <summary>
        /// Not a coroutine. It starts from the hand card's position and size, flips face down,
        /// flies to the target player's first empty slot and scales back to 1, all within one
        /// second.
        /// </summary>
        public void HandToPlayer(LLLocalisationService localisation, PlayerCard sourceCard, PlayerHUD targetPlayer, Card targetCard, KnownCardCountsLookup knownCards)
        {
            _cardImage.sprite = sourceCard.Card.Data.SmallImage;
            _cardNameLabel.SetKey("card_name_" + sourceCard.Card.Data.CardName);
            _starIndicator.SetCard(sourceCard.Card.Data, knownCards, false, true);
            transform.position = sourceCard.transform.position;
            Vector2 cardScale = (sourceCard.transform as RectTransform).rect.size / _cardTransform.rect.size;
            transform.localScale = new Vector3(cardScale.x, cardScale.y, 1f);
            // This slot stays hidden until the move completes.
            RectTransform targetCardDisplay = targetPlayer.playerCardsHUD.GetFirstEmptyCard();
            targetCardDisplay.gameObject.SetActive(false);
            Flip(false, targetCardDisplay.eulerAngles);
            UIUtils.EnableFastMode(transform.DOMove(targetCardDisplay.position, 1f)).OnComplete(() =>
            {
                targetCardDisplay.gameObject.SetActive(true);
            });
            // Once the scale tween ends, the hand card is given targetCard, the card received in
            // exchange, and its stars are refreshed.
            UIUtils.EnableFastMode(transform.DOScale(1, 1f)).OnComplete(() =>
            {
                sourceCard.SetCard(localisation, targetCard, knownCards, true);
                sourceCard.SetActive(true);
                sourceCard.Stars.UpdateStars(knownCards, sourceCard.Card);
            });
        }

        public void BankToPlayer(Card sourceCard, PlayerHUD destPlayer)
        {
            // Uses this component's StartCoroutine, so its GameObject must be active.
            StartCoroutine(BankToPlayerRoutine(sourceCard, destPlayer));
        }

        private IEnumerator BankToPlayerRoutine(Card sourceCard, PlayerHUD destPlayer)
        {
            _cardFront.gameObject.SetActive(false);
            _cardBack.gameObject.SetActive(true);
            RectTransform targetCardDisplay = destPlayer.playerCardsHUD.GetFirstEmptyCard();
            // Kept hidden until the move completes, so the slot seems to fill on arrival.
            targetCardDisplay.gameObject.SetActive(false);
            //lift from deck
            if (DrawVertical)
            {
                yield return UIUtils.EnableFastMode(transform.DOBlendableLocalMoveBy(new Vector3(0, 20f, 0), 0.4f)
                    .SetEase(Ease.OutQuad)).WaitForCompletion();
            }
            else
            {
                yield return UIUtils.EnableFastMode(transform.DOLocalMoveZ(50, 0.4f).SetEase(Ease.OutQuad))
                    .WaitForCompletion();
            }
            //local scale to fit player hand zone
            Vector3 cardScale = targetCardDisplay.rect.size / _cardTransform.rect.size;
            cardScale = new Vector3(cardScale.x, cardScale.y, 1);
            UIUtils.EnableFastMode(transform.DOScale(cardScale, 1f));
            //match rotation to player hand
            Vector3 deltaRot = targetCardDisplay.eulerAngles - transform.eulerAngles;
            UIUtils.EnableFastMode(transform.DOBlendableRotateBy(deltaRot, 1f));
            //Animate to player hand zone
            UIUtils.EnableFastMode(transform.DOMove(targetCardDisplay.transform.position, 1f)).OnComplete(()=>
            {
                targetCardDisplay.gameObject.SetActive(true);
            });
            //Fade image
            UIUtils.EnableFastMode(_cardImage.DOFade(0f, 0.3f)).SetDelay(0.8f);
        }

        public void BankToHand(Card sourceCard, PlayerHand destHand, KnownCardCountsLookup knownCards)
        {
            StartCoroutine(BankToHandRoutine(sourceCard, destHand, knownCards));
        }

        private IEnumerator BankToHandRoutine(Card sourceCard, PlayerHand destHand, KnownCardCountsLookup knownCards)
        {
            _cardFront.gameObject.SetActive(false);
            _cardBack.gameObject.SetActive(true);
            _cardImage.sprite = sourceCard.Data.SmallImage;
            _cardNameLabel.SetKey("card_name_" + sourceCard.Data.CardName);
            _starIndicator.SetCard(sourceCard.Data, knownCards, false, true);

            // The card is added to the hand first, so GetCardForId can find its PlayerCard to use
            // as the destination.
            destHand.AddCardFromBank(sourceCard, knownCards);
            PlayerCard targetCard = destHand.GetCardForId(sourceCard.CardId);

            if (DrawVertical)
            {
                UIUtils.EnableFastMode(transform.DOBlendableLocalMoveBy(new Vector3(0, 20f, 0), 0.5f)
                    .SetEase(Ease.OutQuad)).OnComplete(() =>
                    {
                        targetCard.gameObject.SetActive(true);
                        targetCard.ToggleIdleHighlight(false);
                        // Alpha 0 keeps the real hand card invisible under the flying copy. On
                        // arrival, alpha goes back to 1 and this object is deactivated.
                        targetCard.GetComponent<CanvasGroup>().alpha = 0f;

                        UIUtils.EnableFastMode(transform.DOMove(targetCard.GetTargetPositionWorldSpace(), 1f)
                            .SetEase(Ease.OutSine)).OnComplete(()=>
                            {
                                targetCard.GetComponent<CanvasGroup>().alpha = 1f;
                                gameObject.SetActive(false);
                            });

                        Vector3 targetScale = (targetCard.transform as RectTransform).rect.size / _cardTransform.rect.size;
                        targetScale = new Vector3(targetScale.x, targetScale.y, 1);
                        UIUtils.EnableFastMode(transform.DOScale(targetScale, 1f));
                    });
            }
            else
            {
                UIUtils.EnableFastMode(transform.DOLocalMoveZ(50, 0.5f).SetEase(Ease.OutQuad)).OnComplete(() =>
                    {
                        targetCard.gameObject.SetActive(true);
                        targetCard.ToggleIdleHighlight(false);
                        targetCard.GetComponent<CanvasGroup>().alpha = 0f;

                        UIUtils.EnableFastMode(transform.DOMove(targetCard.GetTargetPositionWorldSpace(), 1f)
                            .SetEase(Ease.OutSine)).OnComplete(()=>
                            {
                                targetCard.GetComponent<CanvasGroup>().alpha = 1f;
                                gameObject.SetActive(false);
                            });

                        // Unlike the vertical branch, this one multiplies in the grandparent's
                        // localScale. A 100x140 rect, a grandparent scale of 0.5 and a 200x280
                        // card give 0.25 on each axis.
                        Vector3 targetScale = (targetCard.transform as RectTransform).rect.size
                                              * (Vector2)targetCard.transform.parent.parent.localScale
                                              / _cardTransform.rect.size;
                        targetScale = new Vector3(targetScale.x, targetScale.y, 1);
                        UIUtils.EnableFastMode(transform.DOScale(targetScale, 1f));
                    });
            }

            _cardFront.gameObject.SetActive(false);
            _cardBack.gameObject.SetActive(true);
            // The flip runs right away, in parallel with the lift. The X scale is recorded first,
            // so the second half restores the width the card had before squashing.
            float currScaleX = transform.localScale.x;
            //flip
            UIUtils.EnableFastMode(transform.DORotate(Vector3.zero, 0.5f));
            // The card is squashed to zero width in 0.25 s, the faces swap while it is edge-on,
            // and it widens again in 0.25 s, matching the 0.5 s rotation to zero.
            UIUtils.EnableFastMode(transform.DOScaleX(0, 0.25f)).OnComplete(() =>
            {
                _cardFront.gameObject.SetActive(true);
                _cardBack.gameObject.SetActive(false);
                UIUtils.EnableFastMode(transform.DOScaleX(currScaleX, 0.25f));
            });
            // Waits one frame, then ends while the started tweens keep running.
            yield return null;
        }

        /// <summary>
        /// Shows the opposite face first, rotates 90 degrees on Y in 0.32 s so the card is edge-on,
        /// swaps faces, then rotates to finalRotation in 0.4 s, 0.72 s in all.
        /// </summary>
        private void Flip(bool faceUp, Vector3 finalRotation)
        {
            float duration = 0.8f;
            // With faceUp true, the back shows during the first half of the turn.
            _cardFront.gameObject.SetActive(!faceUp);
            _cardBack.gameObject.SetActive(faceUp);

            UIUtils.EnableFastMode(_cardTransform.DOBlendableLocalRotateBy(new Vector3(0f, 90f, 0f), duration * 0.4f))
                .OnComplete(() =>
                {
                    _cardFront.gameObject.SetActive(faceUp);
                    _cardBack.gameObject.SetActive(!faceUp);
                    UIUtils.EnableFastMode(_cardTransform.DORotate(finalRotation, duration * 0.5f)).SetEase(Ease.OutSine);
                });
        }

        private void Flip(bool faceUp)
        {
            // Flips toward a zero rotation.
            Flip(faceUp, Vector3.zero);
        }
    }
}
