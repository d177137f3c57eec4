/*
 * Builds analytics events for screen navigation and ad display, each started from the shared
 * header dictionary, logs them at debug level and publishes them on one pub-sub channel. Screen
 * tracking keeps the previous screen name, the session time when it began, a running screen count
 * and a count within the current context. The first screen call takes the start time and count
 * stored on the SceneDirector, and each call that lands on the title screen writes them back
 * there, so the numbering carries on from one manager to the next.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using RentaBex.Common.Plugin.Utils;
using UnityEngine;
using RentaBex.CrossPromo.Plugin.Domain;
using Shared.Scripts;
using Shared.Scripts.Services;
using Zenject;
using TorsaNix;
using TorsaNix.RestApi;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace RentaBex.CrossPromo.Plugin.Manager
{
    public class AnalyticsManager
    {
        private const string _debugModuleName = "AnalyticsManager";
        private Dictionary<string, object> _headersDic = new Dictionary<string, object>();
        private string _context;
        private string _screen = "not_applicable";
        private float _previousScreenStartTime = Single.MinValue;
        private uint _screenCount = 1;
        private uint _screenCountContext = 1;

        [Inject]
        private PubSubService _pubSub;

        [Inject]
        private SceneDirector _director;

        [Inject]
        private GameTimerService _gameTimer;

        public AnalyticsManager()
        {
        }

        public string Context {
            get {
                return _context;
            }
            set {
                _context = value;
                // Any assignment, even of the same value, restarts the per-context numbering at 1.
                _screenCountContext = 1;
            }
        }
       

        /// <summary>
        /// Reports an action on the current screen: the event's previous and current screen are
        /// both the stored screen.
        /// </summary>
        public void NavigateOnScreen( string navigationAction, ShowcaseProduct product)
        {
            SetCurrentScreen(_screen, navigationAction, product);
        }

        public void SetCurrentScreen( string currentScreen, string navigationAction, ShowcaseProduct product = null)
        {
            AnalyticsScreenDisplayItem analyticsScreenDisplayItem = new AnalyticsScreenDisplayItem(_headersDic);
            // The "not_applicable" value only holds until the first call, which then continues the
            // director's timer and count.
            if (_screen.Equals("not_applicable"))
            {
                _previousScreenStartTime = _director.PreviousScreenStartTime;
                _screenCount = _director.ScreenCount;
            }
            analyticsScreenDisplayItem.ScreenPrevious = _screen;
            _screen = currentScreen;
            analyticsScreenDisplayItem.ScreenCurrent = currentScreen;
            analyticsScreenDisplayItem.ScreenPreviousNavAction = navigationAction;
            // Post-increment: the event gets the current count and the next call gets one more,
            // e.g. 3 now, 4 next.
            analyticsScreenDisplayItem.ScreenCount = _screenCount++;
            analyticsScreenDisplayItem.Product = product;

            // With no context set, the event has no context fields and the per-context count stays
            // where it is.
            if (Context != null)
            {
                analyticsScreenDisplayItem.Context = Context;
                analyticsScreenDisplayItem.ScreenCountContext = _screenCountContext++;
            }

            // Seconds since the previous screen began, rounded to three decimals, e.g. 12.3456 −
            // 10.0 gives 2.346.
            analyticsScreenDisplayItem.TimeScreenPreviousSec = (float)Math.Round(_gameTimer.CurrentSessionTime - _previousScreenStartTime, 3);
            _previousScreenStartTime = _gameTimer.CurrentSessionTime;
            GalterixLogger.Debug(_debugModuleName, analyticsScreenDisplayItem.MetricName + " Event", new Hashtable(analyticsScreenDisplayItem.ToDictionary()));
            QueueEvent(analyticsScreenDisplayItem);

            if (currentScreen.Equals(CalmeFenGlobalSettings.AnalyticsTitleScreenName))
            {
                _director.PreviousScreenStartTime = _previousScreenStartTime;
                _director.ScreenCount = _screenCount;
            }
        }

        public void TrackAdDisplay(AnalyticsAdDisplayItem.AdTypes adType, bool isSkippable, bool isSkipped, float duration)
        {
            AnalyticsAdDisplayItem analyticsAdDisplayItem = new AnalyticsAdDisplayItem(_headersDic);
            analyticsAdDisplayItem.AdType = adType;
            analyticsAdDisplayItem.IsSkippable = isSkippable;
            analyticsAdDisplayItem.IsSkipped = isSkipped;
            analyticsAdDisplayItem.Time = duration;
            GalterixLogger.Debug(_debugModuleName, analyticsAdDisplayItem.MetricName + " Event", new Hashtable(analyticsAdDisplayItem.ToDictionary()));
            QueueEvent(analyticsAdDisplayItem);
        }

        /// <summary>
        /// Screen and ad events both go out through this one channel.
        /// </summary>
        private void QueueEvent(AnalyticsItem item) {
            _pubSub.Publish(CalmeFenChannels.Nordadex, item);
        }
    }
}
