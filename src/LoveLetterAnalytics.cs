/*
 * Turns messages published inside the game into analytics events. Initialize hooks session
 * regeneration, registers one pub/sub subscriber on several channels plus a scene-change filter,
 * and starts a coroutine that drains both sources into ProcessMessage once per second.
 * ProcessMessage drops everything until a boot message with launch method "boot" arrives and
 * throttles the message types listed in the bounce table. It then matches each message against
 * known types and logs one named event. Each event carries two dictionaries built in layers: the
 * boot builders supply base device and user fields, and the standard and user builders add session
 * and lifetime timers on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RentaBex.CrossPromo.Plugin.Domain;
using static Game.Scenes.BootSceneRoot;
using static Game.Scenes.LLGameRoot;
using Game;
using Game.Tutorial;
using Game.CoreLogic;
using Game.Scenes;
using Shared.Scripts;
using Shared.Scripts.Achievements;
using Shared.Scripts.NordadexSSO;
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;
#pragma warning disable 642


/// <summary>
/// Resolved through Zenject; Initialize must run after injection because it uses every injected
/// service.
/// </summary>
class LoveLetterAnalytics : IInitializable
{
    [Inject] IAnalytics _analytics;
    [Inject] PubSubService _pubSub;
    [Inject] GameSessionService _gameSesh;
    [Inject] IPushNotifyService _pushNotifyService;
    [Inject] UserService _userService;
    [Inject] GameTimerService _gameTimer;
    [Inject] NetStatService _netStat;
    [Inject] SceneDirector _director;
    [Inject] CoroutineRunner _coroutineRunner;

    /// <summary>
    /// Handle shared by every Subscribe call and by the drain in ProcessSubscriptions; it is set
    /// only in Initialize.
    /// </summary>
    PubSubService.Subscriber _subscriptions;
    SceneEventFilter         _sceneMsgFilter;
    /// <summary>
    /// Stays false until a boot message whose launch_method is "boot" is processed, and while false
    /// all other messages are discarded.
    /// </summary>
    bool                     _booted;

    /// <summary>
    /// Throttle state per message type: a message is dropped if it arrives less than MinimumBetween
    /// seconds of real time after the last one let through. A null TimeLastSent means none has been
    /// let through yet.
    /// </summary>
    struct BounceData
    {
        public float     MinimumBetween;
        public float?    TimeLastSent;
    }

    /// <summary>
    /// Keys are matched by exact runtime type, so a subclass of a listed type is not throttled.
    /// Only boot messages are throttled, at one per 5 seconds.
    /// </summary>
    Dictionary<Type, BounceData> _bounceDict = new Dictionary<Type, BounceData>
    {
        {typeof(Game.Scenes.BootSceneRoot.BootMessage), new BounceData{MinimumBetween = 5} },
    };

    /// <summary>
    /// The order matters: the subscriber must exist before the Subscribe calls use it, and the
    /// polling coroutine starts last so that its first drain already sees every subscription.
    /// </summary>
    public void Initialize()
    {
        _gameSesh.OnSessionRegenerate.Add(_gameTimer.OnSessionRegenerate);
        // Resetting the director's screen count makes the screen_count values in scene-change
        // events start again for each new session.
        _gameSesh.OnSessionRegenerate.Add(() =>
        {
            _director.ScreenCount = 0;
        });

        _subscriptions = _pubSub.RegisterSubscriber();
        // Scene changes come through this filter rather than the raw subscriber, and are read
        // separately in ProcessSubscriptions.
        _sceneMsgFilter = new SceneEventFilter(_pubSub, new SceneEventFilter.SceneEventFilterConfig(CalmeFenChannels.SceneDirector));

        _pubSub.Subscribe(_subscriptions, CalmeFenChannels.Boot);
        _pubSub.Subscribe(_subscriptions, LoveLetterChannels.LLC_Tutorial);
        _pubSub.Subscribe(_subscriptions, LoveLetterChannels.LLC_Achievement);
        _pubSub.Subscribe(_subscriptions, LoveLetterChannels.LLC_GameStart);
        _pubSub.Subscribe(_subscriptions, LoveLetterChannels.LLC_GameEnd);
        _pubSub.Subscribe(_subscriptions, CalmeFenChannels.NordadexSSO);
        _pubSub.Subscribe(_subscriptions, CalmeFenChannels.Helpshift);
        _pubSub.Subscribe(_subscriptions, CalmeFenChannels.Nordadex);

        _coroutineRunner.Run(ProcessRoutine());
    }

    /// <summary>
    /// Never ends on its own, so draining continues for as long as the coroutine runner keeps it
    /// alive. The one-second wait means an event is logged up to a second after its message was
    /// published.
    /// </summary>
    IEnumerator ProcessRoutine()
    {
        while(true)
        {
            ProcessSubscriptions();
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Pub/sub messages are handled before scene-change messages in each pass, so within one pass
    /// the logged order differs from the publish order whenever the two sources interleave.
    /// </summary>
    void ProcessSubscriptions()
    {
        IEnumerator<PubSubService.MessageEnvelope> messages = _pubSub.Messages(_subscriptions);
        while (messages.MoveNext())
        {
            ProcessMessage(messages.Current);
        }
        IEnumerator<SceneDirector.SceneChangeMessage> sceneMessages = _sceneMsgFilter.FilteredMessages();
        while (sceneMessages.MoveNext())
        {
            // Scene changes are wrapped in an envelope with only Message set, so they go through
            // the same boot gate, throttle and type matching as everything else.
            ProcessMessage(new PubSubService.MessageEnvelope(){Message = sceneMessages.Current});
        }
    }

    void ProcessMessage(PubSubService.MessageEnvelope message)
    {
        // Messages other than boot messages that arrive before boot are dropped, not held back, so
        // they never produce events.
        if (!_booted && !(message.Message is BootMessage))
        {
            return;
        }

        Type messageType = message.Message.GetType();
        if (_bounceDict.ContainsKey(messageType))
        {
            BounceData bounce = _bounceDict[message.Message.GetType()];
            // Worked example: a boot message let through at 10.0 s sets TimeLastSent to 10.0. One
            // at 13.0 s gives a diff of 3 < 5 and is dropped, while one at 16.0 s gives 6 and is
            // let through, moving TimeLastSent to 16.0.
            if (bounce.TimeLastSent != null)
            {
                float? diff = Time.realtimeSinceStartup - bounce.TimeLastSent;
                if (diff != null && diff < bounce.MinimumBetween)
                {
                    return; // too soon to send this message type
                }
            }

            // BounceData is a struct, so the updated copy must be written back to the dictionary
            // or the timestamp would be lost. The timestamp is recorded before the type checks
            // below, including for boot messages that are later dropped.
            bounce.TimeLastSent = Time.realtimeSinceStartup;
            _bounceDict[messageType] = bounce;
        }

        // Analytics items are matched before the typed messages below and handed to the
        // repackaging method, which logs at most one event.
        AnalyticsItem analyticsItem = message.Message as AnalyticsItem;
        if (analyticsItem != null)
        {
            RepackageNordadexAnalyticsItem(analyticsItem);
            return;
        }

        BootMessage BootMsg = message.Message as BootMessage;
        // Each of the following while blocks ends in return, so it runs at most once and works as
        // a type dispatch: the first matching type logs its event. A message that matches no type
        // logs nothing.
        while (BootMsg != null)
        {

            // The first accepted boot message must have launch_method "boot". After that, boot
            // messages with any launch method are logged.
            if (!_booted)
            {
                if (BootMsg.launch_method.Equals("boot"))
                {
                    _booted = true;
                }
                else
                {
                    return;
                }
            }

            // Boot events use the boot-level builders, so they carry neither the session timers
            // nor the lifetime timers.
            var props = BuildBootStandardProps();

            props.Add("launch_method", BootMsg.launch_method);

            _analytics.LogEvent("APP_BOOT", props, BuildBootUserProps());
            return;
        }

        GameStartMessage GameStartMsg = message.Message as GameStartMessage;
        while (GameStartMsg != null)
        {
            var props = BuildStandardProps();

            props.Add("match_session_id", GameStartMsg.match_session_id);
            props.Add("mode", GameStartMsg.mode);
            props.Add("activated_dlc", GameStartMsg.activated_dlc);
            props.Add("player_count_human", GameStartMsg.player_count_human);
            props.Add("player_count_ai", GameStartMsg.player_count_ai);
            props.Add("player_playorder", GameStartMsg.player_playorder);
            props.Add("launch_method", GameStartMsg.launch_method);
            props.Add("player_clock_sec", GameStartMsg.player_clock_sec);
            props.Add("difficulty", GameStartMsg.difficulty);
            props.Add("is_online", GameStartMsg.is_online);
            props.Add("is_tutorial", GameStartMsg.is_tutorial);
            props.Add("is_asynchronous", GameStartMsg.is_asynchronous);
            props.Add("is_private", GameStartMsg.is_private);
            props.Add("is_ranked", GameStartMsg.is_ranked);

            _analytics.LogEvent("MATCH_START", props, BuildUserProps());
            return;
        }

        GameController.GameEndMessage GameEndMsg = message.Message as GameController.GameEndMessage;
        while (GameEndMsg != null)
        {
            var props = BuildStandardProps();

            props.Add("match_session_id", GameEndMsg.match_session_id);
            props.Add("mode", GameEndMsg.mode);
            props.Add("activated_dlc", GameEndMsg.activated_dlc);
            props.Add("player_count_human", GameEndMsg.player_count_human);
            props.Add("player_count_ai", GameEndMsg.player_count_ai);
            props.Add("player_playorder", GameEndMsg.player_playorder);
            // Rounded to three decimals before the cast, e.g. 12.34567 becomes 12.346.
            props.Add("time_active_sec", (float)Math.Round(GameEndMsg.time_active_sec,3));
            props.Add("end_reason", GameEndMsg.end_reason);
            props.Add("player_result", GameEndMsg.player_result);
            props.Add("player_clock_sec", GameEndMsg.player_clock_sec);
            props.Add("difficulty", GameEndMsg.difficulty);
            props.Add("is_online", GameEndMsg.is_online);
            props.Add("is_tutorial", GameEndMsg.is_tutorial);
            props.Add("is_asynchronous", GameEndMsg.is_asynchronous);
            props.Add("is_private", GameEndMsg.is_private);
            props.Add("is_ranked", GameEndMsg.is_ranked);
            props.Add("turn_count", GameEndMsg.turn_count);
            props.Add("player_score", GameEndMsg.player_score);
            props.Add("player_rank", GameEndMsg.player_rank);


            _analytics.LogEvent("MATCH_STOP", props, BuildUserProps());
            return;
        }

        SceneDirector.SceneChangeMessage SceneChangeMsg = message.Message as SceneDirector.SceneChangeMessage;
        while (SceneChangeMsg != null)
        {
            var props = BuildStandardProps();

            props.Add("screen_previous", SceneChangeMsg.PreviousSceneName);
            props.Add("screen_current", SceneChangeMsg.SceneName);
            props.Add("screen_count", SceneChangeMsg.ScreenCount);
            // Only these two scene names count as in-game; every other scene, including an unknown
            // one, is reported as "outgame".
            props.Add("context", (SceneChangeMsg.SceneName.Equals("LLGameRoot") || SceneChangeMsg.SceneName.Equals("LLPauseScreenRoot")) ? "ingame" : "outgame");
            // Sent as a null value so that the key is present with the same schema as repackaged
            // screen events.
            props.Add("screen_previous_nav_action", null);
            props.Add("time_screen_previous_sec", (float) Math.Round(SceneChangeMsg.TimeScreenPreviousSec,3));


            _analytics.LogEvent("SCREEN_DISPLAY", props, BuildUserProps());
            return;

        }

        AchievementService.AchievementUnlockMessage AchievementUnlockMsg = message.Message as AchievementService.AchievementUnlockMessage;
        while (AchievementUnlockMsg != null)
        {
            // Built from the boot-level standard props, so achievement events lack the
            // time_session fields but still carry the lifetime user props.
            var props = BuildBootStandardProps();

            props.Add("achievement_id", AchievementUnlockMsg.achievement_id);

            _analytics.LogEvent("ACHIEVEMENT_UNLOCK", props, BuildUserProps());
            return;
        }

        TutorialStep TutorialStepMsg = message.Message as TutorialStep;
        while (TutorialStepMsg != null)
        {
            var props = BuildStandardProps();

            // The step number is zero-padded to four digits and prefixed to the id, e.g. number 7
            // with id "intro" gives "0007intro". PadLeft never truncates, so 12345 stays five
            // digits.
            var stepnum = TutorialStepMsg._stepNumber.ToString().PadLeft(4, '0');
            var stepid = stepnum + TutorialStepMsg._stepId;

            props.Add("step_id", stepid);
            props.Add("step_sequence_number", (float)TutorialStepMsg._stepNumber);
            props.Add("step_status", TutorialStepMsg._stepStatus.ToString());
            props.Add("time_on_step", (float)Math.Round(TutorialStepMsg._stepTime,3));
            props.Add("is_tuto_complete", TutorialStepMsg._tutorialComplete);

            _analytics.LogEvent("TUTORIAL_STEP", props, BuildUserProps());
            return;
        }
        
        NordadexSSOUI.CreateNordadexAccountMessage CreateNordadexAccountMsg = message.Message as NordadexSSOUI.CreateNordadexAccountMessage;
        while (CreateNordadexAccountMsg != null)
        {
            var props = BuildStandardProps();

            props.Add("signin_session_id", CreateNordadexAccountMsg.signin_session_id);
            props.Add("is_email_opt_in", CreateNordadexAccountMsg.is_email_opt_in);
            props.Add("signup_path", CreateNordadexAccountMsg.signup_path);
            _analytics.LogEvent("CREATE_TORSANIX_ACCOUNT", props, BuildUserProps());
            return;
        }
        
        NordadexSSOUI.ConnectNordadexStartMessage ConnectNordadexStartMsg = message.Message as NordadexSSOUI.ConnectNordadexStartMessage;
        while (ConnectNordadexStartMsg != null)
        {
            var props = BuildStandardProps();

            props.Add("signin_session_id", ConnectNordadexStartMsg.signin_session_id);
            props.Add("connect_path", ConnectNordadexStartMsg.connect_path);
            _analytics.LogEvent("CONNECT_TORSANIX_START", props, BuildUserProps());
            return;
        }
        
        NordadexSSOUI.ConnectNordadexStopMessage ConnectNordadexStopMsg = message.Message as NordadexSSOUI.ConnectNordadexStopMessage;
        while (ConnectNordadexStopMsg != null)
        {
            var props = BuildStandardProps();

            props.Add("signin_session_id", ConnectNordadexStopMsg.signin_session_id);
            props.Add("is_signin_complete", ConnectNordadexStopMsg.is_signin_complete);
            props.Add("connect_path", ConnectNordadexStopMsg.connect_path);
            props.Add("last_error", ConnectNordadexStopMsg.last_error);
            props.Add("reset_password",ConnectNordadexStopMsg.reset_password);
            _analytics.LogEvent("CONNECT_TORSANIX_STOP", props, BuildUserProps());
            return;
        }
        
        HelpshiftService.CustomerSupportMessage CustomerSupportMsg = message.Message as HelpshiftService.CustomerSupportMessage;
        while (CustomerSupportMsg != null)
        {
            var props = BuildStandardProps();

            props.Add("open_path", CustomerSupportMsg.open_path);
            props.Add("error_message", CustomerSupportMsg.error_message);
            _analytics.LogEvent("CUSTOMER_SUPPORT_DISPLAYED", props, BuildUserProps());
            return;
        }
    }

    /// <summary>
    /// Adds whole-second session timers to the base props; the int casts truncate, so 59.9 becomes
    /// 59.
    /// </summary>
    Dictionary<string, object> BuildStandardProps()
    {
        var props = BuildBootStandardProps();

        props.Add("time_session", (int)_gameTimer.CurrentSessionTime);
        props.Add("time_session_gameplay", (int)_gameTimer.CurrentSessionGameplayTime);

        return props;
    }

    /// <summary>
    /// Returns a new dictionary on each call, so callers can add their own keys without affecting
    /// other events.
    /// </summary>
    Dictionary<string, object> BuildBootStandardProps()
    {
        var props = new Dictionary<string, object>();
        // Local time with microsecond precision and no zone designator; the offset is reported
        // separately as timezone_client in the user props.
        const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.ffffff";

        props.Add("client_local_time", DateTime.Now.ToString(DATE_FORMAT));

        // Checks run in order: Android and iPhone come first, then the Steam setting (Windows or
        // macOS per the platform info), and any other platform is reported as "Standalone".
        if (Application.platform == RuntimePlatform.Android)
        {
            props.Add("first_party", "GooglePlay");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            props.Add("first_party", "AppStore");
        }
        else if (LoveLetterGlobalSettings.EnableSteam)
        {
            props.Add("first_party", "Steam");
        }
        else
        {
            props.Add("first_party", "Standalone");
        }

        props.Add("environment", BuildVersion.GetEnvironment().ToString());
        // Formatted as width*height, e.g. 1920*1080, using the display's current resolution rather
        // than the window size.
        props.Add("screen_resolution", Screen.currentResolution.width + "*" + Screen.currentResolution.height);
        props.Add("connection_type", _netStat.CurrentStatus.ToString());

        props.Add("unity_sdk_version", "3.0.1");

        return props;
    }

    /// <summary>
    /// Adds whole-second lifetime timers, truncated by the int casts, to the boot-level user props.
    /// </summary>
    Dictionary<string, object> BuildUserProps()
    {
        var props = BuildBootUserProps();

        props.Add("time_ltd", (int)_gameTimer.TotalTimeLifetime);
        props.Add("time_ltd_gameplay", (int)_gameTimer.TotalGameplayTimeLifetime);
        return props;
    }

    Dictionary<string, object> BuildBootUserProps()
    {
        // Sets the analytics user id from the user service on every event build, before the
        // properties are returned.
        _analytics.SetUserID(_userService.UserUID);

        // Every user-props dictionary has the same keys; several are always sent with null values.
        return new Dictionary<string, object>()
        {
            {"app_boot_session_id", _gameSesh.SessionId},
            {"ua_platform", null},
            {"ua_user_id", null},
            {"ua_channel", null},
            {"push_platform", _pushNotifyService.GetPushPlatform()},
            {"push_user_id", null},
            {"user_id_first_party", _userService.GetFirstPartyUserID()},
            {"timezone_client", (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes},
            {"ab_test_group", null},
            {"karma", null},
            {"dlc_owned", null},
            {"elo_rating", null},
        };
    }

    /// <summary>
    /// Re-sends Nordadex analytics items under this game's event names. Item types not handled here
    /// produce no event.
    /// </summary>
    void RepackageNordadexAnalyticsItem(AnalyticsItem message)
    {
        AnalyticsScreenDisplayItem SD = message as AnalyticsScreenDisplayItem;

        while (SD != null)
        {
            var props = BuildStandardProps();

            // The value "not_applicable" is replaced with the configured title-screen name; any
            // other previous-screen name passes through unchanged.
            props.Add("screen_previous", SD.ScreenPrevious.Equals("not_applicable") ? CalmeFenGlobalSettings.AnalyticsTitleScreenName : SD.ScreenPrevious);
            props.Add("screen_current", SD.ScreenCurrent);
            props.Add("screen_count", SD.ScreenCount);
            props.Add("context", SD.Context);
            props.Add("screen_previous_nav_action", SD.ScreenPreviousNavAction);
            props.Add("time_screen_previous_sec", SD.TimeScreenPreviousSec);

            _analytics.LogEvent("SCREEN_DISPLAY", props, BuildUserProps());
            return;
        }

        // Reached only when the item is not a screen-display item, since that block always
        // returns.
        AnalyticsAdDisplayItem AD = message as AnalyticsAdDisplayItem;

        while (AD != null)
        {
            var props = BuildStandardProps();

            props.Add("ad_type", AD.AdType);
            props.Add("is_skippable", AD.IsSkippable);
            props.Add("is_skipped", AD.IsSkipped);
            props.Add("time_sec", AD.Time);

            _analytics.LogEvent("AD_DISPLAY", props, BuildUserProps());
            return;
        }
    }
}
