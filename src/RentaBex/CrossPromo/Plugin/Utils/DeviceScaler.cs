/*
 * Fits the cross-promo canvas and grid to the device's orientation and physical screen size. Start
 * caches the parent CrossPromoView, the sibling CanvasScaler and the popup's initial size. It
 * computes the screen diagonal in inches once, applies the current orientation and starts a
 * coroutine that polls orientation every 0.1 seconds. UpdateRotation sets the scaler's reference
 * resolution, match mode and column count, then raises DeviceOrientationChangedEvent for
 * listeners.
 */
using RentaBex.Common.Plugin.Utils;
using RentaBex.CrossPromo.Plugin.UI;
using RentaBex.CrossPromo.Plugin.View;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.CrossPromo.Plugin.Utils {
	[RequireComponent(typeof(CanvasScaler))]
	public class DeviceScaler : MonoBehaviour {
		public MoreGamesPopup MoreGamesPopup;

		public event Action DeviceOrientationChangedEvent;

		/// <summary>
		/// Diagonal in inches; stays 0 when no DPI is reported, which makes IsTablet false.
		/// </summary>
		private float _screenSize;
		private bool _isAlreadyResized;
		private CrossPromoView _crossPromoView;
		private CanvasScaler _canvasScaler;
		private Vector2 _initialSize;
		/// <summary>
		/// Starting at AutoRotation makes the first poll differ from a concrete orientation, so
		/// layout is applied again once polling begins.
		/// </summary>
		private ScreenOrientation _previousOrientation = ScreenOrientation.AutoRotation;

		void Start() {
			_crossPromoView = GetComponentInParent<CrossPromoView>();
			_canvasScaler = GetComponent<CanvasScaler>();
			_initialSize = MoreGamesPopup.uiMoreGamesPopup.RectTransform.sizeDelta;

			if (!_isAlreadyResized) {
				_isAlreadyResized = true;
				if (Screen.dpi > 0) {
					// Example: 1080x1920 at 480 dpi gives 2.25 by 4 inches, so the diagonal is
					// about 4.59 inches.
					var x = Screen.width / Screen.dpi;
					var y = Screen.height / Screen.dpi;
					_screenSize = (float)Math.Sqrt(x * x + y * y);

					AsmoLogger.Info("devicescaler", $"Screen diagonal size : {_screenSize}");
				} else {
					AsmoLogger.Warning("devicescaler", "No DPI detected");
				}
			}

			UpdateRotation(Screen.orientation);
			StartCoroutine(CheckScreenRotation());
		}

		protected IEnumerator CheckScreenRotation() {
			while (true) {
				var currentOrientation = Screen.orientation;
				// Orientations other than the four concrete ones are stored as previous but leave
				// the layout unchanged.
				if (currentOrientation != _previousOrientation) {
					_previousOrientation = currentOrientation;
					if (currentOrientation == ScreenOrientation.LandscapeLeft ||
						currentOrientation == ScreenOrientation.LandscapeRight ||
						currentOrientation == ScreenOrientation.Portrait ||
						currentOrientation == ScreenOrientation.PortraitUpsideDown) {
						UpdateRotation(currentOrientation);
					}
				}

				yield return new WaitForSeconds(0.1f);
			}
		}

		private void UpdateRotation(ScreenOrientation screenOrientation) {
			var raiseEvent = false;
			var useAutorotationHints = false;
			var isAutoRotation = false;
			// Both flags are false, so the auto-rotation terms add nothing and only the explicit
			// orientation picks a branch.
			var isPortrait = screenOrientation == ScreenOrientation.Portrait ||
				screenOrientation == ScreenOrientation.PortraitUpsideDown ||
				isAutoRotation && !useAutorotationHints;

			if (isPortrait) {
				AsmoLogger.Info("devicescaler.rotation", "Set rotation to Portrait");
				raiseEvent = true;
				_crossPromoView.NbColumns = 3;
				// A value of 0 scales by width, so a reference width of the popup's initial width
				// plus 40 maps to the screen width.
				_canvasScaler.matchWidthOrHeight = 0;
				_canvasScaler.referenceResolution = new Vector2(_initialSize.x + 40, 600);
			} else if (screenOrientation == ScreenOrientation.LandscapeLeft ||
				screenOrientation == ScreenOrientation.LandscapeRight ||
				isAutoRotation && useAutorotationHints) {
				AsmoLogger.Info("devicescaler.rotation", "Set rotation to Landscape");
				raiseEvent = true;
				// Four columns only on handhelds whose diagonal exceeds 6 inches.
				_crossPromoView.NbColumns = IsTablet() ? 4 : 3;
				if (IsDesktop()) {
					_canvasScaler.referenceResolution = new Vector2(1280, 720);
				} else {
					_canvasScaler.referenceResolution = new Vector2(800, 600);
				}
				// A value of 1 scales by height in landscape.
				_canvasScaler.matchWidthOrHeight = 1;
			}

			// The event fires only when a branch ran.
			if (raiseEvent && DeviceOrientationChangedEvent != null) {
				DeviceOrientationChangedEvent();
			}
		}

		private bool IsTablet() {
			return SystemInfo.deviceType == DeviceType.Handheld && _screenSize > 6.0;
		}

		private bool IsDesktop() {
			return SystemInfo.deviceType == DeviceType.Desktop;
		}
	}
}
