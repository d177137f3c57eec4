/*
 * An enlarged card-info view that flies out from a card on the table and back to it. Init fills
 * the images, localised name, stars and info panel from a config, enables only the animation for
 * the card type, and hides the view. Show snaps to the target card's world position, rotation and
 * relative scale, hides the target, and tweens to its own local origin at unit scale. Hide tweens
 * back, shows the target again and restores its highlight state. Every other method reads
 * _cardConfig from Init, so Init must run first.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Shared.Scripts;
using Shared.Scripts.Services;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
    public class LLCardInfoEntry : SerializedMonoBehaviour, ILanguageChangedListener
    {
        #region Dependency Injection
        
        [Inject] private FrameRateService _fpsService;
        [Inject] private global::Game.Localisation.LLLocalisationService _localisation;
        #endregion
        
        #region Attributes
        [SerializeField] private RectTransform _cardTransform;
        
        [Header("Elements")]
        
        [SerializeField] private Image _cardImage;
        [SerializeField] private Image _cardSmallImage;
        [SerializeField] private Image _cardNumber;
        [SerializeField] private CanvasGroup _cardFullContainer;
        [SerializeField] private TextMeshProUGUI _cardNameLabel;
        [SerializeField] private Gameplay.StarIndicator _starIndicator;
        [SerializeField, Required] private LLCardInfoPanel _infoPanel;
        /// <summary>
        /// Keyed by card type, and any type that can appear needs an entry, or indexing it throws
        /// KeyNotFoundException.
        /// </summary>
        [OdinSerialize] private Dictionary<Data.CardData.eType, GameObject> _animations;

        private LoveLetter.Scenes.CardInfoConfig _cardConfig;

        private PlayerCard _playerCard;
        /// <summary>
        /// Captured in Show so that Hide can restore the card's highlight state.
        /// </summary>
        private bool _resumePlayerHighlight, _resumePlayerIdle;
        
        /// <summary>
        /// Computed in Show and reused by Hide to shrink back to the card.
        /// </summary>
        private Vector3 _cardTargetScale;
        private Vector3 _cardTargetPos;
        private Vector3 _cardTargetRotation;

        #endregion
        
        #region Public API
        
        public void Init(LoveLetter.Scenes.CardInfoConfig cardConfig, CoreLogic.KnownCardCountsLookup knownCards, int currentPlayerIdx)
        {
            _cardConfig = cardConfig;

            // All animations are deactivated, then one is reactivated, so only the current type's
            // animation stays active.
            foreach (var animObj in _animations.Values)
            {
                animObj.SetActive(false);
            }
            
            Data.CardData.eType cardType = _cardConfig.card.Data.Type;
            _animations[cardType].SetActive(true);
            
            _cardImage.sprite = _cardConfig.card.Data.BigCardBackground;
            _cardSmallImage.sprite = _cardConfig.card.Data.SmallImage;
            _cardNumber.sprite = _cardConfig.card.Data.NumberImage;
            
            // Fills the name label now; the same method also runs on language changes.
            OnLanguageChanged();

            _starIndicator.SetCard(_cardConfig.card.Data, knownCards, false);
            
            _infoPanel.Init(cardConfig.card, cardConfig.moveInfoConfig, currentPlayerIdx);
            gameObject.SetActive(false);
        }
        
        public void Show(float duration = .4f)
        {
            var container = _cardConfig.ParentContainer;
            // Find scale
            var targetSize = _cardConfig.targetCardTransform.rect.size * container.localScale;
            _cardTargetScale = (targetSize / _cardTransform.rect.size);
            // Z is set to 1 because the Vector2 result would otherwise leave z at 0.
            _cardTargetScale = new Vector3(_cardTargetScale.x, _cardTargetScale.y, 1);
            // Final positions
            _cardTargetPos = _cardConfig.targetCardTransform.transform.position;
            _cardTargetRotation = _cardConfig.targetCardTransform.transform.localEulerAngles;
            
            // Setting target to card position
            _cardTransform.position = _cardTargetPos;
            _cardTransform.localScale = _cardTargetScale;
            _cardTransform.localEulerAngles = _cardTargetRotation;
            
            gameObject.SetActive(true);
            // The target is hidden so that only this copy is visible while it moves.
            _cardConfig.targetCardTransform.gameObject.SetActive(false);
            // The local origin, unit scale and zero rotation are the enlarged resting pose.
            _cardTransform.DOLocalMove(Vector3.zero, duration).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High);
            _cardTransform.DOScale(Vector3.one, duration).SetEase(Ease.OutSine);
            _cardTransform.DOLocalRotate(Vector3.zero, duration).SetEase(Ease.OutSine);

            _cardFullContainer.alpha = 0;
            _cardFullContainer.DOFade(1, duration*.8f);
            
            _resumePlayerHighlight = false;
            _resumePlayerIdle = false;
            _playerCard = _cardConfig.targetCardTransform.GetComponent<PlayerCard>();
            // A target without a PlayerCard has no highlight to pause or resume.
            if (_playerCard != null)
            {
                _resumePlayerHighlight = _playerCard.IsHighlighted;
                _resumePlayerIdle = _playerCard.IsIdleHighlighting;
                _playerCard.StopHighlightCard();
                _playerCard.ToggleIdleHighlight(false);
            }

            Data.CardData.eType cardType = _cardConfig.card.Data.Type;
            _animations[cardType].GetComponent<AutoPlayBones>().StartAnimation();
        }
        
        public void Hide(float duration, bool closeFromDrag = false)
        {
            Data.CardData.eType cardType = _cardConfig.card.Data.Type;
            _animations[cardType].GetComponent<AutoPlayBones>().StopAnimation();

            // If the target is gone, only the fade runs and this object is not deactivated here.
            if (_cardConfig.targetCardTransform != null)
            {
                // The position is read again because the target may have moved since Show.
                _cardTargetPos = _cardConfig.targetCardTransform.transform.position;
                // After a drag, the target's rotation is reset to zero and this card is not
                // rotated. Otherwise it rotates back to the target's current angles.
                if (!closeFromDrag) _cardTargetRotation = _cardConfig.targetCardTransform.transform.localEulerAngles;
                else
                    _cardConfig.targetCardTransform.transform.localEulerAngles = Vector3.zero;
                
                _cardTransform.DOMove(_cardConfig.targetCardTransform.transform.position, duration).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High);
                _cardTransform.DOScale(_cardTargetScale, duration).SetEase(Ease.OutSine)
                    .OnComplete(() =>
                    {
                        _cardConfig.targetCardTransform.gameObject.SetActive(true);
                        // A highlight takes precedence over the idle highlight, and the idle
                        // highlight is restored only when not closing from a drag.
                        if (_resumePlayerHighlight) _playerCard.HighlightCard();
                        else if (_resumePlayerIdle && !closeFromDrag) _playerCard.ToggleIdleHighlight(true);

                        StartCoroutine(DisableCardObject());
                    });
                
                if (!closeFromDrag)
                {
                    _cardTransform.DOLocalRotate(_cardConfig.targetCardTransform.transform.localEulerAngles, duration).SetEase(Ease.OutSine);
                }
            }
            
            // The fade starts at 40% of the duration and ends with it.
            _cardFullContainer.DOFade(0, duration*.6f).SetDelay(duration*.4f);
        }

        public IEnumerator DisableCardObject()
        {
            yield return new WaitForFrames(1);
            gameObject.SetActive(false);
            yield return null;
        }

        public LoveLetter.Scenes.CardInfoConfig GetConfig()
        {
            return _cardConfig;
        }
        
        public void Close()
        {
            // Closing goes through a message sent up the hierarchy rather than a direct call to
            // Hide.
            GameMessage.SendMsgUp(gameObject, new LoveLetter.Scenes.CloseCardInfo());
        }

        public void HighlightCardNumber()
        {
            // Loops forever between the current scale and 1.2 every 0.5 s, until
            // StopHighlightCardNumber kills it and eases back to 1 over 0.1 s.
            _cardNumber.transform
                .DOScale(1.2f, .5f)
                .SetLoops(-1, LoopType.Yoyo);
        }
        
        public void StopHighlightCardNumber()
        {
            _cardNumber.transform.DOKill();
            _cardNumber.transform.DOScale(1, .1f);
        }
        
        public void HighlightDescription()
        {
            _infoPanel.HighlightDescription();
        }
        
        public void StopHighlightDescription()
        {
            _infoPanel.StopDescriptionHighlight();
        }
        
        public void HighlightStars()
        {
            // A yoyo pulse to 1.1 that runs until StopHighlightStars kills it.
            _starIndicator.transform
                .DOScale(1.1f, .5f)
                .SetLoops(-1, LoopType.Yoyo);
        }
        
        public void StopHighlightStars()
        {
            _starIndicator.transform.DOKill();
            _starIndicator.transform.DOScale(1, .1f);
        }
        
        #endregion

        #region Language
        
        public void OnLanguageChanged()
        {
            // A language change can arrive before Init, when there is no card to name.
            if (_cardConfig == null) return;
            _cardNameLabel.text = _localisation.GetText("card_name_" + _cardConfig.card.Data.CardName);
        }
        
        #endregion
    }
}
