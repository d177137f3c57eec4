/*
 * Coordinates the cross-promo UI: it holds serialized references to the banner, popups, canvas and
 * dimmers, switches between popups and reports screen changes to an injected analytics manager.
 * _previousPopup records the last list popup (more games or interstitial). The details popup hides
 * it, ShowPreviousPopup restores it, and EmptyPreviousPopup clears it along with the analytics
 * context. There are two dimmers. The message popup fades BackgroundContainer's color with eased
 * coroutines, while Background is cross-faded and deactivated after its fade.
 */
using RentaBex.Common.Plugin.Utils;
using RentaBex.CrossPromo.Plugin.Domain.Data;
using RentaBex.CrossPromo.Plugin.Manager;
using RentaBex.CrossPromo.Plugin.UI;
using TorsaNix.RestApi;
using TorsaNix.Utils;
using Assets.Plugins.RentaBex.CrossPromo.Code.UI;
using System;
using UnityEngine;
using Zenject;

namespace RentaBex.CrossPromo.Plugin.View {
	public class CrossPromoView : MonoBehaviour {

        /// <summary>
        /// Supplied by Zenject; the show methods assume injection has already happened.
        /// </summary>
        [Inject]
        AnalyticsManager _analytics = null;

        [Serializable]
		public class UI {
			public Banner BannerImage;
			public MoreGamesPopup MoreGamesPopup;
			public GameDetailsPopup GameDetailsPopup;
			public InterstitialPopup InterstitialPopup;
			public MessagePopup MessagePopup;
			public Canvas Canvas;
			public UnityEngine.UI.CanvasScaler CanvasScaler;
			public UnityEngine.UI.Image Background;
			public UnityEngine.UI.Image BackgroundContainer;
		}

		public UI ui;
		public CrossPromoSkin Skin;
        [HideInInspector]
        public int NbColumns = 3;

		[Header("Background")]
		public float ModalBackgroundAlpha = 0.6f;
		public float ModalBackgroundAnimationDuration = 0.2f;

        private const string ContextCrossPromoInterstitial = "crosspromo_interstitial";
        private const string ContextCrossPromoMoreGames = "crosspromo_more_games";
        private CrossPromoPopup _previousPopup;

        private float _animDuration = 0.25f;
        private Easer _ease = Ease.CubeInOut;

        public void RefreshSkin() {
			ui.MoreGamesPopup.RefreshSkin(Skin);
		}

		public void ToggleHorizontalBanner() {
			// A visible banner is hidden. Otherwise the banner is loaded from cache and
			// initialised on success, or hidden on failure.
			if (ui.BannerImage.IsVisible())
				ui.BannerImage.Hide();
			else {
				CrossPromoCacheManager.LoadBanner((product) => {
					ui.BannerImage.Init(product, this);
				},
				() => ui.BannerImage.Hide());
			}
		}

		public void ShowMoreGamesPopup() {
			ui.MoreGamesPopup.Show();
            _previousPopup = ui.MoreGamesPopup;
            _analytics.Context = ContextCrossPromoMoreGames;
            _analytics.SetCurrentScreen(ui.MoreGamesPopup.PopupName, "click_show_more_games");
		}

		public void ShowInterstitialPopup() {
			// The popup, the previous-popup record and the analytics context all change only
			// inside the callback given to WebChecker.WebRequest.
			StartCoroutine(WebChecker.WebRequest(() => {
				ui.InterstitialPopup.Show();
                _previousPopup = ui.InterstitialPopup;
                _analytics.Context = ContextCrossPromoInterstitial;
                _analytics.SetCurrentScreen(ui.InterstitialPopup.PopupName, "click_show_interstitial");
            }, null, "https://www.webcheck.example"));
		}

		public void ShowGameDetailsPopup(ShowcaseProduct product, string navigationAction) {
            // Analytics is logged before the list popup is hidden. _previousPopup is kept so the
            // back action can return to it.
            _analytics.SetCurrentScreen(ui.GameDetailsPopup.PopupName, navigationAction, product);
            if (_previousPopup != null) {
                _previousPopup.Hide();
            }
			ui.GameDetailsPopup.Show(product);
		}

		public void ShowMessagePopup(String message) {
			ui.MessagePopup.Show (message);

			// Input is blocked before the fade starts, so the area behind the message can't be
			// clicked while the overlay darkens from 0 to 0.75 alpha over 0.25 s.
			ui.BackgroundContainer.raycastTarget = true;
			StartCoroutine (Easing.EaseFromTo (0.00f, 0.75f, _animDuration, _ease,(value) => {
				ui.BackgroundContainer.color = new Color (0, 0, 0, value);
			}));
		}

		public void HideMessagePopup() {
			ui.MessagePopup.Close (String.Empty);

			StartCoroutine (Easing.EaseFromTo (0.75f, 0.00f, _animDuration, _ease,(value) => {
				ui.BackgroundContainer.color = new Color (0, 0, 0, value);
				// This runs on every eased step, so input passes through as soon as the fade-out
				// begins, while the overlay is still visible.
				ui.BackgroundContainer.raycastTarget = false;
			}));
		}

		public void ShowPreviousPopup(ShowcaseProduct fromProduct) {
            if (_previousPopup != null) {
                // With no recorded popup, nothing is shown or logged.
                _analytics.SetCurrentScreen(_previousPopup.PopupName, "click_back", fromProduct);
                _previousPopup.Show();
            }
		}

		public void EmptyPreviousPopup() {
            // Display time is tracked only for an interstitial, before its reference is dropped.
            var interstitial = _previousPopup as InterstitialPopup;
            if (interstitial != null) {
                interstitial.TrackAdDisplayTime();
			}
			_previousPopup = null;
            _analytics.Context = null;
        }

		public bool ExistPreviousPopup() {
			return _previousPopup != null;
		}

		public bool IsPreviousPopup(CrossPromoPopup popup) {
			return _previousPopup == popup;
		}

		public void ShowBackground() {
			// If the background is already active, nothing happens, so repeated calls don't
			// restart the fade.
			if (!ui.Background.gameObject.activeInHierarchy) {
				// Alpha is zeroed before activation so the fade starts from transparent instead of
				// flashing at full opacity.
				ui.Background.canvasRenderer.SetAlpha(0f);
				ui.Background.gameObject.SetActive(true);
				ui.Background.CrossFadeAlpha(ModalBackgroundAlpha, ModalBackgroundAnimationDuration, true);
			}
		}

		public void HideBackground() {
			if (ui.Background.gameObject.activeInHierarchy) {
				ui.Background.CrossFadeAlpha(0f, ModalBackgroundAnimationDuration, true);
				// Invoke finds the method by name after the fade duration, so renaming
				// DeactivateBackground breaks deactivation.
				Invoke("DeactivateBackground", ModalBackgroundAnimationDuration);
			}
		}

		private void DeactivateBackground() {
			ui.Background.gameObject.SetActive(false);
		}
	}
}
