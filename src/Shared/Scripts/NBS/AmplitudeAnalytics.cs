using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AiUnity.NLog.Core;
using BestHTTP;
using Newtonsoft.Json;
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.NBS
{
    /// <summary>
    /// Amplitude client of the editor and mobile builds. Events are kept and uploaded in batches to
    /// Amplitude's batch API: once UploadThreshold are waiting, or UploadPeriod seconds after the
    /// last upload. A batch that fails to go out is kept for the next try.
    /// </summary>
    public class AmplitudeAnalytics : AsyncService, IAnalytics
    {
        private static readonly Uri APIURL = new Uri("https://api2.amplitude.com/batch");
        private const string DeviceIdKey = "amplitude_device_id";
        private const int UploadThreshold = 30;
        private const int UploadLimit = 100;
        private const float UploadPeriod = 30f;

        [Inject]
        private CoroutineRunner _runner;

        private readonly List<Dictionary<string, object>> _events = new List<Dictionary<string, object>>();
        private readonly long _sessionId = Now();
        private string _deviceId;
        private string _userId;

        private NLogger _logger = null;

        private NLogger logger
        {
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }

        /// <summary>
        /// A random id kept in PlayerPrefs, so one install is one device across runs.
        /// </summary>
        private string DeviceId
        {
            get
            {
                if (_deviceId == null)
                {
                    if (!PlayerPrefs.HasKey(DeviceIdKey))
                    {
                        PlayerPrefs.SetString(DeviceIdKey, Guid.NewGuid().ToString());
                        PlayerPrefs.Save();
                    }
                    _deviceId = PlayerPrefs.GetString(DeviceIdKey);
                }
                return _deviceId;
            }
        }

        protected override IEnumerator LoadRoutine()
        {
            logger.Info("Amplitude client for device " + DeviceId);
            _runner.Run(UploadRoutine());
            yield return null;
        }

        /// <summary>
        /// Ids of 0 and below mean no signed-in user: events then go by device only.
        /// </summary>
        public void SetUserID(int userId)
        {
            _userId = userId > 0 ? userId.ToString() : null;
        }

        public void LogEvent(string eventName, Dictionary<string, object> eventProperties, Dictionary<string, object> userProperties)
        {
            _events.Add(new Dictionary<string, object>
            {
                {"event_type", eventName},
                {"user_id", _userId},
                {"device_id", DeviceId},
                {"session_id", _sessionId},
                {"time", Now()},
                {"insert_id", Guid.NewGuid().ToString()},
                {"platform", Application.platform.ToString()},
                {"os_name", SystemInfo.operatingSystem},
                {"app_version", BuildVersion.GameVersion},
                {"event_properties", eventProperties},
                {"user_properties", userProperties},
            });
        }

        private IEnumerator UploadRoutine()
        {
            float lastUpload = Time.realtimeSinceStartup;
            while (true)
            {
                yield return null;
                bool due = _events.Count >= UploadThreshold || (_events.Count > 0 && Time.realtimeSinceStartup - lastUpload >= UploadPeriod);
                if (!due)
                {
                    continue;
                }

                var batch = _events.GetRange(0, Math.Min(_events.Count, UploadLimit));
                var payload = new Dictionary<string, object>
                {
                    {"api_key", LoveLetterGlobalSettings.AmplitudeKey},
                    {"events", batch},
                };
                var request = new HTTPRequest(APIURL, HTTPMethods.Post);
                request.AddHeader("Content-Type", "application/json");
                request.RawData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
                request.Send();
                yield return _runner.Run(request);
                lastUpload = Time.realtimeSinceStartup;

                if (request.Response == null)
                {
                    logger.Warn("Amplitude upload of " + batch.Count + " events failed, kept for later: " + (request.Exception != null ? request.Exception.Message : "no response"));
                    continue;
                }
                if (!request.Response.IsSuccess)
                {
                    logger.Warn("Amplitude refused " + batch.Count + " events: " + request.Response.StatusCode + " " + request.Response.DataAsText);
                }
                // Events logged during the upload came after the batch, so the batch is the front.
                _events.RemoveRange(0, batch.Count);
            }
        }

        /// <summary>
        /// Milliseconds since 1970, as Amplitude counts time.
        /// </summary>
        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
