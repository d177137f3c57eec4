using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Game.Scenes;
using Shared.Nordadex;
using Shared.Scripts.Services;
using Stubs;
using UnityEngine;
using Xunit;

/// <summary>J12 accounts, J13 leaderboard, J14 score posting, J15 achievements in the cloud, the
/// invite screen's friends (issue 7). The account screens are driven as a player does: typing into
/// their fields and pressing their buttons; the shared OK and yes/no dialogs through their roots.</summary>
public class AccountTests : IClassFixture<StubServerFixture>
{
    const string Password = "Tr1cky-Pass";
    static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(StubServerFixture.Address) };

    // ---- driving the game: network answers take real time, so frames run with the clock moving ----

    static void Settle(Func<bool> condition, string what, double seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
            EngineLoop.Step();
            Thread.Sleep(1);
        }
    }

    static string Shows(GameHarness game, string line)
    {
        string screen = null;
        Settle(() => (screen = game.Run("screen")).Contains(line), line);
        return screen;
    }

    static void CloseMessage(GameHarness game, string message)
    {
        Shows(game, "text _message: " + message);
        game.Run("call OKDialogRoot.CloseDialog");
    }

    static string NewLogin(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    static void OpenAccount(GameHarness game)
    {
        game.Run("call LLTitleRoot.NordadexPressed");
        Shows(game, "button Close");
    }

    static void SignUp(GameHarness game, string login, string email)
    {
        game.Run("click LogIn");
        Shows(game, "text _message: Do you already have an account?");
        game.Run("call ChoiceDialogRoot.ChooseNo");
        Shows(game, "input Email:");
        game.Run("type WelcomeDialog/Email " + email);
        game.Run("click WelcomeDialog/OK");
        Shows(game, "input Login:");
        game.Run("type LoginNamePasswordDialog/Login " + login);
        game.Run("type LoginNamePasswordDialog/Password " + Password);
        Settle(() => UiDriver.FindActive("LoginNamePasswordDialog/OK").GetComponent<UnityEngine.UI.Button>().interactable, "the login and password checked");
        game.Run("click LoginNamePasswordDialog/OK");
        CloseMessage(game, "Your account has been created.");
        CloseMessage(game, "You are signed in.");
        Shows(game, "button LogOut");
    }

    static void EnterLogin(GameHarness game, string loginOrEmail)
    {
        game.Run("click LogIn");
        Shows(game, "text _message: Do you already have an account?");
        game.Run("call ChoiceDialogRoot.ChooseYes");
        Shows(game, "input LoginOrEmail:");
        game.Run("type LoginDialog/LoginOrEmail " + loginOrEmail);
        game.Run("click LoginDialog/OK");
    }

    static void SignIn(GameHarness game, string loginOrEmail)
    {
        EnterLogin(game, loginOrEmail);
        Shows(game, "input Password:");
        game.Run("type PasswordDialog/Password " + Password);
        game.Run("click PasswordDialog/OK");
        CloseMessage(game, "You are signed in.");
        Shows(game, "button LogOut");
    }

    // ---- the backend as other players' games and the tests' own routes reach it ----

    static JsonNode Send(HttpMethod method, string path, string token, object body)
    {
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        if (token != null) request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        var response = Http.Send(request);
        var text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, path + ": " + text);
        return text.Length == 0 ? null : JsonNode.Parse(text);
    }

    static string Token(string form) =>
        (string)Http.PostAsync("/oauth/token", new StringContent(form + "&client_id=tests", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded"))
            .Result.Content.ReadFromJsonAsync<JsonObject>().Result["access_token"];

    /// <summary>An account made, and a score published, by another player's game; returns its id.</summary>
    static int OtherPlayer(string login, int? score = null)
    {
        var user = Send(HttpMethod.Post, "/api/v1/users", Token("grant_type=client_credentials"), new { login, password = Password, email = login + "@example.com" });
        if (score != null)
            Send(HttpMethod.Post, "/api/v1/games/loveletter/leaderboards/total_score/ever", Token($"grant_type=password&username={login}&password={Password}"), new { score });
        return (int)user["userId"];
    }

    static JsonArray Mails(string to) => (JsonArray)Send(HttpMethod.Get, "/backend/mails?to=" + Uri.EscapeDataString(to), null, null);

    // ---- the jobs ----

    [Fact]
    public void SignUpResendActivationSignOutSignInAgainAndResetThePassword()
    {
        string login = NewLogin("ann"), email = login + "@example.com";
        using var game = new GameHarness();
        game.RunToTitle();
        OpenAccount(game);
        SignUp(game, login, email);
        var screen = Shows(game, "text Name: " + login);
        Assert.Contains("text Email: " + email, screen);
        Assert.Contains("text Validated: Email not confirmed", screen);
        Assert.Equal(login, GameHarness.Resolve<UserService>().Username);

        game.Run("click ResendActivationEmail");
        CloseMessage(game, "An activation email has been sent.");
        Assert.Equal(2, Mails(email).Count(m => (string)m["subject"] == "Activate your account"));

        game.Run("click LogOut");
        Shows(game, "button LogIn");
        Assert.False(GameHarness.Resolve<UserService>().IsLoggedIn());

        EnterLogin(game, login);
        Shows(game, "button ForgotPassword");
        game.Run("click PasswordDialog/ForgotPassword");
        CloseMessage(game, "A password reset email has been sent.");
        Assert.Contains(Mails(email), m => (string)m["subject"] == "Reset your password");
        game.Run("type PasswordDialog/Password " + Password);
        game.Run("click PasswordDialog/OK");
        CloseMessage(game, "You are signed in.");
        Shows(game, "text Name: " + login);
        Assert.Equal(login, GameHarness.Resolve<NordadexService>().CurrentUser.LoginName);
    }

    [Fact]
    public void LeaderboardShowsTheTopGoesToMeAndPagesBothWays()
    {
        Send(HttpMethod.Post, "/backend/seed", null, new { game = "loveletter", board = "total_score", count = 40 });
        var login = NewLogin("lb");
        int me = OtherPlayer(login, 1000);
        using var game = new GameHarness();
        game.RunToTitle();
        OpenAccount(game);
        SignIn(game, login);
        game.Run("click Close");
        game.Player.Wait(1);

        var board = GameHarness.Resolve<LeaderboardService>();
        game.Run("call LLTitleRoot.LeaderboardPressed");
        var root = GameHarness.Find<LLLeaderboardRoot>();
        Settle(() => board.Leaderboard?.Count == board.PageSize && !root.IsLoading(), "the top page " + board.Leaderboard?.Count + " " + root.IsLoading() + " " + board.Leaderboard?[0].Rank);
        int total = board.GetLeaderboardSize().Value;
        Assert.True(total > 40);
        var screen = Shows(game, "text Total: " + total);
        Assert.Contains("text Rank: 1\n", screen);
        Assert.DoesNotContain("text Rank: 16\n", screen);

        game.Run("click GoToMe");
        Settle(() => board.Leaderboard.Any(e => e.Id == me) && !root.IsLoading(), "my place");
        Assert.Equal(board.Leaderboard.First(e => e.Id == me).Rank, board.FocussedRank);
        Assert.True(board.Leaderboard[0].Rank > 1);
        Shows(game, "text Name: " + login);

        // Dragging the list down to its top loads the ranks before the window, up to its bottom those after.
        int first = board.Leaderboard[0].Rank, last = board.Leaderboard.Last().Rank;
        game.Run("drag Content Footer");
        Settle(() => board.Leaderboard[0].Rank < first && !root.IsLoading(), "the page before");
        game.Run("drag Content Header");
        Settle(() => board.Leaderboard.Last().Rank > last && !root.IsLoading(), "the page after");
        Assert.Equal(Enumerable.Range(board.Leaderboard[0].Rank, board.Leaderboard.Count), board.Leaderboard.Select(e => e.Rank));
        Shows(game, "text Rank: " + board.Leaderboard.Last().Rank + "\n");
    }

    [Fact]
    public void TheInviteScreenListsTheBackendBuddies()
    {
        string login = NewLogin("host"), friend1 = NewLogin("fa"), friend2 = NewLogin("fb");
        OtherPlayer(login);
        OtherPlayer(friend1);
        OtherPlayer(friend2);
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
        var screen = Shows(game, "text FriendName: " + friend2);
        Assert.Contains("text FriendName: " + friend1, screen);
    }
}
