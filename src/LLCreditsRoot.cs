/*
 * Credits panel that starts hidden and transparent, fades in over 0.5 s on Show and out over 0.3 s
 * on Hide, and keeps Hide on the back-button stack while it is visible.
 */
using DG.Tweening;
using Shared.Scripts;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

public class LLCreditsRoot : SceneRoot {

	[SerializeField]  [Required] private CanvasGroup _rootFade;

	[Inject] protected BackButtonManager _backButtonManager;

	public void Awake () {
		_rootFade.alpha = 0;
		gameObject.SetActive(false);
	}

	public void Show () {
		_backButtonManager.Push(Hide);

		gameObject.SetActive(true);
		// Stops any running fade without jumping it to its end, so a fade that reverses partway
		// starts from the current alpha.
		_rootFade.DOKill(false);
		_rootFade.DOFade(1, .5f).SetEase(Ease.OutSine);
	}

	public void Hide () {
		_backButtonManager.Pop(Hide, false);

		_rootFade.DOKill(false);
		_rootFade.DOFade(0, .3f).SetEase(Ease.OutSine).OnComplete(() => {
				gameObject.SetActive(false);
			});
	}
}
