/*
 * Spins the loading icon in endless full turns from Start; Hide kills the tween, which leaves the
 * icon at its current angle.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Shared.Scripts.NordadexSSO
{
	public class SSOLoadingOverlay : MonoBehaviour
	{
		[SerializeField, Required]
		private Transform loadingIcon;

		public void Start()
		{
			Show();
		}

		public void Show()
		{
			loadingIcon.DOLocalRotate(new Vector3(0, 0, -360), 0.5f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
		}

		public void Hide()
		{
			loadingIcon.DOKill();
		}
	}
}
