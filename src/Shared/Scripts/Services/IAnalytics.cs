using System.Collections.Generic;

namespace Shared.Scripts.Services
{
    /// <summary>
    /// An analytics backend: takes named events with their properties and the user's properties.
    /// </summary>
    public interface IAnalytics
    {
        void LogEvent(string eventName, Dictionary<string, object> eventProperties, Dictionary<string, object> userProperties);
        /// <summary>
        /// The user the following events belong to.
        /// </summary>
        void SetUserID(int userId);
    }
}
