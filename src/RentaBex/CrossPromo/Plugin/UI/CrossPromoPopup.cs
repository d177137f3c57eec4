/*
 * Base popup for the cross-promo view. It finds its CrossPromoView parent on Awake, shows the
 * view's background when it opens and, on Close, reports the title screen to analytics, clears the
 * view's previous popup and hides the background before hiding itself.
 */
using RentaBex.CrossPromo.Plugin.Utils;
using RentaBex.CrossPromo.Plugin.Manager;
using RentaBex.Common.Plugin.UI;
using BestHTTP.Extensions;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using RentaBex.CrossPromo.Plugin.View;

using Zenject;

namespace RentaBex.CrossPromo.Plugin.UI
{
    public class CrossPromoPopup : Popup
    {
        [Inject]
        protected AnalyticsManager _analytics;

        [Header("Analytics")]
        public string PopupName;

        protected CrossPromoView _crossPromoView;

        private void Awake()
        {
            // Awake runs before Show or Close, so both can rely on this lookup when the popup sits
            // under a CrossPromoView.
            _crossPromoView = GetComponentInParent<CrossPromoView>();
        }

        #region Visibility

        public override void Show()
        {
			base.Show();
			_crossPromoView.ShowBackground();
        }

        public virtual void Close(string navigationActionName)
        {
            // The given action name is recorded as the navigation back to the title screen.
            _analytics.SetCurrentScreen(CalmeFenGlobalSettings.AnalyticsTitleScreenName, navigationActionName, null);
            _crossPromoView.EmptyPreviousPopup();
            _crossPromoView.HideBackground();

            base.Hide();
        }
        #endregion
    }
}
