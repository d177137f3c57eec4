/*
 * Process-wide game settings. Public static fields hold tuning values that any code can change at
 * runtime. The read-only properties derive values from BuildVersion.GetEnvironment and the shared
 * platform info each time they are read, so nothing is cached.
 */
using Shared.Scripts;
using Shared.Scripts.Settings;
using UnityEngine;

public class LoveLetterGlobalSettings
{
    public static bool Soak = false;
    public static bool UseRiggedTestDeck = false;

    public static float MinSplashTime = 6.5f;

    /// <summary>
    /// Always 0.
    /// </summary>
    public static uint SteamAppID
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// True on Windows and macOS players and editors as reported by the shared platform info; the
    /// analytics code uses it to report "Steam" as first party on those platforms.
    /// </summary>
    public static bool EnableSteam
    {
        get
        {
            var platform = CalmeFenGlobalSettings.platformInfo.GetPlatform();
            return (platform == RuntimePlatform.WindowsEditor ||
                platform == RuntimePlatform.WindowsPlayer ||
                platform == RuntimePlatform.OSXPlayer ||
                platform == RuntimePlatform.OSXEditor);
        }
    }

    /// <summary>
    /// Production gets its own base address. The second block runs for every other environment, so
    /// it acts as the else branch.
    /// </summary>
    public static string RemoteConfigBaseURL()
    {
        if (BuildVersion.GetEnvironment() == BuildVersion.Environment.Production)
        {
            return "https://services.loveletter.example/api/config/loveletter";
        }
        {
            return "http://test.com";
        }
    }

    /// <summary>
    /// Outside Production this always returns an empty name. In Production it maps only these two
    /// settings types, and any other type also gets an empty name.
    /// </summary>
    public static string RemoteConfigName(System.Type type)
    {
        if (BuildVersion.GetEnvironment() != BuildVersion.Environment.Production)
        {
            return string.Empty;
        }

        if (type == typeof(LoveLetterGlobalSettings))
        {
            return "loveletter";
        }

        if (type == typeof(CalmeFenGlobalSettings))
        {
            return "calmefen";
        }

        return string.Empty;
    }

    public static string HelpShiftApp
    {
        get
        {
            return "publisher.helpshift.example";
        }
    }

    public static string HelpShiftKey
    {
        get
        {
            return "HELPSHIFT_KEY";
        }
    }

    /// <summary>
    /// Android gets its own identifier; every other platform shares one.
    /// </summary>
    public static string HelpShiftAPIKey
    {
        get
        {
            if (CalmeFenGlobalSettings.platformInfo.GetPlatform() == RuntimePlatform.Android)
            {
                return "HELPSHIFT_ANDROID_APP_ID";
            }

            return "HELPSHIFT_APP_ID";
        }
    }

    public static string OneSignalKey
    {
        get
        {
            if (BuildVersion.GetEnvironment() == BuildVersion.Environment.Production)
            {
                return "ONESIGNAL_PRODUCTION_APP_ID";
            }
            return "ONESIGNAL_DEV_APP_ID";
        }
    }

    public static string OnlineURL
    {
        get
        {
            // All environment labels fall through to the same return, so every environment,
            // including unlisted ones, gets the same address.
            switch (BuildVersion.GetEnvironment())
            {
                case BuildVersion.Environment.Dev:
                case BuildVersion.Environment.Staging:
                case BuildVersion.Environment.Production:
                default:
                    return "ws://203.0.113.10:4000/socket";
            }
        }
    }

    public static string AmplitudeKey
    {
        get
        {
            // Staging and Production have their own keys; Dev and any unlisted environment share
            // the default.
            switch (BuildVersion.GetEnvironment())
            {
                case BuildVersion.Environment.Staging:
                    return "AMPLITUDE_STAGING_KEY";
                case BuildVersion.Environment.Production:
                    return "AMPLITUDE_PRODUCTION_KEY";
                case BuildVersion.Environment.Dev:
                default:
                    return "AMPLITUDE_DEV_KEY";
            }
        }
    }

    public static string PhotonAppId
    {
        get
        {
            return "PHOTON_APP_ID";
        }
    }


    public static int OnlineTurnTimeLimit = 120;

    public static int MaxOnlinePrivateTurnTime = 180;

    public static int LowDeckCountWarningMinAmount = 3;

    public static bool FastModeEnabled
    {
        get
        {
            // A missing preference reads as 0, so fast mode stays off until the value 1 has been
            // stored.
            return PlayerPrefs.GetInt("enable_fast_mode") == 1;
        }
    }

    public static bool FastModeSupported = true;

    public static bool FastModeInEffect
    {
        get
        {
            // Both the player's preference and the FastModeSupported flag must be true for fast
            // mode to apply.
            return FastModeEnabled && FastModeSupported;
        }
    }

    public static float FastModeTimeScale = 2f;

    public static PlatformInfo Platform
    {
        get
        {
            return CalmeFenGlobalSettings.platformInfo;
        }
    }

    public static bool EnableLocalisationStringTestBrackets
    {
        get
        {
            // Only Dev builds enable this; Staging and Production do not.
            return BuildVersion.GetEnvironment() == BuildVersion.Environment.Dev;
        }
    }

    public static int SessionTimeSaveFrequency = 60;
    public static int SessionRenewalTimeLimit = 30;

    public static string InvitePrefix = "invitekey=";
}
