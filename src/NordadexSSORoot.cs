using Zenject;
using Shared.Scripts;
using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;
using Assets.Shared.Scripts.UI;
using Shared.Scripts.NordadexSSO;
using Shared.Scripts.Services;

public class NordadexSSORoot : SceneRoot
{
	[SerializeField, Required]
	NordadexSSOUI _ssoUI;

	[SerializeField, Required]
	CanvasGroup _backgroundFade;

	[SerializeField, Required]
	CanvasGroup _dialogFade;

	[Inject]
	BackButtonManager _backBtnMgr;
	
	[Inject]
	FrameRateService _fpsService;
	
	float _rotAmount = 80f;

	/// <summary>
	/// Hidden at startup; Show must activate it before any dialog runs.
	/// </summary>
	public void Awake()
	{
		_ssoUI.Init();

		gameObject.SetActive(false);
	}

	public void Show()
	{
		// Must come first: layout and the UI below need an active hierarchy.
		gameObject.SetActive(true);

		// Hide when pressing back/escape
		_backBtnMgr.Push(Hide);

		// Init dialog size and positions after ssoUI is active (because we can't trust Awake occurring after Show in Editor and we don't want ssoUI to self-init anyway in order to control sequence) 
		var dialogScalers = GetComponentsInChildren<DialogScaler>();
		foreach (DialogScaler dialogScaler in dialogScalers)
		{
			dialogScaler.DoLayout();
		}

		// Cancelling inside the SSO flow closes the whole overlay.
		_ssoUI.OnSSOCancelled = Hide;
		_ssoUI.Show();

		// Animation story
		//  - black overlay fade in
		//  - dialog fade in, scale up, rotate around Y axis into place

		// Tweens still running from a Hide would fade out and deactivate the overlay shown now.
		_backgroundFade.DOKill();
		_dialogFade.DOKill();
		_dialogFade.transform.DOKill();

		_backgroundFade.alpha = 0f;
		_dialogFade.alpha = 0f;

		_backgroundFade.DOFade(1f, 0.4f);
		_dialogFade.DOFade(1f, 0.1f);

		// Starts rotated -80° and at scale 0 so the blendable +80° rotation ends at 0°. Changing
		// _rotAmount between Show and Hide would leave a residual angle.
		_dialogFade.transform.localEulerAngles = new Vector3(0, -_rotAmount, 0);
		_dialogFade.transform.localScale = Vector3.zero;
		_dialogFade.transform.DOScale(1, 0.4f).SetEase(Ease.OutSine);
		_dialogFade.transform.DOBlendableLocalRotateBy(new Vector3(0, _rotAmount, 0), 0.4f)
			.SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High);

	}
	
	public void Hide()
	{
		_ssoUI.Hide();
		// Drops back-button entries pushed above Hide, then Hide itself, so Escape doesn't call it
		// again.
		_backBtnMgr.ClearUntil(Hide);
		_backBtnMgr.Pop(Hide, false);

		_backgroundFade.DOFade(0, 0.3f);
		_dialogFade.DOFade(0, 0.3f);
		_dialogFade.transform.DOBlendableLocalRotateBy(new Vector3(0, -_rotAmount, 0), 0.25f);
		// Deactivation waits for the scale tween to end; Show kills it if called during those
		// 0.3 s.
		_dialogFade.transform.DOScale(0, 0.3f).SetFrameRatePriority(_fpsService, FrameRatePriority.High)
			.OnComplete(() => { gameObject.SetActive(false); });
	}

	public bool IsShown()
	{
		return _ssoUI.gameObject.activeInHierarchy;
	}
}
