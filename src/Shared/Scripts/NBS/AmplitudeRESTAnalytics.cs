/*
 * Queues analytics events in memory and sends each one in its own HTTP POST to Amplitude from a
 * coroutine started when the service loads. LogEvent only enqueues, stamping the user, device and
 * session current at that moment. SendRoutine drains the queue and waits for each request before
 * sending the next, so events go out in order. Events logged before loading wait in the queue;
 * failed ones are logged and not retried.
 */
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
    /// Sends each event to Amplitude's HTTP API as soon as it is logged, for the standalone builds,
    /// which have no Amplitude SDK. Requests go out one at a time, in order; an event whose request
    /// fails is logged and dropped.
    /// </summary>
    public class AmplitudeRESTAnalytics : AsyncService, IAnalytics
    {
        private static readonly Uri APIURL = new Uri("https://api2.amplitude.com/2/httpapi");
        private const string DeviceIdKey = "amplitude_device_id";

        [Inject]
        private CoroutineRunner _runner;

        private readonly Queue<Dictionary<string, object>> _events = new Queue<Dictionary<string, object>>();
        /// <summary>
        /// One session id per instance: the millisecond time it was created, shared by every event
        /// it sends.
        /// </summary>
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
                    // Created once per install and saved at once, so later runs read back the same
                    // id; _deviceId caches it for this run.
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
            logger.Info("Amplitude REST client for device " + DeviceId);
            _runner.Run(SendRoutine());
            yield return null;
        }

        /// <summary>
        /// Ids of 0 and below mean no signed-in user: events then go by device only.
        /// </summary>
        public void SetUserID(int userId)
        {
            // An id of 0 or below is sent as a null user_id.
            _userId = userId > 0 ? userId.ToString() : null;
        }

        public void LogEvent(string eventName, Dictionary<string, object> eventProperties, Dictionary<string, object> userProperties)
        {
            // The time and insert_id are fixed when the event is logged, not when it is sent, so a
            // queued event keeps its own moment and its own id.
            _events.Enqueue(new Dictionary<string, object>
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

        private IEnumerator SendRoutine()
        {
            while (true)
            {
                // Drains everything queued one request at a time, then yields a frame before
                // looking again; the loop never ends.
                while (_events.Count > 0)
                {
                    var ev = _events.Dequeue();
                    var payload = new Dictionary<string, object>
                    {
                        {"api_key", LoveLetterGlobalSettings.AmplitudeKey},
                        {"events", new[] {ev}},
                    };
                    var request = new HTTPRequest(APIURL, HTTPMethods.Post);
                    request.AddHeader("Content-Type", "application/json");
                    request.RawData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
                    request.Send();
                    // Waits for this request to finish before the next one starts.
                    yield return _runner.Run(request);

                    // No response means the request never completed; a response without success is
                    // a refusal from the server. Either way the event is dropped.
                    if (request.Response == null)
                    {
                        logger.Warn("Amplitude event " + ev["event_type"] + " not sent: " + (request.Exception != null ? request.Exception.Message : "no response"));
                    }
                    else if (!request.Response.IsSuccess)
                    {
                        logger.Warn("Amplitude refused event " + ev["event_type"] + ": " + request.Response.StatusCode + " " + request.Response.DataAsText);
                    }
                }
                yield return null;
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
