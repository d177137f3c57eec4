using System.Collections;
using System.Linq;

namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// Debug log of the plugin's tracked events: the message, then the event's fields as
    /// key=value pairs sorted by key.
    /// </summary>
    public static class GalterixLogger
    {
        public static void Debug(string module, string message, Hashtable data)
        {
            string fields = data == null ? string.Empty : string.Join(", ", data.Keys.Cast<object>()
                .Select(k => k.ToString())
                .OrderBy(k => k)
                .Select(k => k + "=" + (data[k] ?? "null")));
            UnityEngine.Debug.Log("[" + module + "] " + message + (fields.Length > 0 ? " {" + fields + "}" : string.Empty));
        }
    }
}
