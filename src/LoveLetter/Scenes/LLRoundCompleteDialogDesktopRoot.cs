namespace LoveLetter.Scenes
{
	using DG.Tweening;
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;
	using Zenject;
	using Shared.Scripts.Services;
	using LoveLetter.Scripts.Audio;

	/// <summary>
	/// A class that shows animated banners at the end of the game round on desktop.
	/// </summary>
	public class LLRoundCompleteDialogDesktopRoot : LLRoundCompleteDialogRoot
	{
		#region Internal

		/// <summary>
		/// Hides this object.
		/// </summary>
		protected override void Go()
		{
			this.gameObject.SetActive(false);
		}
		
		#endregion

		#region Public

		/// <summary>
		/// Triggers the banner animation and dialog close.
		/// </summary>
		/// <returns>The dialog display co-routine.</returns>
		/// <param name="_winningPlayerIdx">The player index whose banner colours to use.</param>
		public override IEnumerator ShowDialog(int _winningPlayerIdx)
		{
			// Raises the frame rate priority for the whole dialog; Hide pops it again, so every
			// ShowDialog must run through to Hide or the high priority stays pushed.
			_fpsService.PushObject(this, FrameRatePriority.High);

			foreach (Image part in _bannerParts)
			{
				// All banner parts take the winner's colour before the object becomes visible, so
				// the first frame never shows a stale colour.
				part.color = _playerSprites.GetPlayerColourFromIndex(_winningPlayerIdx);
			}

			float inAnimTime = 0.7f;

			gameObject.SetActive(true);
			// The position and anchors are reset on each show because Hide leaves the banner moved
			// up by its own height.
			_bannerContainer.localScale = Vector3.one;
			_bannerContainer.anchoredPosition = _posStart;
			_bannerContainer.anchorMin = _anchorStart;
			_bannerContainer.anchorMax = _anchorStart;

			_bgFade.alpha = 0f;
			_bgFade.DOFade(1f, inAnimTime);
			_bannerFade.alpha = 0f;
			_bannerFade.DOFade(1f, inAnimTime / 2f);

			// The scale is zeroed after the reset above so the scale tween always starts from
			// nothing, whatever state the last show left.
			_bannerContainer.localScale = Vector3.zero;
			_bannerContainer.DOScale(1f, inAnimTime).SetEase(Ease.OutSine);

			// Decorations swing for 1.4 times the banner time, so with 0.7 seconds each one
			// rotates for 0.98 seconds plus its delay.
			float decorationAnimTime = inAnimTime * 1.4f;

			// Each left and right pair mirrors its start angle so both sides swing in toward zero
			// together.
			AnimateDecoration(_decorationTR, 75f, 0f, decorationAnimTime, 0.2f);
			AnimateDecoration(_decorationTL, -75f, 0f, decorationAnimTime, 0.2f);

			AnimateDecoration(_decorationTR2, 80f, -52f, decorationAnimTime, 0.1f);
			AnimateDecoration(_decorationTL2, -80f, 52f, decorationAnimTime, 0.1f);

			AnimateDecoration(_decorationBR, 43f, 0f, decorationAnimTime, 0.2f);
			AnimateDecoration(_decorationBL, -43f, 0f, decorationAnimTime, 0.2f);


			AnimateDecoration(_decorationTMR, 30f, 0f, decorationAnimTime, 0.3f);
			AnimateDecoration(_decorationTML, -30f, 0f, decorationAnimTime, 0.3f);
			
			// The banner stays up for 0.7 + 1.3 = 2.0 seconds from the start before the hide
			// animation begins.
			yield return new WaitForSeconds(inAnimTime + 1.3f);
			
			yield return Hide();
		}

		/// <summary>
		/// Plays the dialog hide animation.
		/// </summary>
		/// <returns>The dialog hide co-routine.</returns>
		public override IEnumerator Hide()
		{
			float outAnimTime = 0.5f;

			_bgFade.DOFade(0f, outAnimTime);
			// The banner fade starts at 0.4 seconds and lasts 0.4 seconds, so it ends at 0.8
			// seconds, after the 0.5 second wait below has already deactivated the object.
			_bannerFade.DOFade(0f, outAnimTime * 0.8f).SetDelay(outAnimTime * 0.8f);
			_bannerContainer.DOAnchorPosY(_bannerContainer.anchoredPosition.y + _bannerContainer.rect.size.y, outAnimTime).SetEase(Ease.InSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High);

			// These overloads rotate from the current angle, so the decorations swing back out to
			// their mirrored angles without a jump.
			AnimateDecoration(_decorationTR, 75f, outAnimTime, 0f);
			AnimateDecoration(_decorationTL, -75f, outAnimTime, 0f);

			AnimateDecoration(_decorationTR2, 80f, outAnimTime, 0f);
			AnimateDecoration(_decorationTL2, -80f, outAnimTime, 0f);

			AnimateDecoration(_decorationTMR, 30f, outAnimTime, 0f);
			AnimateDecoration(_decorationTML, -30f, outAnimTime, 0f);
			
			AnimateDecoration(_decorationBR, 43f, outAnimTime, 0f);
			AnimateDecoration(_decorationBL, -43f, outAnimTime, 0f);

			yield return new WaitForSeconds(outAnimTime);

			// Pops the priority pushed in ShowDialog before the object is hidden.
			_fpsService.PopObject(this);

			gameObject.SetActive(false);
		}

		/// <summary>
		/// Sets the start angle of the passed decoration element and plays a rotation tween to the end angle.
		/// </summary>
		/// <param name="element">The decoration element.</param>
		/// <param name="zStart">The start angle of the decoration.</param>
		/// <param name="zEnd">The end angle of the decoration.</param>
		/// <param name="duration">The duration of the decoration animation.</param>
		/// <param name="delay">The delay of the decoration animation.</param>
		protected override void AnimateDecoration(RectTransform element, float zStart, float zEnd, float duration, float delay = 0.0f)
		{
			// Only z is overwritten; x and y keep their current values until the tween drives them
			// to 0.
			element.localEulerAngles = new Vector3(element.localEulerAngles.x, element.localEulerAngles.y, zStart);
			element.DORotate(new Vector3(0, 0, zEnd), duration).SetEase(_decorationAnimCurve).SetDelay(delay);
		}

		/// <summary>
		/// Plays a rotation tween on the passed decoration element from its current angle to the passed end angle.
		/// </summary>
		/// <param name="element">The decoration element.</param>
		/// <param name="zEnd">The end angle of the decoration.</param>
		/// <param name="duration">The duration of the decoration animation.</param>
		/// <param name="delay">The delay of the decoration animation.</param>
		protected override void AnimateDecoration(RectTransform element, float zEnd, float duration, float delay = 0.0f)
		{
			AnimateDecoration(element, element.localEulerAngles.z, zEnd, duration, delay);
		}

		#endregion

	}
}
