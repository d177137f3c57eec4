using System;

namespace TorsaNix.OAuth2
{
    /// <summary>
    /// An error answer of the OAuth server (RFC 6749, section 5.2); the field names are the JSON keys.
    /// </summary>
    [Serializable]
    public class OAuthError
    {
        /// <summary>
        /// The error code, such as invalid_grant or invalid_token.
        /// </summary>
        public string error;

        /// <summary>
        /// Human-readable words about the error, shown to the player as they are.
        /// </summary>
        public string error_description;

        public string error_uri;

        public OAuthError()
        {
        }

        public OAuthError(string error, string errorDescription)
        {
            this.error = error;
            error_description = errorDescription;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(error_description) ? error : error + ": " + error_description;
        }
    }
}
