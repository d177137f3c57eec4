/*
 * Base for the SSO flow's dialogs. ShowDialog stores the shared context, fades the dialog in and
 * tells the director, then runs the subclass's DialogRoutine. It fades out afterwards and
 * deactivates the object when the fade ends.
 */
using System.Collections;
using Assets.Shared.Scripts.UI;
using DG.Tweening;
using Shared.Scripts.Services;
using Sirenix.OdinInspector;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Scripts.NordadexSSO
{
	public abstract class SSODialog : MonoBehaviour
	{
		[SerializeField, Required]
		private CanvasGroup _dialogFade;

		protected NordadexSSOUI.NordadexSSOContext _context;
		protected bool _completed;

		[Inject]
		private SceneDirector _director;

		public IEnumerator ShowDialog(NordadexSSOUI.NordadexSSOContext context)
		{
			_context = context;
			_completed = false;

			gameObject.SetActive(true);
			// A fade-out still running from the last close would deactivate the dialog shown now.
			_dialogFade.DOKill();
			_dialogFade.alpha = 0f;

			_dialogFade.DOFade(1f, 0.5f);

			_director.OnDialogShown(this);

			GetComponent<DialogScaler>().DoLayout();

			// The flow stays on this dialog until the subclass routine returns.
			yield return DialogRoutine();

			_dialogFade.DOFade(0f, 0.5f).OnComplete(() => gameObject.SetActive(false));

			_director.OnDialogHid(this, true);
		}

		protected abstract IEnumerator DialogRoutine();
	}
}
