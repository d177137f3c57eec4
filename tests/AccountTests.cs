/*
 * Drives the game's account, leaderboard, score-posting, cloud-achievement and invite flows end to
 * end against the server at the fixture's address, and checks the results both on screen and
 * through the server's own API. The game is worked through GameHarness command strings (call,
 * click, type, screen), while the static HttpClient acts as other players' games and reaches the
 * server's test routes to seed boards, link buddies, read sent mail and expire tokens. Server
 * replies take real time, so every wait goes through Settle, which steps the engine until a
 * condition holds or fails the test on a time limit. Each test makes its own logins with a random
 * suffix, so tests sharing one server never collide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Game.Achievements;
using Game.CoreLogic;
using Game.Scenes;
using LoveLetter.Scenes;
using Shared.Nordadex;
using Shared.Scripts;
using Shared.Scripts.Achievements;
using Shared.Scripts.Services;
using Stubs;
using UnityEngine;
using Xunit;

/// <summary>J12 accounts, J13 leaderboard, J14 score posting, J15 achievements in the cloud, the
/// invite screen's friends (issue 7). The account screens are driven as a player does: typing into
/// their fields and pressing their buttons; the shared OK and yes/no dialogs through their roots.</summary>
public class AccountTests : IClassFixture<StubServerFixture>
{
    /// <summary>
    /// Every account the tests create uses this one password, so sign-in helpers and password-grant
    /// token requests can rebuild the credentials from the login alone; the sign-up form accepts
    /// it, unlike the weak passwords tried further down.
    /// </summary>
    const string Password = "Tr1cky-Pass";
    /// <summary>
    /// Shared by all tests; the relative paths passed to Send, Token and Mails resolve against the
    /// fixture's address.
    /// </summary>
    static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(StubServerFixture.Address) };

    // ---- driving the game: network answers take real time, so frames run with the clock moving ----

    static void Settle(Func<bool> condition, string what, double seconds = 30)
    {
        // The condition is checked before any frame runs, so one that already holds returns at
        // once without stepping the engine.
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            // Fails the test with the awaited thing in its message, e.g. "timed out waiting for my
            // place", once the limit (30 seconds unless given) has passed.
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
            EngineLoop.Step();
            // A real sleep between frames gives the server's replies wall-clock time to arrive,
            // since stepping alone would not advance real time.
            Thread.Sleep(1);
        }
    }

    static string Shows(GameHarness game, string line)
    {
        string screen = null;
        // The assignment inside the lambda keeps the dump that finally contained the line, so
        // callers can assert more about that same screen without reading it again.
        Settle(() => (screen = game.Run("screen")).Contains(line), line);
        return screen;
    }

    static void CloseMessage(GameHarness game, string message)
    {
        // The message must be on screen before OK is pressed, or the click could reach no dialog.
        Shows(game, "text Message: " + message);
        game.Player.Wait(1);
        game.Run("click Dialog/OK");
    }

    /// <summary>
    /// The "N" format has no hyphens, so this is the prefix plus eight hex digits, e.g. "ann"
    /// becomes "ann" followed by eight characters; unique logins keep accounts on the shared server
    /// apart.
    /// </summary>
    static string NewLogin(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    internal static void OpenAccount(GameHarness game)
    {
        // Calls the title root's handler directly rather than clicking; the Close button showing
        // up marks the account screen as open.
        game.Run("call LLTitleRoot.NordadexPressed");
        Shows(game, "button Close");
    }

    static void SignUp(GameHarness game, string login, string email)
    {
        game.Run("click LogIn");
        Shows(game, "text Message: Do you already have an account?");
        // Answering No takes the sign-up path: email first, then login and password.
        game.Run("click Dialog/No");
        Shows(game, "input Email:");
        game.Run("type WelcomeDialog/Email " + email);
        game.Run("click WelcomeDialog/OK");
        Shows(game, "input Login:");
        game.Run("type LoginNamePasswordDialog/Login " + login);
        game.Run("type LoginNamePasswordDialog/Password " + Password);
        // OK stays non-interactable until both the login and the password have been checked, and
        // the login check waits on the server (see the taken-login test), so clicking earlier
        // would do nothing.
        Settle(() => UiDriver.FindActive("LoginNamePasswordDialog/OK").GetComponent<UnityEngine.UI.Button>().interactable, "the login and password checked");
        game.Run("click LoginNamePasswordDialog/OK");
        // Sign-up shows two messages in turn, the account created and then the sign-in, each
        // needing its own OK.
        CloseMessage(game, "Your account has been created.");
        CloseMessage(game, "You are signed in.");
        Shows(game, "button LogOut");
    }

    /// <summary>
    /// Stops right after submitting the login, so callers can go on to the password, to
    /// forgot-password, or to the unknown-account message.
    /// </summary>
    static void EnterLogin(GameHarness game, string loginOrEmail)
    {
        game.Run("click LogIn");
        Shows(game, "text Message: Do you already have an account?");
        game.Run("click Dialog/Yes");
        Shows(game, "input LoginOrEmail:");
        game.Run("type LoginDialog/LoginOrEmail " + loginOrEmail);
        game.Run("click LoginDialog/OK");
    }

    internal static void SignIn(GameHarness game, string loginOrEmail)
    {
        EnterLogin(game, loginOrEmail);
        Shows(game, "input Password:");
        game.Run("type PasswordDialog/Password " + Password);
        game.Run("click PasswordDialog/OK");
        CloseMessage(game, "You are signed in.");
        Shows(game, "button LogOut");
    }

    /// <summary>Opens the leaderboard from the title and waits for its first page and the panel's scale-in.</summary>
    static LLLeaderboardRoot OpenLeaderboard(GameHarness game, LeaderboardService board)
    {
        game.Run("call LLTitleRoot.LeaderboardPressed");
        var root = GameHarness.Find<LLLeaderboardRoot>();
        game.Player.Wait(1);
        // Both must hold: the service has a first page and the root has finished loading it.
        Settle(() => board.Leaderboard != null && !root.IsLoading(), "the top page");
        // A page asked for at the bottom of the first one may follow at once.
        game.Player.Wait(0.5f);
        // Waits out that follow-up page too, so callers start from a still list.
        Settle(() => !root.IsLoading(), "the pages after the top one");
        return root;
    }

    /// <summary>Drags the list toward the footer (its top) or header (its bottom) until a page loads, as a
    /// user drags on to the end of a long list.</summary>
    static void DragToEnd(GameHarness game, string onto, Func<bool> loading)
    {
        // At most 40 drags of 0.05 seconds each; it stops as soon as the loading check returns
        // true and never fails by itself, leaving the callers' Settle to report a page that never
        // came.
        for (int i = 0; i < 40 && !loading(); i++)
        {
            game.Run("drag Content " + onto);
            game.Player.Wait(0.05f);
        }
    }

    // ---- the backend as other players' games and the tests' own routes reach it ----

    static JsonNode Send(HttpMethod method, string path, string token, object body)
    {
        // A null body sends no content and a null token sends no Authorization header, which the
        // server's test routes under /backend rely on.
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        if (token != null) request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        var response = Http.Send(request);
        var text = response.Content.ReadAsStringAsync().Result;
        // Any non-success status fails the test with the path and the response text.
        Assert.True(response.IsSuccessStatusCode, path + ": " + text);
        // An empty response body gives null, so callers whose route returns nothing get no parse
        // error.
        return text.Length == 0 ? null : JsonNode.Parse(text);
    }

    /// <summary>
    /// Posts a form-encoded grant with the tests' client id and returns its access token; callers
    /// pass either the client-credentials grant or a password grant built from a login and
    /// Password.
    /// </summary>
    static string Token(string form) =>
        (string)Http.PostAsync("/oauth/token", new StringContent(form + "&client_id=tests", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded"))
            .Result.Content.ReadFromJsonAsync<JsonObject>().Result["access_token"];

    /// <summary>An account made, and a score published, by another player's game; returns its id.</summary>
    static int OtherPlayer(string login, int? score = null)
    {
        // The email is always the login at example.com, which the tests later use to read that
        // account's mail.
        var user = Send(HttpMethod.Post, "/api/v1/users", Token("grant_type=client_credentials"), new { login, password = Password, email = login + "@example.com" });
        if (score != null)
            Send(HttpMethod.Post, "/api/v1/games/loveletter/leaderboards/total_score/ever", Token($"grant_type=password&username={login}&password={Password}"), new { score });
        return (int)user["userId"];
    }

    /// <summary>Seeds the board with 40 more players and gives back a score that ranks about 30th.</summary>
    static int MidBoardScore()
    {
        // Adds 40 scored players to the board so it is long enough to page through.
        Send(HttpMethod.Post, "/backend/seed", null, new { game = "loveletter", board = "total_score", count = 40 });
        // Reads the single entry at start 29, about the 30th place, so a player given that score
        // sits well below the top and GoToMe has to move the window.
        return (int)Send(HttpMethod.Get, "/api/v1/games/loveletter/leaderboards/total_score/ever?start=29&size=1", Token("grant_type=client_credentials"), null)["elements"][0]["score"];
    }

    /// <summary>
    /// Lists the mail the server has sent to one address; the address is escaped for the query
    /// string.
    /// </summary>
    static JsonArray Mails(string to) => (JsonArray)Send(HttpMethod.Get, "/backend/mails?to=" + Uri.EscapeDataString(to), null, null);

    // ---- the jobs ----

    [Fact]
    public void SignUpResendActivationSignOutSignInAgainAndResetThePassword()
    {
        // The email is derived from the login, as OtherPlayer does for other players.
        string login = NewLogin("ann"), email = login + "@example.com";
        using var game = new GameHarness();
        game.RunToTitle();
        OpenAccount(game);
        SignUp(game, login, email);
        var screen = Shows(game, "text Name: " + login);
        Assert.Contains("text Email: " + email, screen);
        // A new account starts with its email unconfirmed.
        Assert.Contains("text Validated: Email not confirmed", screen);
        Assert.Equal(login, GameHarness.Resolve<UserService>().Username);

        game.Run("click ResendActivationEmail");
        CloseMessage(game, "An activation email has been sent.");
        // Two activation mails: the one sent at sign-up and the one the resend button just sent.
        Assert.Equal(2, Mails(email).Count(m => (string)m["subject"] == "Activate your account"));

        game.Run("click LogOut");
        Shows(game, "button LogIn");
        Assert.False(GameHarness.Resolve<UserService>().IsLoggedIn());

        EnterLogin(game, login);
        Shows(game, "button ForgotPassword");
        // The reset mail is only sent; until it is confirmed, the old password still signs in, as
        // the next steps show.
        game.Run("click PasswordDialog/ForgotPassword");
        CloseMessage(game, "A password reset email has been sent.");
        Assert.Contains(Mails(email), m => (string)m["subject"] == "Reset your password");
        game.Run("type PasswordDialog/Password " + Password);
        game.Run("click PasswordDialog/OK");
        CloseMessage(game, "You are signed in.");
        Shows(game, "text Name: " + login);
        // The user service and the account service both report the same signed-in user.
        Assert.Equal(login, GameHarness.Resolve<NordadexService>().CurrentUser.LoginName);
    }

    [Fact]
    public void LeaderboardShowsTheTopGoesToMeAndPagesBothWays()
    {
        var login = NewLogin("lb");
        int me = OtherPlayer(login, MidBoardScore());
        using var game = new GameHarness();
        game.RunToTitle();
        OpenAccount(game);
        SignIn(game, login);
        // The account screen is closed and allowed a second to go before the leaderboard is opened
        // from the title.
        game.Run("click Close");
        game.Player.Wait(1);

        var board = GameHarness.Resolve<LeaderboardService>();
        var root = OpenLeaderboard(game, board);
        // With the seeded players the first page is full.
        Assert.True(board.Leaderboard.Count >= board.PageSize);
        int total = board.GetLeaderboardSize().Value;
        Assert.Equal(1, board.Leaderboard[0].Rank);
        // The newline keeps "Rank: 1" from also matching ranks 10 to 19.
        Assert.Contains("text Rank: 1\n", Shows(game, "text Total: " + total));

        game.Run("click GoToMe");
        // GoToMe replaces the window with one holding this player's entry; the rank check after it
        // shows the window no longer starts at the top.
        Settle(() => board.Leaderboard.Any(e => e.Id == me) && !root.IsLoading(), "my place");
        Assert.True(board.Leaderboard[0].Rank > 1);
        Shows(game, "text Name: " + login);

        // Dragging the list down to its top loads the ranks before the window, up to its bottom those after.
        int first = board.Leaderboard[0].Rank;
        // The drag stops once a page starts loading, or once the earlier ranks have already
        // arrived.
        DragToEnd(game, "Footer", () => root.IsLoading() || board.Leaderboard[0].Rank < first);
        Settle(() => board.Leaderboard[0].Rank < first && !root.IsLoading(), "the page before");
        game.Run("click GoToTop");
        Settle(() => board.Leaderboard[0].Rank == 1 && !root.IsLoading(), "the top again");
        game.Player.Wait(1);
        int last = board.Leaderboard.Last().Rank;
        // Same as above toward the header, this time waiting for ranks after the window's last
        // one.
        DragToEnd(game, "Header", () => root.IsLoading() || board.Leaderboard.Last().Rank > last);
        Settle(() => board.Leaderboard.Last().Rank > last && !root.IsLoading(), "the page after");
        // After GoToTop and one page after it, the ranks run 1, 2, 3 and so on with no gap or
        // repeat, so the appended page continues the top page exactly.
        Assert.Equal(Enumerable.Range(1, board.Leaderboard.Count), board.Leaderboard.Select(e => e.Rank));
        Shows(game, "text Rank: " + board.Leaderboard.Last().Rank + "\n");
    }

    /// <summary>A board nobody has a score on opens empty and closes, and nothing throws.</summary>
    [Fact]
    public void AnEmptyLeaderboardOpensAndClosesWithoutAnException()
    {
        // The board name is a static setting shared by every game in the process, so it is saved
        // here and restored in finally; a fresh unique name gives a board with no scores.
        var name = CalmeFenGlobalSettings.LeaderboardName;
        CalmeFenGlobalSettings.LeaderboardName = NewLogin("empty");
        try
        {
            using var game = new GameHarness();
            game.RunToTitle();
            game.Run("click Leaderboard");
            Shows(game, "text Total: 0");
            game.Player.Wait(2);
            game.Run("click Close");
            game.Player.Wait(1);
            // The leaderboard root is gone from the screen dump once it has closed.
            Assert.DoesNotContain("LLLeaderboardRoot", game.Run("screen"));
            // The game's log in its data path must mention no exception from opening or closing
            // the empty board.
            Assert.DoesNotContain("Exception", File.ReadAllText(Path.Combine(game.DataPath, "log.txt")));
        }
        finally { CalmeFenGlobalSettings.LeaderboardName = name; }
    }

    [Fact]
    public void TheInviteScreenListsTheBackendBuddies()
    {
        string login = NewLogin("host"), friend1 = NewLogin("fa"), friend2 = NewLogin("fb");
        OtherPlayer(login);
        OtherPlayer(friend1);
        OtherPlayer(friend2);
        // Both buddy links are made through the server's test route, from the host to each friend.
        Send(HttpMethod.Post, "/backend/buddies", null, new { user = login, buddy = friend1 });
        Send(HttpMethod.Post, "/backend/buddies", null, new { user = login, buddy = friend2 });
        using var game = new GameHarness();
        game.RunToTitle();
        OpenAccount(game);
        SignIn(game, login);
        game.Run("click Close");
        game.Player.Wait(1);

        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(1);
        game.Run("call LLGameModeSelectDialogRoot.PlayOnlineGame false");
        Shows(game, "button CreateRoom");
        game.Run("click CreateRoom");
        Shows(game, "button InviteFriends");
        game.Run("click InviteFriends");
        // Waiting for the second friend and then checking the first in the same dump shows both on
        // one list.
        var screen = Shows(game, "text FriendName: " + friend2);
        Assert.Contains("text FriendName: " + friend1, screen);
    }

    /// <summary>The match itself cannot yet be played through the player's commands (the game
    /// scene is being finished), so the test ends one as UIDelegate.Exit does: a two-seat local
    /// game won by the signed-in player, on to the results screen.</summary>
    [Fact]
    public void TheResultsScreenPostsTheSignedInPlayersScoreToTheLeaderboard()
    {
        var login = NewLogin("res");
        int me = OtherPlayer(login);
        using var game = new GameHarness();
        game.RunToTitle();
        OpenAccount(game);
        SignIn(game, login);
        game.Run("click Close");
        game.Player.Wait(1);

        // The shared helper plays a two-seat match to a win for the signed-in player, as the
        // summary above explains.
        GameTests.WinAOneTokenMatchByARightGuardGuess(game);
        game.Run("click Dismiss");
        game.RunUntil(() => GameHarness.Find<LLResultsSceneRoot>() != null, 60, "the results");
        // The first player in the results' state is the signed-in player, whose score was posted.
        var you = GameHarness.Find<LLResultsSceneRoot>().Parameter.gameState.Players[0];
        var token = Token($"grant_type=password&username={login}&password={Password}");
        JsonNode saved = null;
        // Polls the game's saved data until ScoreToDate appears; the server holds it as a string,
        // hence the parse below.
        Settle(() => (saved = Send(HttpMethod.Get, "/api/v1/games/loveletter/data", token, null))["ScoreToDate"] != null, "the score saved");
        int total = int.Parse((string)saved["ScoreToDate"]);
        // The posted total is the round score for two players, plus the position score for first
        // place (position 0) of two, plus the player's accolade score.
        Assert.Equal(Scoring.GetRoundScoreTotal(you.Score, 2, false) + Scoring.GetGamePositionScore(0, 2, false) + you.AccoladeScore, total);

        Shows(game, "button Continue");
        game.Run("click Continue");
        game.RunToTitle();
        var board = GameHarness.Resolve<LeaderboardService>();
        OpenLeaderboard(game, board);
        game.Run("click GoToMe");
        Settle(() => board.Leaderboard.Any(e => e.Id == me), "my place");
        // The entry found by id on the board carries the same total the game saved.
        Assert.Equal(total, board.Leaderboard.First(e => e.Id == me).Score);
        // The name line directly followed by the score line ties the total to this player on
        // screen.
        Assert.Contains("text Name: " + login + "\ntext Score: " + total + "\n", game.Run("screen"));
    }

    [Fact]
    public void AnAchievementEarnedWhileSignedInIsSavedToTheBackendAndReadBackOnAnotherDevice()
    {
        var login = NewLogin("ach");
        OtherPlayer(login);
        using (var game = new GameHarness())
        {
            game.RunToTitle();
            OpenAccount(game);
            SignIn(game, login);
            game.Run("click Close");
            game.Player.Wait(1);
            GameTests.WinAOneTokenMatchByARightGuardGuess(game);
            var token = Token($"grant_type=password&username={login}&password={Password}");
            // The achievement reaches the backend inside the saved data's achievement_data0
            // string; it counts once guard_guess shows up there.
            Settle(() => ((string)Send(HttpMethod.Get, "/api/v1/games/loveletter/data", token, null)["achievement_data0"])?.Contains("guard_guess") == true, "the cloud save");
        }

        // Another device: a first session signs in (quitting saves the local achievement data),
        // the next one reads the backend's back in.
        var device = Directory.CreateTempSubdirectory("game-test").FullName;
        using (var game = new GameHarness(device))
        {
            game.RunToTitle();
            OpenAccount(game);
            SignIn(game, login);
            // In the session that signs in, the achievement still counts zero: the backend's data
            // is not read back into that running session.
            Assert.Equal(0, ((LLAccolade)GameHarness.Resolve<AchievementService>().GetAchievement("guard_guess").currentState).RepeatableData.totalCount);
        }
        using (var game = new GameHarness(device))
        {
            game.RunToTitle();
            var achievements = GameHarness.Resolve<AchievementService>();
            // The null checks wait until the achievement service knows guard_guess at all before
            // reading its count.
            Settle(() => ((LLAccolade)achievements.GetAchievement("guard_guess")?.currentState)?.RepeatableData.totalCount == 1, "the cloud load");
        }

        // A launch that keeps the sign-in but has no achievement data saved (the last session ended
        // before it could save them) reads the backend's in too.
        var prefs = Path.Combine(device, "PlayerPrefs.json");
        // Only the achievement data key is removed; the sign-in kept in the same file stays.
        var kept = JsonNode.Parse(File.ReadAllText(prefs)).AsObject();
        kept.Remove("achievement_data");
        File.WriteAllText(prefs, kept.ToJsonString());
        using (var game = new GameHarness(device))
        {
            game.RunToTitle();
            var achievements = GameHarness.Resolve<AchievementService>();
            Settle(() => ((LLAccolade)achievements.GetAchievement("guard_guess")?.currentState)?.RepeatableData.totalCount == 1, "the cloud load without local data");
        }
    }

    // ---- the rules the jobs rest on ----

    [Fact]
    public void SignUpRefusesAMalformedEmailATakenOrMalformedLoginAndAShortOrWeakPassword()
    {
        var taken = NewLogin("tk");
        OtherPlayer(taken);
        using var game = new GameHarness();
        game.RunToTitle();
        OpenAccount(game);
        game.Run("click LogIn");
        Shows(game, "text Message: Do you already have an account?");
        game.Run("click Dialog/No");
        Shows(game, "input Email:");
        // An address with no @ is refused by the form itself, and the form stays up after the
        // message.
        game.Run("type WelcomeDialog/Email ann.example.com");
        game.Run("click WelcomeDialog/OK");
        CloseMessage(game, "Please enter a valid email address.");
        game.Run("type WelcomeDialog/Email " + NewLogin("ok") + "@example.com");
        game.Run("click WelcomeDialog/OK");
        Shows(game, "input Login:");

        // The OK button is found once; the checks below keep reading that same object.
        var ok = UiDriver.FindActive("LoginNamePasswordDialog/OK").GetComponent<UnityEngine.UI.Button>();
        game.Run("type LoginNamePasswordDialog/Login " + taken);
        game.Run("type LoginNamePasswordDialog/Password " + Password);
        // The taken-login note only appears after the server has answered the login check.
        Shows(game, "text LoginNote: This login is taken.");
        game.Run("type LoginNamePasswordDialog/Login " + NewLogin("new"));
        Shows(game, "text LoginNote: OK");
        Settle(() => ok.interactable, "both checked");
        // Four characters are refused at once (strength 0); longer ones by the strength check.
        foreach (var (weak, strength) in new[] { ("abcd", 0), ("abcdefgh", 1) })
        {
            game.Run("type LoginNamePasswordDialog/Password " + weak);
            // The button is disabled at once when the weak password is typed, and is still
            // disabled after the strength is shown.
            Assert.False(ok.interactable);
            // The trailing space keeps a strength of 1 from matching 10 or more.
            Assert.Contains("text PasswordNote: Password is too weak.", Shows(game, "slider PasswordStrength: " + strength + " "));
            Assert.False(ok.interactable);
        }

        // A login with a character the game refuses gets the game's own message, and the form,
        // back at once after it, stays up.
        game.Run("type LoginNamePasswordDialog/Login " + NewLogin("ann."));
        game.Run("type LoginNamePasswordDialog/Password " + Password);
        Settle(() => ok.interactable, "both checked");
        game.Run("click LoginNamePasswordDialog/OK");
        Shows(game, "text Message: Login cannot contain");
        game.Run("click Dialog/OK");
        Shows(game, "input Login:");
        // Waiting a second more shows the form does not close later on its own.
        game.Player.Wait(1);
        Assert.Contains("input Login:", game.Run("screen"));
        // No account was created, so no user is signed in.
        Assert.Null(GameHarness.Resolve<NordadexService>().CurrentUser);
    }

    [Fact]
    public void SignInRefusesAnUnknownAccountAndAWrongPassword()
    {
        var login = NewLogin("si");
        OtherPlayer(login);
        using var game = new GameHarness();
        game.RunToTitle();
        OpenAccount(game);
        // An unknown login brings the message and then the login dialog again.
        EnterLogin(game, NewLogin("nobody"));
        CloseMessage(game, "No account was found.");
        Shows(game, "input LoginOrEmail:");
        // Sign-in also takes the email address instead of the login.
        game.Run("type LoginDialog/LoginOrEmail " + login + "@example.com");
        game.Run("click LoginDialog/OK");
        Shows(game, "input Password:");
        // Prefixing "not-" makes the password wrong while keeping it well formed.
        game.Run("type PasswordDialog/Password not-" + Password);
        game.Run("click PasswordDialog/OK");
        CloseMessage(game, "Sign in failed.");
        Shows(game, "input Password:");
        // Cancel from the password dialog closes the whole sign-in screen and leaves the player
        // signed out.
        game.Run("click PasswordDialog/Cancel");
        game.Player.Wait(1);
        Assert.DoesNotContain("NordadexSSORoot", game.Run("screen"));
        Assert.False(GameHarness.Resolve<UserService>().IsLoggedIn());
    }

    [Fact]
    public void ASignInOutlivesARestartUntilThePasswordIsResetElsewhere()
    {
        var login = NewLogin("rs");
        int me = OtherPlayer(login, MidBoardScore());
        // One data folder shared by both sessions stands for one device across a restart.
        var data = Directory.CreateTempSubdirectory("game-test").FullName;
        using (var game = new GameHarness(data))
        {
            game.RunToTitle();
            OpenAccount(game);
            SignIn(game, login);
        }
        using (var game = new GameHarness(data))
        {
            game.RunToTitle();
            // The sign-in from the first session is still in force after the restart.
            Assert.True(GameHarness.Resolve<UserService>().IsLoggedIn());
            var board = GameHarness.Resolve<LeaderboardService>();
            var root = OpenLeaderboard(game, board);
            game.Run("click GoToMe");
            Settle(() => board.Leaderboard.Any(e => e.Id == me) && !root.IsLoading(), "my place, with the token renewed");

            // The password reset on another device drops every session of the account.
            Send(HttpMethod.Post, $"/api/v1/users/{me}/password/reset", Token("grant_type=client_credentials"), null);
            var mail = Mails(login + "@example.com").Last(m => (string)m["subject"] == "Reset your password");
            Send(HttpMethod.Post, "/api/v1/users/password/reset/confirm", null, new { token = (string)mail["token"], password = "N3w-" + Password });
            Send(HttpMethod.Post, "/backend/expire-tokens", null, null);
            // Moving to the top and back to this player makes the game ask the server again, which
            // is when the ended session shows up.
            game.Run("click GoToTop");
            Shows(game, "button GoToMe");
            game.Run("click GoToMe");
            // The expired session is reported in the scroll text, and the player ends up signed
            // out.
            Shows(game, "text _scrollText: Your session has expired. Please sign in again.");
            Assert.False(GameHarness.Resolve<UserService>().IsLoggedIn());
        }
    }
}
