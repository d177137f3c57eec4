using System.Collections;
using System.Collections.Generic;

namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>
    /// One analytics event of the cross-promo plugin. The headers are shared by every event of
    /// the sender and are copied first into the event's dictionary.
    /// </summary>
    public abstract class AnalyticsItem
    {
        protected readonly Dictionary<string, object> _headers;

        protected AnalyticsItem(Dictionary<string, object> headers)
        {
            _headers = headers ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Event name, e.g. "screen_display".
        /// </summary>
        public abstract string MetricName { get; }

        /// <summary>
        /// The headers, then the metric name and this event's own fields.
        /// </summary>
        public virtual IDictionary ToDictionary()
        {
            var dictionary = new Dictionary<string, object>(_headers);
            dictionary["metric_name"] = MetricName;
            return dictionary;
        }
    }
}
