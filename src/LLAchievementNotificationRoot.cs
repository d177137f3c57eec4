/*
 * Shows a popup for an earned accolade: UpdateDisplayedAchievement fills in the icon, localised
 * title and last score, TransitionIn animates the dialog into view and TransitionOut slides it
 * away. These three methods override AchievementNotificationRoot. While the popup is hidden, the
 * dialog's parent object and the Camera on this object are both switched off. TransitionIn turns
 * them on and TransitionOut's completion callback turns them off again. Awake records the dialog's
 * anchored position so that each TransitionIn can undo the upward slide of the previous
 * TransitionOut.
 */
using System.Collections.Generic;
using DG.Tweening;
using Game.Achievements;
using Game.Localisation;
using Shared.Scripts.UI;
using Shared.Scripts.Audio;
using Shared.Scripts;
using Shared.Scripts.Achievements;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LLAchievementNotificationRoot : AchievementNotificationRoot
{
	#region Design Elements
	[SerializeField, Required] private Image _achievementIcon;
	[SerializeField, Required] private UIBanner _achievementTitle; 
	[SerializeField, Required] private UIBanner _achievementScore; 
	[SerializeField, Required] private CanvasGroup _dialog; 
	[SerializeField, Required] private CanvasGroup _bgBanner;
	[SerializeField, Required] private ParticleSystem _sparkleParticle;
	[SerializeField, Required] private LLFontStyler _achievementTitleStyler;
	#endregion
	
	private RectTransform _dialogTransform;
	/// <summary>
	/// Anchored position at Awake time; TransitionOut moves the dialog up by its own height, so
	/// TransitionIn restores this before animating.
	/// </summary>
	private Vector3 _originPos;

	public LLAchievementNotificationRoot()
	{
		_displayTime = 2f;
	}

	public void Awake()
	{
		_dialogTransform = _dialog.transform as RectTransform;
		_originPos = _dialogTransform.anchoredPosition;

		// Starts hidden with nothing rendering, the same state TransitionOut's completion callback
		// returns to.
		_dialogTransform.parent.gameObject.SetActive(false);
		GetComponent<Camera>().enabled = false;
	}

	public void Start()
	{
		List<LLFontStyler> stylers = new List<LLFontStyler>();
		// The true argument includes inactive children, so stylers under the parent that Awake
		// deactivated are still found and styled.
		GetComponentsInChildren(true, stylers);

		foreach(LLFontStyler styler in stylers)
		{
			styler.UpdateStyle();
		}
	}

	protected override void UpdateDisplayedAchievement(Achievement achievement)
	{
		_achievementIcon.sprite = achievement.Icon;
		_achievementTitle.SetText(_achievements.GetLocalisedName(achievement.achievementID));
		//repositioning of the banner ribbon based on the character count of the achievement
		_achievementTitleStyler.UpdateStyle();
		// Every achievement shown here must be an LLAccolade; any other type makes this cast throw
		// InvalidCastException.
		LLAccolade accolade = (LLAccolade)achievement;
		_achievementScore.SetText(accolade.RepeatableData.lastScore.ToString());
	}

	protected override void TransitionIn()
	{
		GetComponent<Camera>().enabled = true;
		_dialogTransform.parent.gameObject.SetActive(true);

		_dialogTransform.localScale = Vector3.one;
		_dialogTransform.anchoredPosition = _originPos;

		// Stops tweens targeting _dialog, such as TransitionOut's fade, so they cannot fight the
		// fade-in started below.
		_dialog.DOKill();

		_achievementIcon.DOKill();
		_achievementTitle.DOKill();
		_achievementScore.DOKill();

		float transitionTime = 0.8f;

		_dialog.alpha = 0f;
		_dialog.DOFade(1f, 0.3f);

		_achievementTitle.transform.localScale = Vector3.zero;
		_achievementTitle.transform.DOScale(1f, transitionTime).SetEase(Ease.OutBack);

		_bgBanner.alpha = 0f;
		_bgBanner.DOFade(1f, 0.2f);
		
		// Y scale starts at 0 so the banner unfolds vertically, over 0.8 × 1.5 = 1.2 seconds.
		_bgBanner.transform.localScale = new Vector3(1f, 0f, 1f);
		_bgBanner.transform.DOScale(1f, transitionTime * 1.5f).SetEase(Ease.OutBack);

		_achievementIcon.transform.localScale = Vector3.zero;
		_achievementIcon.transform.DOScale(1f, transitionTime).SetEase(Ease.OutBack).SetDelay(0.05f);
		// The icon starts turned 180° and rotates a further 180° to face front again, with elastic
		// overshoot. It is staggered 0.05 s after the title and 0.05 s before the score.
		_achievementIcon.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
		_achievementIcon.transform.DOBlendableLocalRotateBy(new Vector3(0f, 180f, 0f), transitionTime * 1.5f).SetEase(Ease.OutElastic).SetDelay(0.05f);

		_achievementScore.transform.localScale = Vector3.zero;
		_achievementScore.transform.DOScale(1f, transitionTime).SetEase(Ease.OutBack).SetDelay(0.1f);

		_sparkleParticle.Play();
	}

	protected override void TransitionOut(System.Action onComplete)
	{
		_sparkleParticle.Stop();

		_dialog.DOKill();

		_achievementIcon.DOKill();
		_achievementTitle.DOKill();
		_achievementScore.DOKill();

		_dialog.DOFade(0f, 0.4f);
		// Slides up by the dialog's own height while fading over 0.4 s. The caller's onComplete
		// runs only after the dialog is hidden and the camera is disabled.
		_dialogTransform.DOAnchorPosY(_dialogTransform.rect.height, 0.4f).OnComplete(() => {
			
			_dialogTransform.parent.gameObject.SetActive(false);
			GetComponent<Camera>().enabled = false;
			onComplete.Invoke();
		});
	}
}
