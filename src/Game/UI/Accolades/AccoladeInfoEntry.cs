/*
 * Shows one accolade's details. Init fills the badge, the score and the earned count from the
 * player's per-achievement data, plus the localised texts. Show flies the badge from the config's
 * target display transform into its own slot while the banners, count, background and info panel
 * scale and fade in. Hide reverses the flight and shows the target again when it lands. Init must
 * run before Show, since Show reads _infoConfig and _badgeOriginPos. Language changes re-run
 * OnLanguageChanged, which does nothing until Init has set a config.
 */
using DG.Tweening;
using Game.Localisation;
using LoveLetter.Scenes;
using Shared.Scripts.Achievements;
using Shared.Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.UI.Accolades
{
	public class AccoladeInfoEntry : MonoBehaviour, ILanguageChangedListener
	{
		[SerializeField] private UIBanner _titleBanner;
		[SerializeField] private UIBanner _scoreBanner;
		[SerializeField] private TextMeshProUGUI _infoLabel;
		[SerializeField] private TextMeshProUGUI _scoreInfoLabel;
		[SerializeField] private Image _badgeImage;
		[SerializeField] private HorizontalScroll _infoPanel;
		[SerializeField] private CanvasGroup _countContainer;
		[SerializeField] private TextMeshProUGUI _countLabel;
		[SerializeField] private CanvasGroup _bgBanner;
		[SerializeField] private ParticleSystem _coinSparklePartile;

		[Inject] private LLLocalisationService _localisation;
		[Inject] private AchievementService _achievementService;
		[Inject] private FrameRateService _fpsService;

		private AccoladeInfoConfig _infoConfig;
		private Vector3 _targetScale;
		private Vector3 _targetPos;
		private Vector3 _badgeOriginPos;
		/// <summary>
		/// Makes Init record the badge's resting position only the first time, so later Init calls
		/// keep it even after Show has moved the badge.
		/// </summary>
		private bool _initRun;

		public void Init(AccoladeInfoConfig infoConfig, Game.CoreLogic.Player player = null)
		{
			_infoConfig = infoConfig;
			OnLanguageChanged();
			// Score and earned count are both read from the player's dictionaries keyed by the
			// accolade's achievement ID.
			_scoreBanner.SetText(player.IndividualAccoladeScores[infoConfig.accolade.achievementID].ToString());
			_countLabel.text = "x" + player.EarnedAccolades[infoConfig.accolade.achievementID];
			_badgeImage.sprite = infoConfig.accolade.Icon;
			if (!_initRun)
			{
				_initRun = true;
				_badgeOriginPos = _badgeImage.transform.localPosition;
			}
		}

		public void Show(float duration)
		{
			gameObject.SetActive(true);
			// Scale that makes the badge match the target's size, divided by this entry's own
			// scale. For example, a 100-wide target, a 200-wide badge and an entry scale of 1 give
			// 0.5. Only x is kept, for uniform scaling.
			_targetScale = _infoConfig.targetDisplayTransform.rect.size / (_badgeImage.rectTransform.rect.size * transform.localScale);
			_targetScale = new Vector3(_targetScale.x, _targetScale.x, 1);
			_targetPos = _infoConfig.targetDisplayTransform.position;
			_badgeImage.transform.position = _targetPos;
			_badgeImage.transform.localScale = _targetScale;
			// Hides the target copy while the badge flies out of it. Hide's completion callback
			// sets it back to 1.
			_infoConfig.targetDisplayTransform.GetComponent<CanvasGroup>().alpha = 0;
			_badgeImage.transform.DOLocalMove(_badgeOriginPos, duration).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);
			_badgeImage.transform.DOScale(Vector3.one, duration).SetEase(Ease.OutSine);
			// For duration 1, scaleDuration is (1 - 0.1) * 0.9 = 0.81, so the banners fade in over
			// 0.405 s after a 0.1 s delay.
			float delay = 0.1f;
			float scaleDuration = (duration - delay) * 0.9f;
			_titleBanner.transform.localScale = Vector3.zero;
			_titleBanner.FadeIn(scaleDuration * 0.5f).SetDelay(delay);
			_titleBanner.transform.DOScale(1, scaleDuration).
				SetEase(Ease.OutSine).SetDelay(delay).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);

			_scoreBanner.transform.localScale = Vector3.zero;
			_scoreBanner.FadeIn(scaleDuration * 0.5f).SetDelay(delay);
			_scoreBanner.transform.DOScale(1, scaleDuration).
				SetEase(Ease.OutSine).SetDelay(delay);

			_countContainer.alpha = 0;
			_countContainer.DOFade(1, scaleDuration * 0.8f);
			_countContainer.transform.localScale = Vector3.zero;
			_countContainer.transform.DOScale(1, scaleDuration).SetEase(Ease.OutSine).SetDelay(delay);

			_bgBanner.alpha = 0;
			_bgBanner.DOFade(1, scaleDuration * 0.8f);
			// The background grows only vertically, from zero height, with an overshooting OutBack
			// ease lasting 2.5 times scaleDuration.
			_bgBanner.transform.localScale = new Vector3(1, 0, 1);
			_bgBanner.transform.DOScale(1, scaleDuration * 2.5f).SetEase(Ease.OutBack).SetDelay(delay);

			// Hide shrinks the panel to scale 0, so the scale is reset here and ExpandScroll does
			// the reveal.
			_infoPanel.GetComponent<CanvasGroup>().alpha = 0;
			_infoPanel.transform.localScale = Vector3.one;
			
			_infoPanel.ExpandScroll(scaleDuration, delay);

			_coinSparklePartile.Play(true);
		}

		public void Hide(float duration)
		{
			_coinSparklePartile.Stop(true);
			// Sends the badge back to the world position and scale captured in the last Show.
			_badgeImage.rectTransform.DOMove(_targetPos, duration).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);
			_badgeImage.rectTransform.DOScale(_targetScale, duration).SetEase(Ease.OutSine).OnComplete(() =>
			{
				_infoConfig.targetDisplayTransform.GetComponent<CanvasGroup>().alpha = 1;
			});

			_titleBanner.FadeOut(duration * 0.5f);
			_titleBanner.transform.DOScale(0, duration).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.Medium);
			_scoreBanner.FadeOut(duration * 0.5f);
			_scoreBanner.transform.DOScale(0, duration).SetEase(Ease.OutSine);

			_countContainer.DOFade(0, duration * 0.5f);
			_countContainer.transform.DOScale(0, duration).SetEase(Ease.OutSine);

			_bgBanner.DOFade(0, duration * 0.5f);
			_bgBanner.transform.DOScale(new Vector3(1, 0, 1), duration).SetEase(Ease.OutSine);

			_infoPanel.ContractScroll(duration * 0.5f);
			// Shrinks the panel after a 0.1 s delay while its scroll contracts.
			_infoPanel.transform.DOScale(0, duration * 0.5f).SetDelay(0.1f);
		}

		public void OnLanguageChanged()
		{
			if (_infoConfig == null)
			{
				return;
			}
			_titleBanner.SetText(_achievementService.GetLocalisedName(_infoConfig.accolade.achievementID));
			_infoLabel.text = _achievementService.GetLocalisedDescription(_infoConfig.accolade.achievementID);
			_scoreInfoLabel.text = _infoConfig.accolade.GetScoreInfoString(_localisation);

			// The font stylers are optional on each label and are refreshed after the new text is
			// set.
			LLFontStyler fontStyler = _infoLabel.gameObject.GetComponent<LLFontStyler>();
			if (fontStyler != null)
			{
				fontStyler.UpdateStyle();
			}
			LLFontStyler txtStyler = _scoreInfoLabel.gameObject.GetComponent<LLFontStyler>();
			if (txtStyler != null)
			{
				txtStyler.UpdateStyle();
			}
		}
	}
}
