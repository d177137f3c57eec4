/*
 * Shows the remaining deck as a container of pooled card objects with a count label, and animates
 * cards drawn from it. Init stores the game state, builds the cards and forces one layout pass,
 * and UpdateCards refreshes the cards and the count from the deck. AnimateCardDraw places a target
 * on a deck card chosen by index, lifts it, and then moves, scales and rotates it to its
 * destination. The counter fades in for a warning or on request and fades out again by itself.
 */
using System.Collections;
using DG.Tweening;
using Assets.Game.CoreLogic;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI.Gameplay
{
    public class DeckDisplay : MonoBehaviour
    {
        [SerializeField] private HorizontalOrVerticalLayoutGroup _cardContainer;
        [SerializeField] private TextMeshProUGUI _deckCounter;
        [SerializeField] private CanvasGroup _deckCounterFade;
        
        [Inject] private FrameRateService _fpsService;
        [Inject] private DiContainer _diContainer;

        public Vector3 cardDrawOffset;
        public Vector3 cardDrawRotation = new Vector3(-100, 0, 0);
        
        /// <summary>
        /// Set in Init and read by UpdateCards, so Init must run first.
        /// </summary>
        private GameState _gameState;
        
        public void Init(GameState gameState)
        {
            _gameState = gameState;
            _deckCounterFade.alpha = 0;
            
            UpdateCards();

            // Force size refresh
            if (_cardContainer is VerticalLayoutGroup) 
                _cardContainer.childControlHeight = true;
            else if (_cardContainer is HorizontalLayoutGroup)
                _cardContainer.childControlWidth = true;
            
            LayoutRebuilder.ForceRebuildLayoutImmediate(_cardContainer.transform as RectTransform);
            
            // Turning child control off again after the rebuild means the layout group stops
            // driving child size on that axis.
            if (_cardContainer is VerticalLayoutGroup)
                _cardContainer.childControlHeight = false;
            else if (_cardContainer is HorizontalLayoutGroup)
                _cardContainer.childControlWidth = false;
        }

        public void UpdateCards()
        {
            // The container is sized by the deck's remaining count, and the label shows the same
            // number.
            _cardContainer.transform.InitPooledList<DeckDisplayCard>(_gameState.Deck.Remaining, _diContainer);
            _deckCounter.text = _gameState.Deck.Remaining.ToString();
        }

        public RectTransform GetCard(int idx)
        {
            // The index must be within the container's child count.
            return _cardContainer.transform.GetChild(idx) as RectTransform;
        }

        public void SetTransformOnDeck(Transform targetTransform, int targetCardIdx)
        {
            var deckCard = GetCard(targetCardIdx);
            // The offset is in world space. X and y are set as Euler angles, and z is then applied
            // around the world z axis.
            targetTransform.position = deckCard.transform.position + cardDrawOffset;
            targetTransform.eulerAngles = new Vector3(cardDrawRotation.x, cardDrawRotation.y ,0);
            targetTransform.Rotate(new Vector3(0, 0, cardDrawRotation.z), Space.World);
        }

        public IEnumerator AnimateCardDraw(CanvasGroup targetObject, int deckCardIdx, Vector3 finalPosition, Vector3 finalRotation,  Vector3 finalScale, float duration, bool doScale = true)
        {
            SetTransformOnDeck(targetObject.transform, deckCardIdx);
            
            
            var cardTilter = targetObject.GetComponent<CardTilter>();
            // The tilter is off during the tweens and is turned back on when the un-rotation
            // finishes.
            if (cardTilter != null) cardTilter.enabled = false;

            targetObject.alpha = 0;
            targetObject.DOFade(1, .5f);
                    
            // The lift to local z -50 takes 80% of duration and is awaited first, so with duration
            // 1 the lift takes 0.8 s and the move another 1 s.
            yield return targetObject.transform.DOLocalMoveZ(-50, duration*.8f).SetEase(Ease.OutQuad).SetFrameRatePriority(_fpsService, FrameRatePriority.High)
                .EnableFastMode().WaitForCompletion();

            
            var moveTween = targetObject.transform
                .DOMove(finalPosition, duration)
                .SetEase(Ease.OutSine).EnableFastMode().SetFrameRatePriority(_fpsService, FrameRatePriority.High);

            yield return null;

            var moveDuration = moveTween.Duration();
            if (doScale) targetObject.transform.DOScale(finalScale, moveDuration).SetEase(Ease.OutSine);
            
            // Adding the negative draw rotation around world axes undoes the deck tilt over 40% of
            // the move. Being blendable, it combines with the DORotate below, which runs from 20%
            // to 60% of the move.
            targetObject.transform
                .DOBlendableRotateBy(-cardDrawRotation, moveDuration*.4f, RotateMode.WorldAxisAdd)
                .SetEase(Ease.OutSine).EnableFastMode()
                .OnComplete(() =>
                {
                    
                    if (cardTilter != null) cardTilter.enabled = true;
                });
            
            targetObject.transform
                .DORotate(finalRotation, moveDuration*.4f)
                .SetEase(Ease.OutSine).EnableFastMode()
                .SetDelay(moveDuration*.2f);

            yield return moveTween.WaitForCompletion();
        }
        
        public IEnumerator AnimateCardDraw(CanvasGroup targetObject, int deckCardIdx, Vector3 finalPosition, Vector3 finalRotation, float duration)
        {
            // Passing Vector3.zero with doScale false leaves the scale untouched.
            yield return AnimateCardDraw(targetObject, deckCardIdx, finalPosition, finalRotation, Vector3.zero, duration, false);
        }
        
        public void LowDeckCountWarning()
        {
            // Killing both fade and scale stops an earlier warning or display from fading out
            // partway.
            _deckCounterFade.DOKill();
            _deckCounterFade.transform.DOKill();
            
            // The count fades in over 0.7 s, pulses to 1.2 and back over 1.4 s, and starts fading
            // out 5 s after the fade-in.
            _deckCounterFade.DOFade(1, .7f).OnComplete(() =>
            {
                _deckCounterFade.transform.DOScale(1.2f, .7f)
                    .SetEase(Ease.OutQuad);
                _deckCounterFade.transform.DOScale(1f, .7f).SetDelay(.7f)
                    .SetEase(Ease.OutQuad);
                
                _deckCounterFade.DOFade(0, .7f).SetDelay(5f);
            });
        }

        public void ShowDeckCount()
        {
            _deckCounterFade.DOKill();
            
            // Fades in over 0.7 s, holds for 2 s, then fades out over 0.7 s.
            _deckCounterFade.DOFade(1f, .7f).SetEase(Ease.OutSine).OnComplete(() =>
            {
                _deckCounterFade.DOFade(0, .7f).SetDelay(2f);
            });
        }
    }
}
