using Shared.Scripts;
using Shared.Scripts.Settings;

/// <summary>
/// Settings shared by the publisher's games. Not a static class, because it names the settings
/// that RemoteConfigService&lt;CalmeFenGlobalSettings&gt; fetches: in Production the remote
/// config may replace the public static values below by name.
/// </summary>
public class CalmeFenGlobalSettings
{
    public static PlatformInfo platformInfo = new PlatformInfo();
    public static ScreenInfo screenInfo = new ScreenInfo();

    /// <summary>
    /// Read once by the music service when it loads: with music off it creates no sources.
    /// </summary>
    public static bool EnableMusic { get; set; } = true;

    /// <summary>
    /// Turned off by the sound effects service while the application is suspended, and back on
    /// when it resumes.
    /// </summary>
    public static bool EnableSFX { get; set; } = true;

    /// <summary>
    /// The screen name the scene director gives the title screen (its root's class name).
    /// </summary>
    public static string AnalyticsTitleScreenName = "LLTitleRoot";

    /// <summary>
    /// The game's name on the account backend, for its game data and leaderboards.
    /// </summary>
    public static string GameShortName = "loveletter";
    public static string LeaderboardName = "total_score";

    public static string HelpshiftFAQURL = "https://publisher.helpshift.example/a/loveletter/";
    public static string HelpshiftConversationURL = "https://publisher.helpshift.example/a/loveletter/?contact=1";

    /// <summary>
    /// PlayerPrefs keys under which the signed-in account is remembered.
    /// </summary>
    public static string AsmKeyUserEmail = "AsmUserEmail";
    public static string AsmKeyUserId = "AsmUserId";
    public static string AsmKeyUserLogin = "AsmUserLogin";
    public static string AsmKeyUserValidated = "AsmUserValidated";

    /// <summary>
    /// Player time to live in an online room, in milliseconds: how long a dropped player keeps
    /// their place. A lone player in a new room gets the initial value, a room of two or more the
    /// lobby value, and a game under way the player value. The client gives up reconnecting once
    /// it has been away longer than NetPlayerTTLWithGrace.
    /// </summary>
    public static int NetLobbyInitialTTL = 5000;
    public static int NetLobbyTTL = 15000;
    public static int NetPlayerTTL = 50000;
    public static int NetPlayerTTLWithGrace = 60000;
}
