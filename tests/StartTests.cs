/*
 * Drives the game from boot through the title screen with one GameHarness per test. Each test
 * sends text commands such as call, click, type, key and screen through Run, and advances time
 * with Player.Wait before checking the screen dump, PlayerPrefs or static game state. Every
 * harness is disposed through using. The settings test passes the first harness's DataPath to a
 * second harness to show that saved choices survive a restart. The desktop test sets
 * STUBS_PLATFORM before it builds its harness.
 */
using System;
using System.Linq;
using Game.Scenes;
using Shared.Scripts.Services;
using UnityEngine;
using Xunit;

/// <summary>J1 boot, J2 title, J10 settings, J11 support, J17 exit (issue 4).</summary>
public class StartTests
{
    [Fact]
    public void BootShowsTheSplashThenOpensTheTitle()
    {
        using var game = new GameHarness();
        // Waiting half a second less than MinSplashTime keeps the clock inside the splash, so no
        // title root may exist yet.
        game.Player.Wait(LoveLetterGlobalSettings.MinSplashTime - 0.5f);
        Assert.Null(GameHarness.Find<LLTitleRoot>());
        var title = game.RunToTitle();
        // PlayIntro is the entry type a fresh boot is expected to pass to the title.
        Assert.Equal(LLTitleRoot.EntryType.PlayIntro, title.Parameter);
        Assert.Contains("LLTitleDesktopRoot", game.Run("screen"));
    }

    [Fact]
    public void AnExceptionLoggedWhileLoadingKeepsTheBootOnTheErrorScreen()
    {
        using var game = new GameHarness();
        game.Player.Wait(0.5f);
        // The exception is logged while the splash is still showing. Waiting three seconds past
        // MinSplashTime then shows that the error holds the boot screen rather than just delaying
        // the title.
        Debug.LogException(new InvalidOperationException("broken data"));
        game.Player.Wait(LoveLetterGlobalSettings.MinSplashTime + 3);

        Assert.Null(GameHarness.Find<LLTitleRoot>());
        var boot = GameHarness.Find<BootSceneRoot>();
        // Reads private BootSceneRoot fields by name, so renaming _exception or _enLabel breaks
        // this test; an alpha of 1 means the error group is fully visible.
        Assert.Equal(1f, GameHarness.Field<CanvasGroup>(boot, "_exception").alpha);
        Assert.Contains("unexpected error", GameHarness.Field<TMPro.TMP_Text>(boot, "_enLabel").text);
        Assert.Contains("OpenURL " + CalmeFenGlobalSettings.HelpshiftFAQURL, game.Run("click Support"));
    }

    [Fact]
    public void TitleOverlaysOpenAndTheBackKeyClosesThem()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        // Each title call is paired with the overlay root it should open. Every pass checks that
        // the overlay opens and that Escape closes it, waiting one second after each step so
        // transitions finish.
        foreach (var (press, overlay) in new[] { ("SettingsPressed", "LLSettingsRoot"), ("NordadexPressed", "NordadexSSORoot"), ("LeaderboardPressed", "LLLeaderboardRoot") })
        {
            game.Run("call LLTitleRoot." + press);
            game.Player.Wait(1);
            Assert.Contains(overlay, game.Run("screen"));
            game.Run("key Escape");
            game.Player.Wait(1);
            Assert.DoesNotContain(overlay, game.Run("screen"));
        }
    }

    [Fact]
    public void SettingsChangeVolumeSpeedAndLanguageAndKeepThemAfterARestart()
    {
        // DataPath is kept so the second harness starts from the same stored data.
        string dataPath;
        using (var game = new GameHarness())
        {
            dataPath = game.DataPath;
            game.RunToTitle();
            game.Run("call LLTitleRoot.SettingsPressed");
            game.Player.Wait(1);
            game.Run("type SFXVolume 0.25");
            game.Run("type MusicVolume 0.5");
            game.Run("type Performance 2");
            game.Run("click FastMode");
            game.Run("click LanguageRight");
            game.Player.Wait(0.5f);
            var screen = game.Run("screen");
            Assert.Contains("text Title: Einstellungen", screen);
            Assert.Contains("text Language: Deutsch", screen);
            // The -1 defaults make a missing key fail the check instead of matching a stored zero.
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("music_volume", -1));
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("sfx_volume", -1));
            Assert.Equal(2, PlayerPrefs.GetInt("fps_performance_mode", -1));
            Assert.True(LoveLetterGlobalSettings.FastModeEnabled);
            game.Run("click Close");
            game.Player.Wait(1);
        }
        using (var again = new GameHarness(dataPath))
        {
            again.RunToTitle();
            again.Run("call LLTitleRoot.SettingsPressed");
            again.Player.Wait(1);
            // After the restart only the language is checked; the other values were asserted
            // through PlayerPrefs in the first run.
            Assert.Contains("text Language: Deutsch", again.Run("screen"));
        }
    }

    /// <summary>A Windows player's title opens the desktop settings.</summary>
    [Fact]
    public void DesktopSettingsSetWindowModeMonitorAndPauseOnFocusLoss()
    {
        Environment.SetEnvironmentVariable("STUBS_PLATFORM", "WindowsPlayer");
        using var game = new GameHarness();
        game.RunToTitle();
        game.Run("click Settings");
        game.Player.Wait(1);
        var screen = game.Run("screen");
        Assert.Contains("LLDesktopSettingsRoot", screen);
        Assert.Contains("dropdown Monitor: Monitor 0", screen);

        game.Run("click Windowed");
        game.Player.Wait(0.5f);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        // Windowed mode is expected to shrink the window below the display width. A second click
        // returns to borderless full-screen at the full system width.
        Assert.True(Screen.width < Display.main.systemWidth);
        game.Run("click Windowed");
        game.Player.Wait(0.5f);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        Assert.Equal(Display.main.systemWidth, Screen.width);
        Assert.Contains("dropdown ScreenMode: Borderless Windowed", game.Run("screen"));

        game.Run("click PauseOutOfFocus");
        // MusicDown is expected to leave the stored music volume at 0.4, which is compared to
        // three decimal places to absorb float rounding.
        game.Run("click MusicDown");
        Assert.Equal(1, PlayerPrefs.GetInt("pause_when_out_of_focus"));
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("music_volume"), 3);
        game.Run("click LanguageRight");
        Assert.Contains("text Language: Deutsch", game.Run("screen"));
    }

    /// <summary>Every language the settings offer holds every term of the English one.</summary>
    [Fact]
    public void EveryLanguageHoldsEveryTermOfTheEnglish()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        var localisation = GameHarness.Resolve<Game.Localisation.LLLocalisationService>();
        localisation.SetLanguage(Shared.Scripts.Localize.NMSystemLanguage.English);
        // The English keys are the reference list. Each supported language is switched to in turn,
        // and every missing key is reported as "language: key", so one failure lists all the gaps
        // at once.
        var keys = localisation.CurrentLanguageData.m_langItems.m_items.Select(i => i.m_key).ToList();
        foreach (var language in Game.Localisation.LLLocalisationService.GetSupportedLanguages())
        {
            localisation.SetLanguage(language);
            Assert.Empty(keys.Where(k => !localisation.TermExists(k)).Select(k => language + ": " + k));
        }
    }

    [Fact]
    public void SupportAndCreditsOpenFromTheSettings()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Run("call LLTitleRoot.SettingsPressed");
        game.Player.Wait(1);
        Assert.Contains("OpenURL " + CalmeFenGlobalSettings.HelpshiftFAQURL, game.Run("click Support"));
        game.Run("click Credits");
        game.Player.Wait(1);
        Assert.Contains("LLCreditsRoot", game.Run("screen"));
        // The path form aims at the Close inside the credits root, not the settings Close.
        game.Run("click LLCreditsRoot/Close");
        game.Player.Wait(1);
        Assert.DoesNotContain("LLCreditsRoot", game.Run("screen"));
    }

    [Fact]
    public void TheExitDialogCancelsOrQuits()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Run("click Exit");
        game.Player.Wait(1);
        Assert.Contains("text Message: Do you really want to quit?", game.Run("screen"));
        game.Run("click Cancel");
        game.Player.Wait(1);
        Assert.False(EngineLoop.IsQuitting);
        Assert.DoesNotContain("LLExitGameRoot", game.Run("screen"));

        // Escape is expected to reopen the exit dialog, this time so that Quit can be clicked.
        game.Run("key Escape");
        game.Player.Wait(1);
        game.Run("click Quit");
        Assert.True(EngineLoop.IsQuitting);
    }
}
