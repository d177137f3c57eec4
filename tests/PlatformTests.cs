/*
 * Checks the more-games popup, analytics events, remote config and crash reports by running the
 * game through GameHarness and reading back what reached the server's sink routes. Until advances
 * game time in 0.1-second steps with a short real sleep in between until a condition holds,
 * failing after 20 seconds. The analytics sink holds every game's events, so Events keeps only
 * those carrying this game's boot session id, and Event picks the first of them by type and one
 * property value. Tiles turns a screen dump into the sorted product names of the popup's tiles, so
 * lists compare regardless of order.
 */
using System;
using System.Collections;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using RentaBex.CrossPromo.Plugin.Manager;
using Shared.Scripts.Services;
using UnityEngine;
using Xunit;

/// <summary>J16 more games, analytics and crash reports (issue 8), read back from the stand-in server's sinks.</summary>
public class PlatformTests : IClassFixture<StubServerFixture>
{
    /// <summary>
    /// Shared by all tests; sink, config and other relative paths resolve against the fixture's
    /// address.
    /// </summary>
    static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(StubServerFixture.Address) };

    /// <summary>Runs frames until the condition holds, giving the server's replies wall-clock time to arrive.</summary>
    static void Until(GameHarness game, Func<bool> condition, string what)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            // Fails the test with the awaited thing in its message after 20 seconds of real time.
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out waiting for " + what);
            game.Player.Wait(0.1f);
            // The real sleep gives the server's replies time to arrive between game steps.
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Returns the sink's whole history as a JSON array, including events from earlier games in
    /// this process.
    /// </summary>
    static JsonArray Sink(string name) => JsonNode.Parse(Http.GetStringAsync("/sinks/" + name).Result).AsArray();

    /// <summary>This game's analytics events (the sink is shared by every game that talks to the server).</summary>
    static JsonNode[] Events()
    {
        // The session id comes from the current game's service, so this only works while a harness
        // is running.
        string session = GameHarness.Resolve<GameSessionService>().SessionId;
        // Events lacking user properties give null here and are left out.
        return Sink("analytics").Where(e => (string)e["user_properties"]?["app_boot_session_id"] == session).ToArray();
    }

    /// <summary>
    /// The property is compared through ToString, so booleans and numbers match as text, e.g.
    /// is_tutorial against "true".
    /// </summary>
    static JsonNode Event(string type, string property, string value) =>
        Events().FirstOrDefault(e => (string)e["event_type"] == type && e["event_properties"]?[property]?.ToString() == value);

    /// <summary>
    /// "button Tile " is twelve characters, so "button Tile dice-garden" becomes "dice-garden".
    /// </summary>
    static string[] Tiles(string screen) =>
        screen.Split('\n').Where(l => l.StartsWith("button Tile ")).Select(l => l.Substring(12).Trim()).OrderBy(t => t).ToArray();

    [Fact]
    public void MoreGamesShowsEachTabsProductsAProductsDetailsAndCloses()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Run("call LLTitleRoot.MoreGamesPressed");
        // The featured list must arrive before it is checked, since the popup opens empty.
        Until(game, () => Tiles(game.Run("screen")).Length > 0, "the featured products");
        Assert.Equal(new[] { "harbour-traders", "starlit-detectives" }, Tiles(game.Run("screen")));

        // Each tab is paired with its products in sorted order, matching what Tiles returns.
        foreach (var (tab, products) in new[] {
            ("Board", new[] { "dice-garden", "harbour-traders", "iron-frontier" }),
            ("Family", new[] { "dice-garden", "harbour-traders", "tiny-kingdoms" }),
            ("Gamer", new[] { "iron-frontier", "starlit-detectives" }) })
        {
            game.Run("click " + tab);
            Until(game, () => Tiles(game.Run("screen")).SequenceEqual(products), "the " + tab + " products");
        }

        game.Run("click \"Tile iron-frontier\"");
        game.Player.Wait(0.5f);
        var details = game.Run("screen");
        Assert.Contains("text Description: Lay track across a continent", details);
        // The details view shows no tiles.
        Assert.Empty(Tiles(details));
        // The click command's output reports the URL the game opened.
        Assert.Contains("OpenURL https://stores.example/steam/app/100004", game.Run("click Store"));

        game.Run("click Back");
        Until(game, () => Tiles(game.Run("screen")).Contains("iron-frontier"), "the list again");
        game.Run("click Close");
        game.Player.Wait(0.5f);
        Assert.DoesNotContain("button Tile", game.Run("screen"));
        // Closing the popup is recorded as a screen change whose previous navigation action is
        // click_close.
        Until(game, () => Event("SCREEN_DISPLAY", "screen_previous_nav_action", "click_close") != null, "the close in analytics");
        Assert.NotNull(Event("SCREEN_DISPLAY", "screen_current", "crosspromo_game_details"));
    }

    /// <summary>A product without details opens its store page straight from its tile.</summary>
    [Fact]
    public void AProductWithoutDetailsOpensItsStorePage()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Run("call LLTitleRoot.MoreGamesPressed");
        // The popup shows whichever list arrives last: let the featured one come first.
        Until(game, () => Tiles(game.Run("screen")).Length > 0, "the featured products");
        game.Run("click Family");
        Until(game, () => Tiles(game.Run("screen")).Contains("tiny-kingdoms"), "the family products");
        // A product without details opens its store page straight from the tile click.
        Assert.Contains("OpenURL https://stores.example/steam/app/100005", game.Run("click \"Tile tiny-kingdoms\""));
        // The list stays up after that click, since no details view opened.
        Assert.Contains("button Tile dice-garden", game.Run("screen"));
    }

    [Fact]
    public void MoreGamesWithoutTheCatalogueShowsAMessageAndCloses()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        // Lists fetched by an earlier game in this process would be shown from the cache.
        ((IDictionary)typeof(CrossPromoCacheManager).GetField("_lists", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        // Pointing the server variable away from the fixture's address makes the catalogue fetch
        // fail.
        Environment.SetEnvironmentVariable("STUBS_HTTP_SERVER", "http://127.0.0.1:9");
        try
        {
            game.Run("call LLTitleRoot.MoreGamesPressed");
            Until(game, () => game.Run("screen").Contains("Unable to show more Games"), "the message");
        }
        finally
        {
            // Restored in finally, and the cache cleared again, so later tests fetch from the
            // fixture's server and see nothing left from this run.
            Environment.SetEnvironmentVariable("STUBS_HTTP_SERVER", StubServerFixture.Address);
            ((IDictionary)typeof(CrossPromoCacheManager).GetField("_lists", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
        // The tabs never appear when the catalogue could not be fetched.
        Assert.DoesNotContain("toggle Featured", game.Run("screen"));
        game.Run("click OK");
        game.Player.Wait(1);
        Assert.DoesNotContain("Unable to show more Games", game.Run("screen"));
    }

    [Fact]
    public void BootScreenChangesAndALocalMatchReachTheAnalyticsSink()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(1);
        // Starts a local match, then pauses it and quits with Yes, which ends it as a resignation.
        game.Run("click LocalGame");
        game.Player.Wait(2);
        game.Run("click Start");
        game.RunUntil(() => GameHarness.Find<Game.Scenes.LLGameRoot>() != null, 10, "the match");
        game.Player.Wait(5);
        game.Run("click PauseButton");
        game.Player.Wait(1);
        game.Run("click QuitGame");
        game.Player.Wait(1);
        game.Run("click Yes");

        // Each second the pub/sub messages go out before the screen changes.
        Until(game, () => Event("MATCH_STOP", "end_reason", "resign") != null && Event("SCREEN_DISPLAY", "screen_current", "LLPauseScreenRoot") != null, "the match's end");
        var boot = Event("APP_BOOT", "launch_method", "boot");
        Assert.Equal("Standalone", (string)boot["event_properties"]["first_party"]);
        // The boot event's user id is the game's user UID.
        Assert.Equal(GameHarness.Resolve<UserService>().UserUID.ToString(), (string)boot["user_id"]);
        Assert.NotNull(Event("SCREEN_DISPLAY", "screen_current", "LLTitleDesktopRoot"));
        Assert.NotNull(Event("SCREEN_DISPLAY", "screen_current", "LLGameModeSelectDialogDesktopRoot"));
        Assert.Equal("ingame", Event("SCREEN_DISPLAY", "screen_current", "LLPauseScreenRoot")["event_properties"]["context"].ToString());
        var start = Event("MATCH_START", "mode", "solo");
        Assert.False((bool)start["event_properties"]["is_tutorial"]);
        // The same match session id on start and stop ties both events to one match.
        Assert.Equal(start["event_properties"]["match_session_id"].ToString(),
            Event("MATCH_STOP", "end_reason", "resign")["event_properties"]["match_session_id"].ToString());
    }

    /// <summary>An Android player boots to the title with the Android network config; its events go
    /// through the mobile analytics client to the sink.</summary>
    [Fact]
    public void AnAndroidPlayerBootsWithItsConfigAndSendsAnalyticsThroughTheMobileClient()
    {
        // The platform is set before the harness is built, so the game boots with the Android
        // settings.
        Environment.SetEnvironmentVariable("STUBS_PLATFORM", "Android");
        using var game = new GameHarness();
        game.RunToTitle();
        Assert.Equal("game-android", GameHarness.Resolve<RentaBex.Common.Plugin.Domain.Data.NetworkParameters>().ClientId);
        Assert.IsType<Shared.Scripts.NBS.AmplitudeAnalytics>(GameHarness.Resolve<IAnalytics>());
        game.Player.Wait(30);
        Until(game, () => Event("APP_BOOT", "launch_method", "boot") != null, "the boot event");
        var boot = Event("APP_BOOT", "launch_method", "boot");
        Assert.Equal("Android", (string)boot["platform"]);
        Assert.Equal("GooglePlay", (string)boot["event_properties"]["first_party"]);
    }

    /// <summary>A config the publisher puts on the config service is applied to its settings at start.</summary>
    [Fact]
    public void APublishedRemoteConfigIsAppliedToTheSettingsAtStart()
    {
        // The static setting is saved here and restored in finally, as other games in this process
        // read it.
        var url = CalmeFenGlobalSettings.HelpshiftFAQURL;
        try
        {
            // Publishes a config that changes only the FAQ address.
            Http.PutAsync("/api/config/loveletter/calmefen", new StringContent("{\"HelpshiftFAQURL\": \"http://127.0.0.1/faq\"}")).Result.EnsureSuccessStatusCode();
            using var game = new GameHarness();
            game.RunToTitle();
            // The config is applied after start, so this waits until the setting changes.
            Until(game, () => CalmeFenGlobalSettings.HelpshiftFAQURL == "http://127.0.0.1/faq", "the config applied");
            game.Run("click Settings");
            game.Player.Wait(1);
            // The support button opens the address from the published config.
            Assert.Contains("OpenURL http://127.0.0.1/faq", game.Run("click Support"));
        }
        finally
        {
            // Resets the published config to empty so later games start with none.
            Http.PutAsync("/api/config/loveletter/calmefen", new StringContent("{}")).Result.EnsureSuccessStatusCode();
            CalmeFenGlobalSettings.HelpshiftFAQURL = url;
        }
    }

    [Fact]
    public void AnAchievementEarnedInAMatchReachesTheAnalyticsSink()
    {
        using var game = new GameHarness();
        GameTests.WinAOneTokenMatchByARightGuardGuess(game);
        Until(game, () => Event("ACHIEVEMENT_UNLOCK", "achievement_id", "guard_guess") != null, "the achievement's event");
    }

    [Fact]
    public void ATutorialStepReachesTheAnalyticsSink()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(1);
        game.Run("click Tutorial");
        game.RunUntil(() => game.Run("screen").Contains("button TapToContinue"), 15, "the tutorial's first message");
        Until(game, () =>
        {
            // Taps through the tutorial's messages while waiting for the step's event.
            if (game.Run("screen").Contains("button TapToContinue")) game.Run("click TapToContinue");
            return Event("TUTORIAL_STEP", "step_id", "0000tut_start") != null;
        }, "the first tutorial step");
        var step = Event("TUTORIAL_STEP", "step_id", "0000tut_start")["event_properties"];
        Assert.Equal("COMPLETED", (string)step["step_status"]);
        Assert.False((bool)step["is_tuto_complete"]);
        // The tutorial's match is reported as a tutorial.
        Assert.NotNull(Event("MATCH_START", "is_tutorial", "true"));
    }

    [Fact]
    public void ASoakRunSendsNoMatchEvents()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Player.Wait(2);
        game.Run("call LLTitleRoot.SoakPressed");
        // A soak match runs on its own; up to 600 seconds are allowed for it to reach the results.
        game.RunUntil(() => GameHarness.Find<LoveLetter.Scenes.LLResultsSceneRoot>() != null, 600, "a soak match's end");
        // Events go out in order: the results screen comes after the match's end.
        Until(game, () => Event("SCREEN_DISPLAY", "screen_current", "LLResultsSceneRoot") != null, "the results screen in analytics");
        // No event of this game's session has a type starting with MATCH_.
        Assert.DoesNotContain(Events(), e => ((string)e["event_type"]).StartsWith("MATCH_"));
    }

    [Fact]
    public void AnExceptionLoggedDuringPlayReachesTheCrashSink()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        string user = GameHarness.Resolve<UserService>().UserUID.ToString();
        // A logged error by itself produces no crash report; the single-report check below relies
        // on that.
        Debug.LogError("an error is a breadcrumb, not a report");
        game.Player.Wait(0.1f);
        try { throw new InvalidOperationException("deck ran out"); }
        catch (InvalidOperationException e) { Debug.LogException(e); }

        JsonNode report = null;
        // Reports are matched by this game's user id, since the crash sink holds reports from
        // every game.
        Until(game, () => (report = Sink("crashes").LastOrDefault(r => (string)r["events"][0]["user"]["id"] == user)) != null, "the crash report");
        // Exactly one report for this user, the one for the logged exception.
        Assert.Single(Sink("crashes"), r => (string)r["events"][0]["user"]["id"] == user);
        var exception = report["events"][0]["exceptions"][0];
        // The report's message field holds the exception's type name.
        Assert.Equal("InvalidOperationException", (string)exception["message"]);
        // The error class and first stack frame point at the test method where the exception was
        // thrown.
        Assert.Equal(nameof(PlatformTests), (string)exception["errorClass"]);
        Assert.Equal(nameof(AnExceptionLoggedDuringPlayReachesTheCrashSink), (string)exception["stacktrace"][0]["method"]);
        Assert.Equal("Production", (string)report["events"][0]["app"]["releaseStage"]);
    }
}
