/*
 * Interstitial variant of the more-games popup that loads its products through LoadInterstitial
 * instead of LoadMoreGames and shows them with the inherited tile layout. OnEnable records a start
 * time only when this popup is not already the previous popup of the view, so coming back to it
 * keeps the original clock. Update counts the skip button down from that time, and
 * TrackAdDisplayTime reports the seconds elapsed since it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RentaBex.CrossPromo.Plugin.UI
{
    /// <summary>
    /// Manage the only Interstitial UI
    /// </summary>
    public class InterstitialPopup : MoreGamesPopup
    {
        [Serializable]
        public class UIInterstitial
        {
            public Button SkipButton;
            public TextMeshProUGUI TextSkipButton;
            public GameObject spinner;
        }

        [Header("User Interface (\"InterstitialPopup\")")]
        public UIInterstitial uiInterstitial;

        /// <summary>
        /// Time.time at the first enable, read by both the countdown in Update and
        /// TrackAdDisplayTime.
        /// </summary>
        private float _startTime = 0f;
        public int DelayBeforeSkip = 3;

        protected override void OnEnable() {
            base.OnEnable();
            if (_crossPromoView.IsPreviousPopup(this) == false) {
                //initial start
                _startTime = Time.time;
            }
        }

        void Update() {
            // The cast truncates toward zero. With DelayBeforeSkip 3 and 1.4 s elapsed, 1.6
            // becomes 1 and the label shows "Close (1)". The button unlocks as soon as more than
            // DelayBeforeSkip − 1 seconds have passed, not at exactly 3 s.
            int remaining = (int)(DelayBeforeSkip - (Time.time - _startTime));
            if (remaining > 0) {
                uiInterstitial.SkipButton.interactable = false;
                uiInterstitial.TextSkipButton.text = string.Format("Close ({0})", remaining);
            }
            else {
                uiInterstitial.SkipButton.interactable = true;
                uiInterstitial.TextSkipButton.text = "Close";
            }
        }

        public void TrackAdDisplayTime() {
            // Elapsed seconds are rounded to three decimals before being reported as a
            // non-rewarded interstitial display.
            float displayTime = (float)Math.Round((Time.time - _startTime), 3);
            _analytics.TrackAdDisplay(Domain.AnalyticsAdDisplayItem.AdTypes.Interstitial, false, false, displayTime);
        }

        /// <summary>
        /// Skip Button issue close event
        /// </summary>
        public void OnSkipButtonClicked() {
            // Uses the base close path, which destroys the tiles before closing.
            OnCloseButtonClicked();
        }

        protected override void Refresh() {
            if (gameObject.activeInHierarchy) {
                uiInterstitial.spinner.SetActive(true);

                // Null is passed as the cache state, unlike the snapshot the base class passes to
                // LoadMoreGames.
                Manager.CrossPromoCacheManager.LoadInterstitial(
                    (products) => {
                        uiInterstitial.spinner.SetActive(false);
                        _OnReceiveGroupProduct(products);
                    },
                    () => {
                        // A failure closes directly, without the message popup the base class
                        // shows, and only while the popup is still active.
                        if (gameObject.activeInHierarchy) {
                            Close("Error Happened");
                        }
                    },
                    null /*cacheState*/
                    );
            }
        }
    }
}
