using System;
using System.Collections;
using UnityEngine;

namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// Checks that the internet is reachable before showing something that needs it.
    /// </summary>
    public static class WebChecker
    {
        /// <summary>
        /// Requests url and calls ok when it answers, fail (which may be null) when it can't be
        /// reached. Run it with StartCoroutine.
        /// </summary>
        public static IEnumerator WebRequest(Action ok, Action fail, string url)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                AsmoLogger.Warning("webchecker", "No network");
                if (fail != null) fail();
                yield break;
            }

            var request = new WWW(url);
            yield return request;

            if (string.IsNullOrEmpty(request.error)) {
                if (ok != null) ok();
            } else {
                AsmoLogger.Warning("webchecker", url + " unreachable: " + request.error);
                if (fail != null) fail();
            }
        }
    }
}
