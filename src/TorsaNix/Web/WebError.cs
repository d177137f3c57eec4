using System;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RentaBex.Common.Plugin.Domain;
using TorsaNix.OAuth2;

namespace TorsaNix.Web
{
    /// <summary>
    /// Why a web request failed. The backend answers either with an OAuth error (error,
    /// error_description) or with an API error carrying an error_code, which is made into an
    /// ApiResponseError; a request that got no answer at all has a status of -1.
    /// </summary>
    public class WebError
    {
        /// <summary>
        /// The HTTP status of the answer, or -1 when no answer came (no network, timeout).
        /// </summary>
        public int status = -1;

        /// <summary>
        /// What went wrong, in words.
        /// </summary>
        public string error;

        private OAuthError _oauthError;

        public WebError()
        {
        }

        public WebError(int status, string error)
        {
            this.status = status;
            this.error = error;
        }

        public WebError(int status, OAuthError oauthError)
        {
            this.status = status;
            _oauthError = oauthError;
            error = oauthError.ToString();
        }

        /// <summary>
        /// The error in OAuth form. Errors that came without one (no answer, a plain HTTP error)
        /// get one made from their words, so this is never null.
        /// </summary>
        public OAuthError GetOAuthError
        {
            get { return _oauthError ?? new OAuthError(status < 0 ? "network_error" : "http_" + status, error); }
        }

        /// <summary>
        /// This error as the more precise error type it really is (callers check with "is" first).
        /// </summary>
        public T ToChildError<T>() where T : WebError
        {
            return (T)this;
        }

        public override string ToString()
        {
            return "[" + status + "] " + error;
        }

        /// <summary>
        /// The error of a finished request, or null when it succeeded.
        /// </summary>
        public static WebError FromRequest(HTTPRequest request, HTTPResponse response)
        {
            if (response == null)
            {
                var reason = request.Exception != null ? request.Exception.Message : "No answer (" + request.State + ")";
                return new WebError(-1, reason);
            }

            if (response.IsSuccess)
            {
                return null;
            }

            JObject body = null;
            try
            {
                body = JsonConvert.DeserializeObject(response.DataAsText) as JObject;
            }
            catch (JsonException)
            {
            }

            if (body != null && body["error_code"] != null)
            {
                return new ApiResponseError
                {
                    status = response.StatusCode,
                    error_code = (string)body["error_code"],
                    error = (string)body["error"] ?? (string)body["message"] ?? response.Message,
                };
            }

            if (body != null && body["error"] != null)
            {
                return new WebError(response.StatusCode, body.ToObject<OAuthError>());
            }

            return new WebError(response.StatusCode, string.IsNullOrEmpty(response.Message) ? "HTTP " + response.StatusCode : response.Message);
        }
    }
}
