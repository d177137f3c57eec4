/*
 * Animates one player's end-of-round result: revealing their card, counting up a discard score and
 * showing a placement banner. Mount must run first, because ShowPosition indexes the locale keys
 * it builds. ShowHand flies the card out of the HUD's last card with a flip, and ShowHandLocal
 * flies it out of the matching card in the local hand with a plain rotation. Both return after a
 * single frame while their tweens keep running. ShowDiscardScore and ShowPosition hold this object
 * on the frame rate service at high priority while they animate. Hide plays everything back out
 * and finally deactivates the panel.
 */
using System.Collections;
using Assets.Game.CoreLogic;
using DG.Tweening;
using Game.CoreLogic;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
    public class PlayerResultPanel : MonoBehaviour
    {
        [Inject] FrameRateService _fpsService;
        [Inject] LLSFXService _sfx;
        
        [SerializeField] RectTransform _cardTransform;
        [SerializeField] Image _cardFront;
        [SerializeField] Image _cardBack;
        [SerializeField] TextLocalizer _cardNameLabel;
        [SerializeField] RectTransform _positionDisplay;
        [SerializeField] Image _bannerImage;
        [SerializeField] TextLocalizer _positionLabel;
        [SerializeField] RectTransform _playerIcon;
        [SerializeField] Image _playerIconImage;
        [SerializeField] CanvasGroup _discardScoreCanvasGroup;
        [SerializeField] TextMeshProUGUI _discardScoreText;
        [SerializeField] SpriteCollection _playerSprites;
        
        /// <summary>
        /// These are anchored Y positions: the position banner slides from the first to the second,
        /// and Hide slides it back to the first.
        /// </summary>
        [SerializeField] float _positionDisplayStartY = 16;
        [SerializeField] float _positionDisplayEndY = -20;

        /// <summary>
        /// A fresh copy of this prefab is spawned as a child of the card on each reveal.
        /// </summary>
        [SerializeField, Required] public ParticleSystem dustParticle;
        
        /// <summary>
        /// Indexed by positionIdx, where 0 is first place, so that index must be 0 to 3.
        /// </summary>
        string[] _positionLocaleKeys;

        public void Mount()
        {
            _positionLocaleKeys = new string[]
            {
                "results_position_1",
                "results_position_2",
                "results_position_3",
                "results_position_4"
            };
            
            // Hide only starts fade tweens here; the panel becomes inactive when the nested fades
            // finish.
            Hide();
        }

        public IEnumerator ShowHand(Card card, PlayerResultData playerResult, PlayerCardsHUD playerCardsHUD,
            GameState gameState)
        {
            gameObject.SetActive(true);
            _discardScoreCanvasGroup.alpha = 0;
            
            if (card != null)
            {
                // Scale and alpha are reset because Hide left the card scaled to 0 and faded out.
                _cardTransform.localScale = Vector3.one;
                _cardTransform.GetComponent<CanvasGroup>().alpha = 1;
                _cardFront.sprite = card.Data.SmallImage;
                _cardNameLabel.SetKey("card_name_" + card.Data.CardName);
                _cardTransform.gameObject.SetActive(true);

                // The HUD card is hidden so that the panel card appears to be that card lifted
                // out.
                RectTransform lastCard = playerCardsHUD.GetLastCard();
                lastCard.gameObject.SetActive(false);
                // The card's rest pose is captured before it is moved onto the HUD card; the
                // tweens below return it to this pose.
                Vector3 localPos = _cardTransform.localPosition;
                Vector3 localScale = _cardTransform.localScale;
                Vector3 rotation = _cardTransform.eulerAngles;
                
                _cardTransform.position = lastCard.position;
                _cardTransform.rotation = lastCard.rotation;
                // Vector2 division is per component, so a HUD card of 60x84 over a panel card of
                // 120x168 gives 0.5, 0.5. The result becomes a Vector3 with z 0, which is why z is
                // set to 1 explicitly.
                Vector3 scale = lastCard.rect.size / _cardTransform.rect.size;
                _cardTransform.localScale = new Vector3(scale.x, scale.y, 1);

                // Only position and scale are tweened here, over 0.5 s; FlipCard brings the
                // rotation back.
                _cardTransform.DOLocalMove(localPos, 0.5f).SetEase(Ease.OutSine);
                _cardTransform.DOScale(localScale, 0.5f).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High);

                FlipCard(0.5f, rotation);
                _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardFlip);
                // The dust starts 0.4 s in, just before the 0.5 s move ends.
                StartCoroutine(PlayCardDustParticle(0.4f));
            }
            else
            {
                _cardTransform.gameObject.SetActive(false);
            }
            yield return null;
        }

        public IEnumerator ShowHandLocal(PlayerHand playerHand, Card card, PlayerResultData playerResult, PlayerCardsHUD playerCardsHUD,
            GameState gameState)
        {
            gameObject.SetActive(true);
            _discardScoreCanvasGroup.alpha = 0;
            
            if (card != null)
            {
                _cardTransform.localScale = Vector3.one;
                _cardTransform.GetComponent<CanvasGroup>().alpha = 1;
                _cardFront.sprite = card.Data.SmallImage;
                // There is no flip on this path, so the back stays hidden and the rotation is
                // tweened straight to the rest pose.
                _cardBack.gameObject.SetActive(false);
                _cardNameLabel.SetKey("card_name_" + card.Data.CardName);
                _cardTransform.gameObject.SetActive(true);

                // The hand card is found by CardId and hidden, like the HUD card in ShowHand.
                RectTransform handCard = playerHand.GetCardForId(card.CardId).transform as RectTransform;
                handCard.gameObject.SetActive(false);
                Vector3 localPos = _cardTransform.localPosition;
                Vector3 localScale = _cardTransform.localScale;
                Vector3 rotation = _cardTransform.eulerAngles;
                
                _cardTransform.position = handCard.position;
                _cardTransform.rotation = handCard.rotation;
                Vector3 scale = handCard.rect.size / _cardTransform.rect.size;
                _cardTransform.localScale = new Vector3(scale.x, scale.y, 1);

                // The moves here take 0.4 s, so the 0.4 s dust delay lines up with the end of the
                // move.
                _cardTransform.DOLocalMove(localPos, 0.4f).SetEase(Ease.OutSine);
                _cardTransform.DORotate(rotation, 0.4f).SetEase(Ease.OutSine);
                _cardTransform.DOScale(localScale, 0.4f).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High);

                _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.CardFlip);
                StartCoroutine(PlayCardDustParticle(0.4f));
            }
            else
            {
                _cardTransform.gameObject.SetActive(false);
            }
            yield return null;
        }

        IEnumerator PlayCardDustParticle(float delay)
        {
            yield return new WaitForSeconds(delay);
            // The particle is parented to the card so it follows the card, and it is centred on
            // the card.
            var particle = Instantiate(dustParticle, _cardTransform.transform);
            particle.transform.localPosition = Vector3.zero;
            particle.gameObject.SetActive(true);
            particle.Play();
        }

        public IEnumerator ShowDiscardScore(PlayerResultData playerResult)
        {
            // The push and the pop bracket the fade and the count-up, so high priority lasts until
            // the DOTweenCount tween yielded below finishes.
            _fpsService.PushObject(this, FrameRatePriority.High);
            _cardTransform.GetComponent<CanvasGroup>().DOFade(0, 0.2f);
            _discardScoreCanvasGroup.gameObject.SetActive(true);
            _discardScoreCanvasGroup.DOFade(1, 0.1f);
            yield return _discardScoreText.DOTweenCount(playerResult.discardScore, 20);
            _fpsService.PopObject(this);
        }

        public IEnumerator ShowPosition(PlayerResultData playerResult, GameState gameState)
        {
            var posDisplayCanvasGroup = _positionDisplay.gameObject.GetComponent<CanvasGroup>();

            posDisplayCanvasGroup.alpha = 0;
            _fpsService.PushObject(this, FrameRatePriority.High);
            _positionLabel.SetKey(_positionLocaleKeys[playerResult.positionIdx]);
            // The banner sprite is chosen by the player's icon index from the game config.
            _bannerImage.sprite =
                _playerSprites.GetBannerSpriteFromIndex(gameState.Config.Players[playerResult.playerIdx].playerIconIndex);

            float animDuration = 0.3f;

            // The icon pops to 1.5 over 0.2 s, then settles to 1 over 0.1 s after a 0.05 s delay.
            _playerIcon.DOScale(1.5f, 0.2f).OnComplete(() => _playerIcon.DOScale(1f, 0.1f).SetDelay(0.05f));
            // Only the winner gets the winner sprite and the win sound; other players keep the
            // sprite the image already has.
            if (playerResult.positionIdx == 0)
            {
                _playerIconImage.sprite = _playerSprites.GetWinnerSpriteFromIndex(gameState.Config.Players[playerResult.playerIdx].playerIconIndex);
                _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MoveInfoWin);
            }
            
            // The fade-in takes 0.3 * 0.3 = 0.09 s, well inside the slide.
            posDisplayCanvasGroup.DOFade(1, animDuration * 0.3f);
            // The banner snaps to the start Y first. OnStart activates it only once the 0.05 s
            // delay has passed, so it slides in from the start.
            _positionDisplay.anchoredPosition = new Vector2(_positionDisplay.anchoredPosition.x, _positionDisplayStartY);
            _positionDisplay.DOAnchorPosY(_positionDisplayEndY, animDuration).SetEase(Ease.OutBack)
                .SetDelay(0.05f).OnStart(() => _positionDisplay.gameObject.SetActive(true));

            // This waits 0.3 s, the slide's length, but the slide's 0.05 s delay means it finishes
            // just after priority is popped.
            yield return new WaitForSeconds(animDuration);
            _fpsService.PopObject(this);
        }

        public void Hide()
        {
            // The card scales to 0 and fades together. The banner fades, then slides back to the
            // start and deactivates. The discard score fades after the banner fade, and the whole
            // panel deactivates last, about 0.6 s in.
            CanvasGroup posDisplayCanvasGroup = _positionDisplay.gameObject.GetComponent<CanvasGroup>();
            
            _cardTransform.DOScale(0, 0.5f);
            _cardTransform.GetComponent<CanvasGroup>().DOFade(0, 0.3f).OnComplete(() => _cardTransform.gameObject.SetActive(false));
            posDisplayCanvasGroup.DOFade(0, 0.3f).OnComplete(() =>
            {
                _positionDisplay.DOAnchorPosY(_positionDisplayStartY, 0.3f).OnComplete(() =>
                    _positionDisplay.gameObject.SetActive(false));
                _discardScoreCanvasGroup.DOFade(0, 0.3f).OnComplete(() =>
                {
                    _discardScoreCanvasGroup.gameObject.SetActive(false);
                    this.gameObject.SetActive(false);
                });
            });
        }

        /// <summary>
        /// The back is shown while the card turns 90 degrees about Y over 40% of duration (0.2 s
        /// for 0.5). At that edge-on point the front is swapped in, and the card rotates to
        /// finalRotation over 50% (0.25 s).
        /// </summary>
        void FlipCard(float duration, Vector3 finalRotation)
        {
            _cardFront.gameObject.SetActive(false);
            _cardBack.gameObject.SetActive(true);
            _cardTransform.DOBlendableLocalRotateBy(new Vector3(0, 90, 0), duration * 0.4f).OnComplete(() =>
            {
                _cardFront.gameObject.SetActive(true);
                _cardBack.gameObject.SetActive(false);
                _cardTransform.DORotate(finalRotation, duration * 0.5f).SetEase(Ease.OutSine);
            });
        }
    }
}
