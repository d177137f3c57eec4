/*
 * Shows a cross-promo banner image anchored at the top or bottom centre of the screen. Init stores
 * the product and view, hides the image and starts a coroutine that loads the banner picture,
 * falling back to a bundled default texture on failure. Either way, the time it was shown is
 * recorded. Start lays out the banner and re-runs the layout whenever the parent DeviceScaler
 * reports an orientation change; OnDestroy unsubscribes. Hide reports how long the banner was
 * shown to analytics.
 */
using System;
using RentaBex.CrossPromo.Plugin.Domain;
using RentaBex.CrossPromo.Plugin.Manager;
using RentaBex.CrossPromo.Plugin.Utils;
using RentaBex.CrossPromo.Plugin.View;
using TorsaNix.RestApi;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Plugins.RentaBex.CrossPromo.Code.UI
{
    public class Banner : MonoBehaviour
    {
        /// <summary>
        /// Filled by Zenject injection; only Hide uses it.
        /// </summary>
        [Inject]
        private AnalyticsManager _analytics;

        [Serializable]
        public class UI
        {
            public RectTransform RectTransform;
            public RawImage Image;
        }
        public UI ui;
        public BannerPosition Position;


        /// <summary>
        /// Set by Init; Banner_Clicked needs both this and _crossPromoView.
        /// </summary>
        ShowcaseProduct _product;

        private CrossPromoView _crossPromoView;

        /// <summary>
        /// Set when the downloaded picture or the default fallback is shown; float.MinValue
        /// before.
        /// </summary>
        float _displayTime = float.MinValue;

        private DeviceScaler _deviceScaler;

        void Start()
        {
            RefreshBanner();
            // The first layout runs before the scaler is found, and it uses a scale ratio of 1 if
            // Init has not yet set the view.
            _deviceScaler = GetComponentInParent<DeviceScaler>();
            _deviceScaler.DeviceOrientationChangedEvent += RefreshBanner;
        }

        /// <summary>
        /// Removes the handler Start added, so a scaler that outlives the banner stops calling it.
        /// </summary>
        void OnDestroy()
        {
            if (_deviceScaler != null)
            {
                _deviceScaler.DeviceOrientationChangedEvent -= RefreshBanner;
            }
        }

        /// <summary>
        /// Initializes the banner with the data from the provided game.
        /// </summary>
        /// <param name="product">Product.</param>
        /// <param name="view">View.</param>
        public void Init(ShowcaseProduct product,CrossPromoView view)
        {
            _crossPromoView = view;
            _product = product;

            ui.Image.gameObject.SetActive(false);
			
			 // The callback only updates the texture and the timestamp.
			 StartCoroutine (CrossPromoCacheManager.LoadBannerImage (product, ui.Image, (bool success) => {
                 if (success == true)
                 {
                     _displayTime = Time.unscaledTime;
                 }
                 else
                 {
                     // Load failed: show the DefaultBanner texture from Resources.
                     ui.Image.texture =  Resources.Load(string.Format("DefaultTextures/{0}", ("DefaultBanner"))) as Texture2D;
                     _displayTime = Time.unscaledTime;
                 }
             }));
        }

        public void RefreshBanner()
        {
            // Converts screen pixels to canvas units, e.g. reference height 960 on a
            // 1920-pixel-high screen gives 0.5.
            float canvasScaleRatio = _crossPromoView == null ? 1f : _crossPromoView.ui.CanvasScaler.referenceResolution.y / Screen.height;
            // The banner is always 5:1 and sized from the long screen side, e.g. 1080x1920 gives
            // 240x1200 before scaling, 120x600 at ratio 0.5.
            float height = Mathf.Max(Screen.width, Screen.height) / 8.0f;
            float width = 5 * height;
            ui.Image.rectTransform.sizeDelta = new Vector2(width, height) * canvasScaleRatio;

            if (Position == BannerPosition.top)
            {
                ui.RectTransform.anchorMin = new Vector2(0.5f, 1f);
                ui.RectTransform.anchorMax = new Vector2(0.5f, 1f);
                ui.RectTransform.pivot = new Vector2(0.5f, 1f);
            }
            else
            {
                ui.RectTransform.anchorMin = new Vector2(0.5f, 0f);
                ui.RectTransform.anchorMax = new Vector2(0.5f, 0f);
                ui.RectTransform.pivot = new Vector2(0.5f, 0f);
            }

            // Copying the container's anchors and pivot keeps the image pinned to the same edge as
            // its container.
            ui.Image.rectTransform.anchorMin = ui.RectTransform.anchorMin;
            ui.Image.rectTransform.anchorMax = ui.RectTransform.anchorMax;
            ui.Image.rectTransform.pivot = ui.RectTransform.pivot;
        }


        /// <summary>
        /// Hides the banner's image, and sends 
        /// a tracking event for the banner's display time.
        /// </summary>
        public void Hide()
        {
            ui.Image.gameObject.SetActive(false);
            // Time since the picture appeared, rounded to milliseconds, e.g. 12.34567 becomes
            // 12.346.
            float displayDuration = (float)System.Math.Round(Time.unscaledTime - _displayTime, 3);
            _analytics.TrackAdDisplay(AnalyticsAdDisplayItem.AdTypes.Banner, false, false, displayDuration);


        }

        public bool IsVisible()
        {
            // Also false when any parent object is inactive.
            return ui.Image.gameObject.activeInHierarchy;
        }


        public void Banner_Clicked()
        {
            // Opens the details popup for the stored product, tagged with the "click_banner"
            // source.
            _crossPromoView.ShowGameDetailsPopup(_product, "click_banner");
        }
    }
}
