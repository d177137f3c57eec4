/*
 * Records how long one house ad was shown, adding the ad kind, whether it could be skipped and
 * whether it was, and the seconds on screen to the base item's dictionary under the metric name
 * ad_display.
 */
using System.Collections;
using System.Collections.Generic;

namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>
    /// How long a house ad (the banner or the interstitial) stayed on screen.
    /// </summary>
    public class AnalyticsAdDisplayItem : AnalyticsItem
    {
        public enum AdTypes
        {
            Banner,
            Interstitial
        }

        public AdTypes AdType;
        public bool IsSkippable;
        public bool IsSkipped;
        /// <summary>
        /// Seconds on screen.
        /// </summary>
        public float Time;

        public AnalyticsAdDisplayItem(Dictionary<string, object> headers) : base(headers)
        {
        }

        public override string MetricName {
            get { return "ad_display"; }
        }

        public override IDictionary ToDictionary()
        {
            var dictionary = base.ToDictionary();
            // Sends the enum by name, Banner or Interstitial, not its number.
            dictionary["ad_type"] = AdType.ToString();
            dictionary["is_skippable"] = IsSkippable;
            dictionary["is_skipped"] = IsSkipped;
            // Stored under time_sec, so Time must be in seconds.
            dictionary["time_sec"] = Time;
            return dictionary;
        }
    }
}
