/*
 * Records one screen change in the cross-promo popups, adding the current and previous screens,
 * the navigation action, two screen counters and the seconds spent on the previous screen to the
 * base item's dictionary under the metric name screen_display.
 */
using System.Collections;
using System.Collections.Generic;
using TorsaNix.RestApi;

namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>
    /// A change of screen inside the cross-promo popups, with the screen left and how.
    /// </summary>
    public class AnalyticsScreenDisplayItem : AnalyticsItem
    {
        public string Context;
        public string ScreenCurrent;
        public string ScreenPrevious;
        public string ScreenPreviousNavAction;
        /// <summary>
        /// The product shown, on the game details screen; null elsewhere.
        /// </summary>
        public ShowcaseProduct Product;
        public uint ScreenCount;
        public uint ScreenCountContext;
        public float TimeScreenPreviousSec;

        public AnalyticsScreenDisplayItem(Dictionary<string, object> headers) : base(headers)
        {
        }

        public override string MetricName {
            get { return "screen_display"; }
        }

        public override IDictionary ToDictionary()
        {
            var dictionary = base.ToDictionary();
            // String fields that were never set still go in, with null values.
            dictionary["context"] = Context;
            dictionary["screen_current"] = ScreenCurrent;
            dictionary["screen_previous"] = ScreenPrevious;
            dictionary["screen_previous_nav_action"] = ScreenPreviousNavAction;
            dictionary["screen_count"] = ScreenCount;
            dictionary["screen_count_context"] = ScreenCountContext;
            dictionary["time_screen_previous_sec"] = TimeScreenPreviousSec;
            // Only product screens carry product_id; elsewhere the key is absent rather than null.
            if (Product != null) {
                dictionary["product_id"] = Product.Id;
            }
            return dictionary;
        }
    }
}
