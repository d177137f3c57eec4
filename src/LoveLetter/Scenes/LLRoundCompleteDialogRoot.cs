/*
 * Round-winner banner sequence played as coroutines. ShowDialog raises the frame-rate priority,
 * colours the banner in the winner's player colour, and scales it in at screen centre while eight
 * corner decorations swing in. It holds for 2 s, then shrinks the banner to the top of the screen
 * and swings most decorations back out. Hide later removes the banner, its bottom decorations and
 * the overlay. Both decoration overloads set only the z rotation.
 */
using System.Collections;
using DG.Tweening;
using Shared.Scripts;
using Shared.Scripts.Services;
using Shared.Scripts.UI;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace LoveLetter.Scenes {
	public class LLRoundCompleteDialogRoot : SceneRoot {
		[Inject] protected FrameRateService _fpsService;

		[SerializeField] [Required] protected SpriteCollection _playerSprites;
		[Space][SerializeField] [Required] protected CanvasGroup _bgFade;
		[SerializeField] [Required] protected RectTransform _bannerContainer;
		[SerializeField] [Required] protected CanvasGroup _bannerFade;
		[SerializeField] [Required] protected Image[] _bannerParts;

		[Header("Decoration")]
		[SerializeField] [Required] protected RectTransform _decorationTL;
		[SerializeField] [Required] protected RectTransform _decorationTL2;
		[SerializeField] [Required] protected RectTransform _decorationTR;
		[SerializeField] [Required] protected RectTransform _decorationTR2;
		[SerializeField] [Required] protected RectTransform _decorationBL;
		[SerializeField] [Required] protected RectTransform _decorationBR;
		[SerializeField] [Required] protected RectTransform _decorationTML;
		[SerializeField] [Required] protected RectTransform _decorationTMR;
		[SerializeField] protected AnimationCurve _decorationAnimCurve;

		[Space]
		[SerializeField] protected Vector2 _anchorStart = new Vector2(.5f, .5f);
		[SerializeField] protected Vector2 _anchorEnd = new Vector2(.5f, 1.0f);
		[SerializeField] protected Vector2 _posStart = new Vector2(0, 35f);
		[SerializeField] protected Vector2 _posEnd = new Vector2(0f, -34.2f);

		/// <summary>
		/// Starts inactive; ShowDialog activates the object when a round ends.
		/// </summary>
		protected override void Go() {
			gameObject.SetActive(false);
		}

		public virtual IEnumerator ShowDialog ( int _winningPlayerIdx ) {
			// Paired with the PopObject at the end of ShowDialog; the priority stays raised only
			// while the sequence runs.
			_fpsService.PushObject(this, FrameRatePriority.High);

			foreach (Image part in _bannerParts) {
				part.color = _playerSprites.GetPlayerColourFromIndex(_winningPlayerIdx);
			}

			float inAnimTime = .7f;

			gameObject.SetActive(true);
			_bannerContainer.localScale = Vector3.one;

			_bannerContainer.anchoredPosition = _posStart;
			_bannerContainer.anchorMin = _anchorStart;
			_bannerContainer.anchorMax = _anchorStart;

			_bgFade.alpha = 0;
			_bgFade.DOFade(1, inAnimTime);

			_bannerFade.alpha = 0;
			_bannerFade.DOFade(1, inAnimTime / 2);
			// The scale is reset to one above and zeroed here before the 0.7 s scale-in tween.
			_bannerContainer.localScale = Vector3.zero;

			_bannerContainer.DOScale(1, inAnimTime).SetEase(Ease.OutSine);

			// Decorations take 0.98 s (0.7 × 1.4), longer than the banner. For example, TR turns
			// from 75° to 0° after a 0.2 s delay.
			float decorationAnimTime = inAnimTime * 1.4f;
			AnimateDecoration(_decorationTR, 75f, 0f, decorationAnimTime, .2f);
			AnimateDecoration(_decorationTL, -75f, 0f, decorationAnimTime, .2f);

			// The second top pair settles at ±52° rather than 0°.
			AnimateDecoration(_decorationTR2, 80f, -52f, decorationAnimTime, .1f);
			AnimateDecoration(_decorationTL2, -80f, 52f, decorationAnimTime, .1f);

			AnimateDecoration(_decorationBR, 43f, 0f, decorationAnimTime, .2f);
			AnimateDecoration(_decorationBL, -43f, 0f, decorationAnimTime, .2f);

			AnimateDecoration(_decorationTMR, 30f, 0f, decorationAnimTime, .3f);
			AnimateDecoration(_decorationTML, -30f, 0f, decorationAnimTime, .3f);

			// The banner stays centred for 2.0 s (0.7 s intro plus 1.3 s hold).
			yield return new WaitForSeconds(inAnimTime + 1.3f);

			float outAnimTime = .8f;
			_bannerContainer.MoveElementByAnchors(_anchorEnd, _posEnd, outAnimTime, Ease.OutSine);
			_bannerContainer.DOScale(.63f, outAnimTime).SetEase(Ease.OutSine);
			_bgFade.DOFade(0, .2f);

			float decorationOutTime = outAnimTime * .9f;
			// Swings from the current angle back to the start angles over 0.72 s (0.8 × 0.9). The
			// bottom pair stays at 0° until Hide, and the coroutine ends without waiting for these
			// tweens.
			AnimateDecoration(_decorationTR, 75f, decorationOutTime, 0f);
			AnimateDecoration(_decorationTL, -75f, decorationOutTime, 0f);
			AnimateDecoration(_decorationTR2, 80f, decorationOutTime, 0f);
			AnimateDecoration(_decorationTL2, -80f, decorationOutTime, 0f);
			AnimateDecoration(_decorationTMR, 30f, decorationOutTime, 0f);
			AnimateDecoration(_decorationTML, -30f, decorationOutTime, 0f);

			_fpsService.PopObject(this);
		}

		public virtual IEnumerator Hide () {
			float outAnimTime = .5f;
			_bgFade.DOFade(0, outAnimTime);
			// The banner fade starts after a 0.4 s delay and lasts 0.4 s.
			_bannerFade.DOFade(0, outAnimTime * .8f).SetDelay(outAnimTime * .8f);

			// Standalone builds move the banner to the top-centre anchor. Other platforms slide it
			// up by its own height, with high frame-rate priority during the tween.
			if (CalmeFenGlobalSettings.platformInfo.isStandalone) {
				Vector2 animEndPos = new Vector2(.5f, 1);
				_bannerContainer.MoveElementByAnchors(animEndPos, _posEnd, outAnimTime, Ease.InSine);
			} else {
				_bannerContainer.DOAnchorPosY(_bannerContainer.anchoredPosition.y + _bannerContainer.rect.size.y, outAnimTime, false)
					.SetEase(Ease.InSine)
					.SetFrameRatePriority(_fpsService, FrameRatePriority.High);
			}

			AnimateDecoration(_decorationBR, 43f, outAnimTime, 0f);
			AnimateDecoration(_decorationBL, -43f, outAnimTime, 0f);

			yield return new WaitForSeconds(outAnimTime);

			gameObject.SetActive(false);
		}

		/// <summary>
		/// Snaps z to zStart while keeping x and y, then tweens to (0, 0, zEnd) along the shortest
		/// path, using the serialized curve and the optional delay.
		/// </summary>
		protected virtual void AnimateDecoration ( RectTransform element, float zStart, float zEnd, float duration, float delay = 0f ) {
			element.localEulerAngles = new Vector3(element.localEulerAngles.x, element.localEulerAngles.y, zStart);
			element.DORotate(new Vector3(0, 0, zEnd), duration, RotateMode.Fast).SetEase(_decorationAnimCurve).SetDelay(delay);
		}

		/// <summary>
		/// Starts from the element's current z angle, so the swing continues from wherever the last
		/// tween left it.
		/// </summary>
		protected virtual void AnimateDecoration ( RectTransform element, float zEnd, float duration, float delay = 0f ) {
			AnimateDecoration(element, element.localEulerAngles.z, zEnd, duration, delay);
		}
	}
}
