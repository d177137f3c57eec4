/*
 * Draws one entry of a move summary, either for a card effect or for a player. Init stores the
 * config and sets the icons through InitEffect or InitPlayer, which set one config field and clear
 * the other. It then decides whether a compare winner is shown to the local player. It either
 * animates the result at once or waits for the caller to run AnimateResult. AnimateResult picks a
 * winner, loser or neutral animation from the result. Those methods branch on which config is set,
 * and on _playEffect for whether a sound plays.
 */
using DG.Tweening;
using Game.CoreLogic;
using Game.CoreLogic.Cards;
using static Game.CoreLogic.GameConfig;
using Game.Localisation;
using LoveLetter.Scenes;
using Sirenix.OdinInspector;
using LoveLetter.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI
{
    public class MoveInfoEntry : MonoBehaviour
    {
        /// <summary>
        /// The frame-rate service is handed to every tween through SetFrameRatePriority.
        /// </summary>
        [Inject] private FrameRateService _fpsService;
        [Inject] private LLSFXService _sfx;

        [SerializeField] private Image _icon;
        [SerializeField] private Image _resultIcon;
        [SerializeField] private Image _playerIcon;
        [SerializeField] private Image _cardIcon;

        [SerializeField] private LLIconRepo _iconRepo;
        [SerializeField] private SpriteCollection _playerSprites;

        [SerializeField] private UIBanner _nameBanner;
        [SerializeField] private LLFontStyler _nameBannerStyler;

        public MoveInfoEntryConfig Config { get; private set; }
        private MoveInfoEffectEntryConfig _effectConfig;
        private MoveInfoPlayerEntryConfig _playerConfig;
        /// <summary>
        /// This is overwritten on every Init, so a value set from outside lasts only until the next
        /// Init.
        /// </summary>
        public bool HideCompareWinner = false;
        /// <summary>
        /// -1 means there is no local player, and then compare winners stay hidden.
        /// </summary>
        private int _currentPlayerIdx;
        /// <summary>
        /// This is true only when Init was told to prepare for a later AnimateResult. Sounds play
        /// only in that case, so entries animated inside Init stay silent.
        /// </summary>
        private bool _playEffect;

        public void Init(MoveInfoEntryConfig config, bool prepForAnimate, int currentPlayerIdx)
        {
            Config = config;
            HideCompareWinner = true;
            
            _currentPlayerIdx = currentPlayerIdx;

            // The scale must be reset here because a neutral Compare animation shrinks the icon to
            // 0.7 of its current scale. On a reused entry without the reset, the scale would go 1
            // → 0.7 → 0.49.
            _icon.transform.localScale = Vector3.one;
            // A config of any other type gets no icon setup at all.
            if (config is MoveInfoEffectEntryConfig)
            {
                InitEffect(config as MoveInfoEffectEntryConfig);
            }
            else if (config is MoveInfoPlayerEntryConfig)
            {
                InitPlayer(config as MoveInfoPlayerEntryConfig);
            }

            // Example: with source 0 and target 2, local player 2 sees the winner and local player
            // 1 does not.
            if (currentPlayerIdx != -1 && (currentPlayerIdx == Config.SourcePlayerIdx || currentPlayerIdx == Config.TargetPlayerIdx))
            {
                HideCompareWinner = false;
            }
            else
            {
                HideCompareWinner = true;
            }

            _playEffect = prepForAnimate;
            // Without animation prep, the result shows at once. _playEffect is already false here,
            // so no sound plays.
            if (!prepForAnimate)
            {
                AnimateResult();
            }
        }

        private void InitEffect(MoveInfoEffectEntryConfig config)
        {
            _effectConfig = config;
            _playerConfig = null;
            var icon = _iconRepo.GetEffectIcon(config.effect);
            _icon.sprite = icon;
            _nameBanner.SetText(config.text);
            // The banner is shown only when the config has text. The effect icon is hidden when
            // the repo has no sprite for this effect.
            _nameBanner.gameObject.SetActive(config.text != null);
            _icon.gameObject.SetActive(icon != null);

            // Discard shows the card's icon at full size. CardGuess shows the guessed card's bank
            // image at 0.55 scale in place of the banner. Other effects hide the card image.
            switch (config.effect)
            {
                case eEffect.Discard:
                    _cardIcon.transform.localScale = Vector3.one;
                    _cardIcon.sprite = config.cardData.IconImage;
                    _cardIcon.gameObject.SetActive(true);
                    break;
                case eEffect.CardGuess:
                    _cardIcon.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);
                    _cardIcon.sprite = config.cardData.BankImage;
                    _cardIcon.gameObject.SetActive(true);
                    _nameBanner.gameObject.SetActive(false);
                    if (config.result == eEffectResult.Failed)
                    {
                        _resultIcon.sprite = _iconRepo.GetResultIcon(eEffectResult.Failed);
                    }
                    break;
                default:
                    _cardIcon.gameObject.SetActive(false);
                    break;
            }

            // Both start hidden; PlayWinnerAnim and PlayLoserAnim reveal the result icon.
            _resultIcon.gameObject.SetActive(false);
            _playerIcon.gameObject.SetActive(false);
        }

        private void InitPlayer(MoveInfoPlayerEntryConfig config)
        {
            _playerConfig = config;
            _effectConfig = null;
            _nameBanner.SetText(config.text);
            _nameBannerStyler.UpdateStyle();
            _nameBanner.gameObject.SetActive(true);
            _playerIcon.gameObject.SetActive(true);

            _playerIcon.sprite = _playerSprites.GetSpriteFromIndex(config.playerConfig.playerIconIndex);

            // The result sprite is chosen ahead of the animation from the player's icon index: the
            // winner variant, the plain icon, or the out-of-round variant. Draw, Neutral and None
            // leave the result sprite as it was.
            switch (config.result)
            {
                case eEffectResult.Succeeded:
                    _resultIcon.sprite = _playerSprites.GetWinnerSpriteFromIndex(config.playerConfig.playerIconIndex);
                    break;
                case eEffectResult.Failed:
                    _resultIcon.sprite = _playerSprites.GetSpriteFromIndex(config.playerConfig.playerIconIndex);
                    break;
                case eEffectResult.OutOfRound:
                    _resultIcon.sprite = _playerSprites.GetOutOfRoundSpriteFromIndex(config.playerConfig.playerIconIndex);
                    break;
            }

            // The effect and card images belong to effect entries, so a player entry hides them.
            _resultIcon.gameObject.SetActive(false);
            _icon.gameObject.SetActive(false);
            _cardIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// This can run twice for one entry: once from Init and once later by the caller. The
        /// visual steps are repeated each time.
        /// </summary>
        public void AnimateResult()
        {
            if (Config.result == eEffectResult.None)
            {
                return;
            }

            switch (Config.result)
            {
                case eEffectResult.Succeeded:
                    PlayWinnerAnim();
                    break;

                case eEffectResult.Failed:
                    PlayLoserAnim();
                    break;

                case eEffectResult.OutOfRound:
                    PlayLoserAnim();
                    break;

                case eEffectResult.Draw:
                    PlayNeutralAnim(true);
                    break;

                case eEffectResult.Neutral:
                    PlayNeutralAnim(false);
                    break;
            }
        }

        /// <summary>
        /// A draw swaps in the Draw effect icon. A Compare entry with a visible winner shows the
        /// compared card's bank image at 70% of the current scale. An effect entry with a hidden
        /// winner falls back to its own effect icon, with no punch. The player icon is punched in
        /// every case, even when it is hidden.
        /// </summary>
        private void PlayNeutralAnim(bool wasDraw)
        {
            if (wasDraw)
            {
                _icon.sprite = _iconRepo.GetEffectIcon(eEffect.Draw);
                UIUtils.DOTweenPunch(_icon.transform, _icon.transform.localScale, 0.4f, 1.10f).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);
            }
            else if (_effectConfig != null && _effectConfig.effect == eEffect.Compare && !HideCompareWinner)
            {
                _icon.sprite = _effectConfig.cardData.BankImage;
                var orgScale = _icon.transform.localScale;
                _icon.transform.localScale = new Vector3(orgScale.x * 0.7f, orgScale.y * 0.7f, orgScale.z * 0.7f);
                UIUtils.DOTweenPunch(_icon.transform, _icon.transform.localScale, 0.4f, 1.10f).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);
            }
            else if (_effectConfig != null && HideCompareWinner)
            {
                _icon.sprite = _iconRepo.GetEffectIcon(_effectConfig.effect);
            }

            // Only effect entries play a sound for a neutral result, and only when prepared for
            // animation.
            if (_effectConfig != null && _playEffect)
            {
                _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MoveInfoFail);
            }

            UIUtils.DOTweenPunch(_playerIcon.transform, 0.4f, 1.15f).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);
        }

        /// <summary>
        /// The player icon is swapped for the result icon that InitPlayer chose, either the plain
        /// or the out-of-round sprite. For effect entries, the result icon may be the Failed icon
        /// set for CardGuess.
        /// </summary>
        private void PlayLoserAnim()
        {
            _playerIcon.gameObject.SetActive(false);
            _resultIcon.gameObject.SetActive(true);
            UIUtils.DOTweenPunch(_resultIcon.transform, 0.4f, 1.15f).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);

            if (!_playEffect)
            {
                return;
            }

            // A bystander (neither source nor target) hears the cue only on the source player's
            // entry, so each move plays it once. A participant hears it only on their own entry.
            // Example: source 0, target 1. Local player 2 hears it on player 0's entry; local
            // player 1 hears it on player 1's entry.
            if (_playerConfig != null)
            {
                if (_currentPlayerIdx != Config.SourcePlayerIdx && _currentPlayerIdx != Config.TargetPlayerIdx)
                {
                    if (_playerConfig.playerIdx == Config.SourcePlayerIdx) 
                    {
                        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MoveInfoLose);
                    }
                }
                else if (_currentPlayerIdx == _playerConfig.playerIdx)
                {
                    _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MoveInfoLose);
                }
            }
            else if (_effectConfig != null)
            {
                _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MoveInfoFail);
            }
        }

        private void PlayWinnerAnim()
        {
            _resultIcon.gameObject.SetActive(true);
            _resultIcon.transform.localScale = Vector3.zero;
            // The result icon grows from zero to full size over 0.4s, and the OutBack ease makes
            // it overshoot slightly before settling.
            _resultIcon.transform.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutBack).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);

            if (!_playEffect)
            {
                return;
            }

            // The same listener rule as PlayLoserAnim applies, but with the win cue. Effect
            // entries play no sound on success.
            if (_playerConfig != null)
            {
                if (_currentPlayerIdx != Config.SourcePlayerIdx && _currentPlayerIdx != Config.TargetPlayerIdx)
                {
                    if (_playerConfig.playerIdx == Config.SourcePlayerIdx)
                    {
                        _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MoveInfoWin);
                    }
                }
                else if (_currentPlayerIdx == _playerConfig.playerIdx)
                {
                    _sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MoveInfoWin);
                }
            }
        }

        /// <summary>
        /// This returns null for player entries, since InitPlayer clears the effect config.
        /// </summary>
        public MoveInfoEffectEntryConfig GetEffectConfig()
        {
            return _effectConfig;
        }
    }
}
