/*
 * Reports errors to Bugsnag in one of two ways, picked once by platform. Standalone builds outside
 * the editor queue reports built by a factory, and Tick sends them to the REST endpoint. All other
 * builds start the native SDK on a persistent GameObject, and LogException queues nothing there.
 * Initialize must run before LogException on the REST path.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using BestHTTP;
using Game;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    public class FabricReporter : IExceptionLogger, IInitializable, ITickable
    {
        /// <summary>
        /// Every queued report is posted to this single endpoint.
        /// </summary>
        private static readonly Uri APIURL = new Uri("https://notify.bugsnag.com");
        
        private readonly Queue<BugsnagRESTReporter.Report> _reports = new Queue<BugsnagRESTReporter.Report>();
        
        [Inject]
        private UserService _userService;

        private BugsnagRESTReporter.ReportFactory _reportFactory;
        /// <summary>
        /// True only for standalone player builds, so the editor and mobile builds use the native
        /// SDK path.
        /// </summary>
        private static bool UseREST => LoveLetterGlobalSettings.Platform.isStandalone && !LoveLetterGlobalSettings.Platform.isEditor;

        private NLogger _logger = null;

        private NLogger logger
        {
            // Creates the logger on first use and reuses it after that.
            get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
        }

        public void AddBreadcrumb(string breadCrumb)
        {
            // Goes straight to the static Bugsnag API on both paths, whichever one Initialize
            // chose.
            Bugsnag.LeaveBreadcrumb(breadCrumb);
        }

        public void LogException(string name, string reason, string stackTrace)
        {
            if (UseREST)
            {
                // Requires Initialize to have run first, since _reportFactory is only assigned there on
                // the REST path.
                _reports.Enqueue(_reportFactory.Create(name, reason, stackTrace));
            }
        }

        public void Initialize()
        {
            logger.Info("Initialising Bugsnag reporter");
            
            if (UseREST)
            {
                logger.Info("Using REST API for Bugsnag");

                // User and app details are captured once here, so a later username change is not
                // reflected in queued reports. The email is always the fixed text "Not Collected".
                _reportFactory = new BugsnagRESTReporter.ReportFactory("YOUR_BUGSNAG_API_KEY",
                    new BugsnagRESTReporter.User
                    {
                        email = "Not Collected",
                        name = _userService.Username,
                        id = _userService.UserUID.ToString()
                    },
                    new BugsnagRESTReporter.App
                    {
                        id = BuildVersion.Data.projectId,
                        version = BuildVersion.GameVersion,
                        versionCode = BuildVersion.VersionCode,
                        buildUUID = BuildVersion.Data.scmCommitId,
                        releaseStage = BuildVersion.GetEnvironment().ToString()
                    }
                    
                );
            }
            else
            {
                logger.Info("Using native SDK for Bugsnag");
                
                var bugsnagGo = new GameObject("Bugsnag");
                // Kept across scene loads so the native SDK's GameObject is not destroyed when
                // scenes change.
                UnityEngine.Object.DontDestroyOnLoad(bugsnagGo);
                Bugsnag.createBugsnagInstance(bugsnagGo, "YOUR_BUGSNAG_API_KEY");
                Bugsnag.SetUser(_userService.Username, "Not Collected", "Not Collected");
                // The native SDK is told to send only error-level events.
                Bugsnag.NotifyLevel = Bugsnag.LogSeverity.Error;
                Bugsnag.ReleaseStage = BuildVersion.GetEnvironment().ToString();
            }
        }

        public void Tick()
        {
            lock (this)
            {
                // Empties the whole queue in one frame; each report becomes its own POST whose
                // body is the report serialized to JSON with Newtonsoft.
                while (_reports.Count != 0)
                {
                    var report = _reports.Dequeue();
                    var json = JsonConvert.SerializeObject(report);
                    var request = new HTTPRequest(APIURL, HTTPMethods.Post);
                    logger.Info("Bug report:");
                    logger.Info(json);
                    // The JSON text is sent as UTF-8 bytes.
                    request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
                    request.Send();
                }
            }
        }
    }
}
