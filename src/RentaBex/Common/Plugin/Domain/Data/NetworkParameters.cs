using UnityEngine;

namespace RentaBex.Common.Plugin.Domain.Data
{
    /// <summary>
    /// Where the account and game backend is and how the game introduces itself to it. One asset per
    /// platform (Resources/…NordadexConfig, …Android, …Apple), chosen by the installer.
    /// </summary>
    public class NetworkParameters : ScriptableObject
    {
        /// <summary>
        /// Root address of the REST API; the endpoints' paths are added to it.
        /// </summary>
        public string RestAPIBaseURL;

        /// <summary>
        /// Root address of the OAuth server (its token and revoke endpoints).
        /// </summary>
        public string OAuthBaseURL;

        /// <summary>
        /// The OAuth client id of this game on this platform.
        /// </summary>
        public string ClientId;

        /// <summary>
        /// Public keys pinned for the REST API's certificates. The first one is also sent as the key
        /// of the password-strength API, so there must be at least one.
        /// </summary>
        public string[] RestAPIPinPublicKeys;

        /// <summary>
        /// Seconds a request may take before it counts as failed.
        /// </summary>
        public float RequestTimeout = 30f;
    }
}
