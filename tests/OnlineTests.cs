using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Assets.Game.CoreLogic;
using Game.CoreLogic;
using Game.Localisation;
using Game.Scenes;
using Game.UI;
using LoveLetter.Scenes;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.DordaTec;
using Shared.DordaTec.Scenes;
using UnityEngine;
using Stubs;
using Xunit;

/// <summary>
/// The stand-in servers for the online jobs: the shared one for HTTP, and a relay of our own (the
/// setting STUBS_PHOTON_SERVER), so that players of other runs on the shared relay do not meet ours.
/// </summary>
public sealed class OnlineFixture : IDisposable
{
    readonly StubServerFixture _http = new StubServerFixture();
    readonly WebApplication _relay;
    public readonly string Relay;

    public OnlineFixture()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _relay = StubServer.Program.Build(new[] { "--port", port.ToString() });
        _relay.StartAsync().GetAwaiter().GetResult();
        Relay = "127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("STUBS_PHOTON_SERVER", Relay);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("STUBS_PHOTON_SERVER", null);
        _relay.StopAsync().GetAwaiter().GetResult();
        _http.Dispose();
    }
}

/// <summary>A plain client of the relay, as another player's Photon client: what arrives is kept in order.</summary>
sealed class RelayClient : IDisposable
{
    readonly ClientWebSocket _ws = new ClientWebSocket();
    public readonly ConcurrentQueue<JObject> Received = new ConcurrentQueue<JObject>();
    public readonly string Nick;

    public RelayClient(string relay, string nick)
    {
        Nick = nick;
        _ws.ConnectAsync(new Uri("ws://" + relay + "/photon"), CancellationToken.None).GetAwaiter().GetResult();
        new Thread(Receive) { IsBackground = true }.Start();
        Send(new JObject { ["op"] = "connect", ["appId"] = LoveLetterGlobalSettings.PhotonAppId, ["version"] = BuildVersion.OnlineVersion, ["userId"] = nick, ["nick"] = nick });
    }

    void Receive()
    {
        var buffer = new byte[65536];
        var text = new MemoryStream();
        try
        {
            while (true)
            {
                var r = _ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                if (r.MessageType == WebSocketMessageType.Close) return;
                text.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                Received.Enqueue(JObject.Parse(Encoding.UTF8.GetString(text.ToArray())));
                text.SetLength(0);
            }
        }
        catch (Exception) { }
    }

    public void Send(JObject op)
    {
        lock (_ws) _ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(op.ToString(Formatting.None))), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
    }

    public void Join(string mode, string room = null) => Send(new JObject { ["op"] = "join", ["mode"] = mode, ["room"] = room, ["nick"] = Nick, ["maxPlayers"] = 4 });

    /// <summary>A room message as PUNRoom sends it: event code 100, JSON text {event, payload}, to all, cached.</summary>
    public void SendRoomMessage(string eventName, JToken payload) =>
        Send(new JObject { ["op"] = "raise", ["code"] = 100, ["receivers"] = 1, ["cache"] = 4,
            ["content"] = new JObject { ["event"] = eventName, ["payload"] = payload }.ToString(Formatting.None) });

    public void SendMove(UseCardAction action) =>
        SendRoomMessage("game_action", JObject.FromObject(new GameEvent { eventData = action, senderId = Nick }, new JsonSerializer { TypeNameHandling = TypeNameHandling.Auto }));

    /// <summary>The room messages that arrived, as {event, payload}.</summary>
    public IEnumerable<JObject> RoomMessages => Received.Where(m => (string)m["type"] == "event" && (int)m["code"] == 100).Select(m => JObject.Parse((string)m["content"]));

    public bool Got(string type) => Received.Any(m => (string)m["type"] == type);

    public void Dispose()
    {
        try { _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000); } catch (Exception) { }
        _ws.Dispose();
    }
}

/// <summary>Another player: the player program run as a child process (from this test's output folder), fed by stdin.</summary>
sealed class ChildPlayer : IDisposable
{
    readonly Process _process;
    readonly StringBuilder _out = new StringBuilder(), _err = new StringBuilder();

    public ChildPlayer(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["STUBS_DATA_PATH"] = Directory.CreateTempSubdirectory("game-child").FullName;
        _process = Process.Start(start);
        _process.OutputDataReceived += (_, e) => { lock (_out) _out.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_err) _err.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public void Send(params string[] commands)
    {
        foreach (var c in commands) _process.StandardInput.WriteLine(c);
        _process.StandardInput.Flush();
    }

    public string Output { get { lock (_out) return _out.ToString(); } }
    public string Log { get { lock (_err) return _err.ToString(); } }

    public void Dispose()
    {
        try { if (!_process.HasExited) { Send("quit"); if (!_process.WaitForExit(5000)) _process.Kill(); } } catch (Exception) { }
        _process.Dispose();
    }
}

/// <summary>
/// J6 public match, J7 private room, J8 invites and the room link, J9 a start with an invite key, J19
/// the network soak, and a dropped player's reconnect or leave (issue 6). This process's game is one
/// player; the others are plain clients of the relay (whose moves are made from the rules, as a
/// player's would be) or, for a start with arguments, the player program as a child process.
/// </summary>
public class OnlineTests : IClassFixture<OnlineFixture>
{
    readonly OnlineFixture _servers;

    public OnlineTests(OnlineFixture servers)
    {
        _servers = servers;
        // The game keeps its event handlers in a static list that only a match's end clears: drop
        // those of matches that earlier tests left unfinished.
        Game.UI.Events.GameEventController.RemoveHandlers();
    }

    /// <summary>Runs frames, resting a little between them so that network replies come in, until the condition holds.</summary>
    static void Run(Func<bool> condition, float wallSeconds, string what)
    {
        var clock = Stopwatch.StartNew();
        for (long frame = 0; !condition(); frame++)
        {
            Assert.True(clock.Elapsed.TotalSeconds < wallSeconds, "timed out waiting for " + what);
            EngineLoop.Step();
            if (frame % 4 == 0) Thread.Sleep(1);
        }
    }

    static readonly System.Random Guess = new System.Random(6);

    static GameState State => GameHarness.Find<GameController>() is GameController gc ? GameHarness.Field<GameState>(gc, "_gameState") : null;

    static NMGameConnectRoot Lobby => GameHarness.Find<NMGameConnectRoot>();

    /// <summary>From the title to the lobby: Play, then online public (true) or private (false).</summary>
    static void OpenLobby(GameHarness game, bool publicGame)
    {
        game.RunToTitle();
        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(1);
        game.Run("call LLGameModeSelectDialogRoot.PlayOnlineGame " + (publicGame ? "true" : "false"));
    }

    static bool InRoom => GameHarness.Resolve<INetService>().Room is Shared.DordaTec.Room room && Lobby is NMGameConnectRoot lobby && GameHarness.Field<Shared.DordaTec.Room>(lobby, "_room") == room;

    /// <summary>
    /// The local human's turn, as a user plays it: one of the hand's cards is dragged onto the HUD of
    /// a player the rules let it be used on (the HUDs the game highlights), and a Guard's guess is picked.
    /// </summary>
    static bool PlayLocalTurn(GameHarness game)
    {
        var ui = GameHarness.Find<UIDelegate>();
        var gc = GameHarness.Find<GameController>();
        var state = State;
        var guard = GameHarness.Find<LLGuardSelectDialogRoot>();
        if (guard != null && GameHarness.Field<bool>(guard, "_active"))
        {
            game.Run("call LLGuardSelectDialogRoot.Select" + Guess.Next(2, 9));
            return true;
        }
        if (GameHarness.Find<LLCardInfoDialogRoot>() is LLCardInfoDialogRoot info && info.isShown)
        {
            game.Run("call LLCardInfoDialogRoot.Close");
            return true;
        }
        if (state?.Round == null || !gc.IsLocalHuman(state.Round.CurrentPlayer)) return false;
        var cards = GameHarness.Field<PlayerHand>(ui, "_playerHand").GetComponentsInChildren<PlayerCard>()
            .Where(c => c.isActiveAndEnabled && c.IsCardEnabled() && c.Card != null).ToList();
        if (cards.Count < 2) return false;
        var huds = GameHarness.Field<PlayerHUD[]>(ui, "_playerHUDs");
        var lookup = GameHarness.Field<Dictionary<int, int>>(ui, "_playerHUDLookupTable");
        var localisation = GameHarness.Resolve<LLLocalisationService>();
        int me = state.Round.CurrentPlayer;
        foreach (var card in cards)
            for (int target = 0; target < state.Players.Length; target++)
                if (card.Card.Data.Behaviour.CanUse(localisation, me, target, state).canUse)
                    return UiDriver.Drag(card.gameObject, huds[lookup[target]].gameObject);
        return false;
    }

    /// <summary>The other player's move at its turn, made from the rules as a player would: a card it may play, on a player it may target.</summary>
    static UseCardAction RemoteMove(int seat)
    {
        var state = State;
        var localisation = GameHarness.Resolve<LLLocalisationService>();
        foreach (var card in state.Players[seat].Hand.Where(c => c != null))
            for (int target = 0; target < state.Players.Length; target++)
                if (card.Data.Behaviour.CanUse(localisation, seat, target, state).canUse)
                    return new UseCardAction(state.GameActions.Count, card.CardId, target) { GuardTargetCard = target == seat ? 0 : Guess.Next(2, 9) };
        return null;
    }

    /// <summary>The turn the other seat last moved in, kept across calls: its move stays in the state's hand until the game plays it.</summary>
    int lastTurn = -1;

    /// <summary>
    /// Plays the match from both seats until the condition holds: the local seat through the hand,
    /// the other seat's moves sent by the relay client when its turn comes.
    /// </summary>
    void PlayUntil(GameHarness game, RelayClient other, Func<bool> done, float wallSeconds, List<UseCardAction> sent = null)
    {
        Run(() =>
        {
            if (done()) return true;
            var state = State;
            var gc = GameHarness.Find<GameController>();
            if (state?.Round == null || gc == null) return false;
            int cur = state.Round.CurrentPlayer;
            if (gc.IsLocalHuman(cur)) PlayLocalTurn(game);
            else if (state.Players[cur].Hand.All(c => c != null) && lastTurn != state.Round.AllTurns)
            {
                // One move a turn, as a player makes it.
                var move = RemoteMove(cur);
                if (move != null) { other.SendMove(move); sent?.Add(move); lastTurn = state.Round.AllTurns; }
            }
            return false;
        }, wallSeconds, "the match");
    }

    [Fact]
    public void J6_TwoPlayersMeetInAPublicRoomAndTheCountdownStartsAMatchWhoseMovesPassBothWays()
    {
        using var game = new GameHarness();
        OpenLobby(game, true);
        Run(() => InRoom, 20, "the public room");
        var room = GameHarness.Resolve<INetService>().Room;
        Assert.Equal(Shared.DordaTec.NetRoutines.GetRoomState.Dao.eType.public_room, room.Data.RoomType);

        // The other player's random join finds this room.
        using var other = new RelayClient(_servers.Relay, "Opponent");
        other.Join("random");
        Run(() => room.Data.PlayerCount == 2 && other.Got("joined"), 10, "the second player");
        Assert.Equal(room.Data.Name, (string)other.Received.First(m => (string)m["type"] == "joined")["room"]["name"]);
        Assert.Equal(new[] { PhotonNetwork.playerName, "Opponent" }, room.RoomUsers);
        game.Player.Wait(0.5f);
        var screen = game.Run("screen");
        Assert.Contains("Starting in", screen);
        // The lobby names the two players; the two empty seats show no name.
        Assert.Equal(new[] { "text PlayerName: " + PhotonNetwork.playerName, "text PlayerName: Opponent" },
            screen.Split('\n').Where(l => l.StartsWith("text PlayerName: ") && !l.EndsWith("(hidden)")));

        // The countdown runs out and the match starts on both sides.
        Run(() => State?.Round != null, 30, "the match");
        Assert.Equal(GameConfig.eGameType.Network, State.Config.GameType);
        Assert.Equal(new[] { PhotonNetwork.playerName, "Opponent" }, State.Config.Players.Select(p => p.playerName));
        Run(() => other.RoomMessages.Any(m => (string)m["event"] == "game_started"), 5, "the start at the other player");
        Assert.Equal(State.Config.Seed, (int)other.RoomMessages.First(m => (string)m["event"] == "game_started")["payload"]["seed"]);

        // The taunts opened, closed and opened again at once end fully shown.
        game.Run("click TauntButton");
        game.Player.Wait(0.1f);
        game.Run("click TauntButton");
        game.Player.Wait(0.1f);
        game.Run("click TauntButton");
        game.Player.Wait(1);
        var taunts = GameHarness.Find<TauntHUD>();
        foreach (var part in new[] { "_closeButton", "_bgDial" })
            Assert.Equal(Vector3.one, GameHarness.Field<CanvasGroup>(taunts, part).transform.localScale);
        game.Run("click TauntButton");

        // Moves pass both ways: this player's reach the other, the other's are played here.
        var sent = new List<UseCardAction>();
        IEnumerable<JObject> fromHere() => other.RoomMessages.Where(m => (string)m["event"] == "game_action" && (string)m["payload"]["senderId"] == PhotonNetwork.playerName);
        PlayUntil(game, other, () => sent.Count >= 2 && fromHere().Count() >= 2, 60, sent);
        var actions = State.GameActions.OfType<UseCardAction>().ToList();
        Assert.Contains(actions, a => a.UID == sent[0].UID && a.CardId == sent[0].CardId);
        Assert.Contains(actions, a => a.CardId == (int)fromHere().First()["payload"]["eventData"]["CardId"]);
    }

    [Fact]
    public void J7_AWrongCodeIsRefusedThenTheLeaderSharesACodeSetsTheMatchAndStartsIt()
    {
        using var game = new GameHarness();
        OpenLobby(game, false);
        Run(() => game.Run("screen").Contains("button JoinRoom"), 10, "the private game buttons");

        // Joining by a code that names no room is refused, and the create/join choice comes back.
        game.Run("click JoinRoom");
        Run(() => game.Run("screen").Contains("input RoomKeyInput"), 20, "the room code entry");
        game.Run("type RoomKeyInput 999999");
        Run(() => game.Run("screen").Contains("This game no longer exists."), 20, "the refusal");
        Assert.Equal(OnlineStatus.Offline, GameHarness.Resolve<INetService>().Status);
        Run(() => game.Run("screen").Contains("button CreateRoom"), 10, "the private game buttons again");

        // Refused again while that refusal still shows: the new one is shown in its turn, then closes.
        var bar = GameHarness.Field<Game.UI.Gameplay.HelpBar>(Lobby, "_errorDisplay");
        game.Player.Wait(0.5f);
        game.Run("click JoinRoom");
        Run(() => game.Run("screen").Contains("input RoomKeyInput"), 20, "the room code entry again");
        game.Run("type RoomKeyInput 999998");
        Run(() => GameHarness.Resolve<INetService>().Status == OnlineStatus.Offline, 20, "the second refusal");
        game.Player.Wait(1);
        Assert.Contains("text _scrollText: This game no longer exists.\n", game.Run("screen"));
        game.Player.Wait(3);
        Assert.False(bar.bIsPlaying);

        // A new private room: hidden, named by the code shown to share.
        game.Run("click CreateRoom");
        Run(() => InRoom, 20, "the private room");
        var room = GameHarness.Resolve<INetService>().Room;
        Assert.Equal(Shared.DordaTec.NetRoutines.GetRoomState.Dao.eType.private_room, room.Data.RoomType);
        Assert.Matches("^[0-9]{6}$", room.Data.InviteKey);
        Run(() => game.Run("screen").Contains("text RoomCode: " + room.Data.InviteKey), 5, "the code shown");

        // The other player joins by that code; the leader sets one token to win and 90 s turns, and starts.
        using var other = new RelayClient(_servers.Relay, "Friend");
        other.Join("join", room.Data.InviteKey);
        Run(() => room.Data.PlayerCount == 2, 10, "the friend");
        Run(() => game.Run("screen").Contains("button StartButton"), 5, "the start button");
        game.Run("click ViewSettings");
        for (int i = 0; i < 6; i++) game.Run("click SubtractTokens");
        game.Run("click SubtractTurnTime");
        var screen = game.Run("screen");
        Assert.Contains("text TokensToWin: 1", screen);
        Assert.Contains("text TurnTime: 90", screen);
        game.Run("click StartButton");
        Run(() => State?.Round != null, 20, "the match");
        var start = other.RoomMessages.First(m => (string)m["event"] == "game_started")["payload"];
        Assert.Equal(1, (int)start["tokensToWin"]);
        Assert.Equal(90, (int)start["turnTimeLimit"]);
        var state = State;
        Assert.Equal(90, state.Config.NetTurnTimeLimit);

        // One round decides it; then the results.
        PlayUntil(game, other, () => GameHarness.Find<LLResultsSceneRoot>() != null, 60);
        Assert.Equal(1, state.Players.Max(p => p.Score));
    }

    /// <summary>A private room made here, the other player joined by its code, the match started by this leader.</summary>
    static void StartPrivateMatch(GameHarness game, RelayClient other)
    {
        OpenLobby(game, false);
        Run(() => game.Run("screen").Contains("button CreateRoom"), 10, "the private game buttons");
        game.Run("click CreateRoom");
        Run(() => InRoom, 20, "the private room");
        var room = GameHarness.Resolve<INetService>().Room;
        other.Join("join", room.Data.InviteKey);
        Run(() => room.Data.PlayerCount == 2 && game.Run("screen").Contains("button StartButton"), 10, "the other player");
        game.Run("click StartButton");
        Run(() => State?.Round != null, 20, "the match");
    }

    [Fact]
    public void APlayerWhoseConnectionDropsReconnectsIntoTheMatchAndPlayGoesOn()
    {
        using var game = new GameHarness();
        using var other = new RelayClient(_servers.Relay, "Rival");
        StartPrivateMatch(game, other);
        var state = State;
        PlayUntil(game, other, () => state.GameActions.OfType<UseCardAction>().Count() >= 2, 30);
        int me = PhotonNetwork.player.ID;

        // The relay cuts this player's connection: the other player sees it inactive, then back.
        using (var http = new System.Net.Http.HttpClient())
            Assert.Equal("1 dropped", http.GetStringAsync($"http://{_servers.Relay}/photon/drop?userId={PhotonNetwork.AuthValues.UserId}").Result);
        Run(() => game.Run("screen").Contains("Reconnecting..."), 10, "the reconnecting notice");
        Run(() => other.Received.Any(m => (string)m["type"] == "playerActivity" && (int)m["id"] == me && !(bool)m["inactive"]), 20, "the rejoin");
        Assert.Contains(other.Received, m => (string)m["type"] == "playerActivity" && (int)m["id"] == me && (bool)m["inactive"]);
        Run(() => GameHarness.Resolve<INetService>().Status == OnlineStatus.Online && PhotonNetwork.room != null, 10, "online again");
        Assert.Same(state, State);

        // The match goes on with both players' moves.
        int played = state.GameActions.OfType<UseCardAction>().Count();
        PlayUntil(game, other, () => state.GameActions.OfType<UseCardAction>().Count() >= played + 2, 30);
    }

    [Fact]
    public void WhenTheOtherPlayerLeavesTheMatchItsSeatIsPlayedByTheComputer()
    {
        using var game = new GameHarness();
        using var other = new RelayClient(_servers.Relay, "Quitter");
        StartPrivateMatch(game, other);
        var state = State;
        var room = GameHarness.Resolve<INetService>().Room;
        Assert.Contains("Quitter", room.RoomUsers);
        other.Send(new JObject { ["op"] = "leave", ["inactive"] = false });
        Run(() => GameHarness.Find<GameController>().HasDisconnected(1), 10, "the leave seen");
        Assert.DoesNotContain("Quitter", room.RoomUsers);

        // Only this player moves now; the other seat's moves come from the computer.
        Run(() =>
        {
            PlayLocalTurn(game);
            return state.GameActions.OfType<UseCardAction>().Count(a => a.UID >= 0) >= 4
                && state.GameActions.OfType<UseCardAction>().Any(a => state.Index.Get(a.CardId) is Card c && state.Players[1].DiscardPile.Contains(c));
        }, 30, "the computer's moves for the other seat");
    }

    static readonly System.Net.Http.HttpClient Backend = new System.Net.Http.HttpClient { BaseAddress = new Uri(StubServerFixture.Address) };

    static JObject Post(string path, string form = null, object body = null, string token = null)
    {
        var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, path)
        {
            Content = form != null ? new System.Net.Http.StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")
                : new System.Net.Http.StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
        };
        if (token != null) request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        var response = Backend.Send(request);
        var text = response.Content.ReadAsStringAsync().Result;
        Assert.True(response.IsSuccessStatusCode, path + ": " + text);
        return JObject.Parse(text);
    }

    /// <summary>An account as another player's game makes it.</summary>
    static void Account(string login) =>
        Post("/api/v1/users", body: new { login, password = "Tr1cky-Pass", email = login + "@example.com" },
            token: (string)Post("/oauth/token", "grant_type=client_credentials&client_id=tests")["access_token"]);

    static void Shows(GameHarness game, string text, float seconds = 20) => Run(() => game.Run("screen").Contains(text), seconds, text);

    static string Log(GameHarness game) { using var f = new FileStream(Path.Combine(game.DataPath, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite); return new StreamReader(f).ReadToEnd(); }

    [Fact]
    public void J8_TheLeaderInvitesASignedInBuddyFromTheLobbyAndSharesTheRoomLink()
    {
        string login = "host" + Guid.NewGuid().ToString("N").Substring(0, 8), buddy = "pal" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Account(login);
        Account(buddy);
        Post("/backend/buddies", body: new { user = login, buddy });
        using var game = new GameHarness();
        game.RunToTitle();
        AccountTests.OpenAccount(game);
        AccountTests.SignIn(game, login);
        game.Run("click Close");
        game.Player.Wait(1);

        OpenLobby(game, false);
        Shows(game, "button CreateRoom");
        game.Run("click CreateRoom");
        Shows(game, "button InviteFriends");
        var key = GameHarness.Resolve<INetService>().Room.Data.InviteKey;

        // The friends service lists the buddy; picking it allows the invite, which is sent for this room.
        game.Run("click InviteFriends");
        Shows(game, "text FriendName: " + buddy);
        Assert.DoesNotContain("button Invite\n", game.Run("screen"));
        Run(() => !GameHarness.Find<LLInviteFriendsRoot>().IsLoading(), 10, "the friends list loaded");
        game.Run("click FriendCell");
        Shows(game, "button Invite\n", 2);
        game.Run("click Invite");
        Run(() => Log(game).Contains($"Invites to room {key} for {buddy}"), 5, "the invite");
        Run(() => !game.Run("screen").Contains("button Invite\n"), 5, "the invite panel closed");

        // The share button hands out a link carrying the room code; a game opened with it joins the room.
        game.Run("click ShareLink");
        var link = $"{Application.identifier}://invite?{LoveLetterGlobalSettings.InvitePrefix}{key}";
        Assert.Contains("Share link: " + link, Log(game));
        using var friend = new ChildPlayer(link);
        Run(() => GameHarness.Resolve<INetService>().Room.Data.PlayerCount == 2, 60, "the friend in the room: " + friend.Log);
    }

    /// <summary>A Windows player signed in to Steam invites a Steam friend from the lobby; the friend's
    /// game, started with the invite's connect string, joins the room.</summary>
    [Fact]
    public void J8_OnWindowsTheLeaderInvitesASteamFriendWhoseGameJoinsByTheConnectString()
    {
        Environment.SetEnvironmentVariable("STUBS_PLATFORM", "WindowsPlayer");
        Environment.SetEnvironmentVariable("STUBS_STEAM_USER", "Ann:76561190000000001");
        Environment.SetEnvironmentVariable("STUBS_STEAM_FRIENDS", "Bob:76561190000000002:online,Cid:76561190000000003:offline");
        using var game = new GameHarness();
        OpenLobby(game, false);
        Shows(game, "button CreateRoom");
        game.Run("click CreateRoom");
        Shows(game, "button InviteFriends");
        var key = GameHarness.Resolve<INetService>().Room.Data.InviteKey;
        game.Run("click InviteFriends");
        Shows(game, "text FriendName: Bob\ntext FriendName: Cid");
        game.Run("click FriendCell");
        Shows(game, "button Invite\n", 2);
        game.Run("click Invite");
        var connect = LoveLetterGlobalSettings.InvitePrefix + key;
        Run(() => Log(game).Contains("Steam invite to Bob (76561190000000002): " + connect), 5, "the Steam invite");

        using var friend = new ChildPlayer(connect);
        Run(() => GameHarness.Resolve<INetService>().Room.Data.PlayerCount == 2, 60, "the friend in the room: " + friend.Log);

        // Each opening starts with nobody picked: Bob is not invited again with Cid, nor Cid with Bob
        // when the list no longer holds Cid.
        int Invites(string whom) => Log(game).Split('\n').Count(l => l.Contains("Steam invite to " + whom));
        void Invite(string friends, string cell, string whom)
        {
            int before = Invites(whom);
            Environment.SetEnvironmentVariable("STUBS_STEAM_FRIENDS", friends);
            game.Run("click InviteFriends");
            Run(() => !GameHarness.Find<LLInviteFriendsRoot>().IsLoading(), 10, "the friends list loaded");
            game.Run("click " + cell);
            Shows(game, "button Invite\n", 2);
            game.Run("click Invite");
            Run(() => Invites(whom) > before, 5, "the invite to " + whom);
        }
        Invite("Bob:76561190000000002:online,Cid:76561190000000003:offline", "FriendCell(Clone)", "Cid");
        Invite("Bob:76561190000000002:online", "FriendCell", "Bob");
        Assert.Equal(2, Invites("Bob"));
        Assert.Equal(1, Invites("Cid"));

        // Cid's greyed row, given to a friend who is online, is no longer grey; with no friends the
        // list still loads.
        Environment.SetEnvironmentVariable("STUBS_STEAM_FRIENDS", "Bob:76561190000000002:online,Dee:76561190000000004:online");
        game.Run("click InviteFriends");
        Shows(game, "text FriendName: Bob\ntext FriendName: Dee");
        var dee = UnityEngine.Object.FindObjectsOfType<InvitableFriendCell>().Single(c => GameHarness.Field<Shared.Scripts.FriendEntry>(c, "_playerData")?.Name == "Dee");
        Assert.Equal(Color.white, GameHarness.Field<UnityEngine.UI.RawImage>(dee, "_avatar").color);
        game.Run("click Close");
        Environment.SetEnvironmentVariable("STUBS_STEAM_FRIENDS", "");
        game.Run("click InviteFriends");
        Run(() => !GameHarness.Find<LLInviteFriendsRoot>().IsLoading(), 10, "the empty friends list loaded");
    }

    /// <summary>A lobby opened with no parameters is a public game's, which joins a public room.</summary>
    [Fact]
    public void ALobbyOpenedWithoutParametersJoinsAPublicRoom()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Player.Wait(2);
        Assert.NotNull(GameHarness.Resolve<Shared.Scripts.ICurtains>().ChangeScene<NMGameConnectRoot>());
        Run(() => InRoom, 20, "the public room");
        Assert.Equal(Shared.DordaTec.NetRoutines.GetRoomState.Dao.eType.public_room, GameHarness.Resolve<INetService>().Room.Data.RoomType);
        Assert.Contains("text _titleLabel: Public game", game.Run("screen"));
    }

    [Fact]
    public void J9_APlayerStartedWithAnInviteKeyJoinsThatRoom()
    {
        using var host = new RelayClient(_servers.Relay, "Host");
        host.Send(new JObject { ["op"] = "join", ["mode"] = "create", ["room"] = "424242", ["nick"] = "Host",
            ["options"] = new JObject { ["visible"] = false, ["maxPlayers"] = 4, ["playerTtl"] = 5000 } });
        Run(() => host.Got("joined"), 5, "the host's room");

        using var guest = new ChildPlayer(LoveLetterGlobalSettings.InvitePrefix + "424242");
        var clock = Stopwatch.StartNew();
        while (!host.Got("playerJoined"))
        {
            Assert.True(clock.Elapsed.TotalSeconds < 60, "timed out waiting for the invited player: " + guest.Log);
            Thread.Sleep(100);
        }
        guest.Send("wait 2", "screen");
        clock.Restart();
        while (!guest.Output.Contains("text RoomCode: 424242"))
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "the invited player's lobby: " + guest.Output);
            Thread.Sleep(100);
        }
        Assert.Contains("Private game", guest.Output);
    }

    [Fact]
    public void J19_TheNetworkSoakJoinsASoakRoomAndTheLeaderStartsAnAllComputerMatchAtFourPlayers()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Player.Wait(2);
        game.Run("call LLTitleRoot.NetSoakPressed");
        Run(() => GameHarness.Resolve<INetService>().Room != null, 20, "the soak room");
        var room = GameHarness.Resolve<INetService>().Room;
        Assert.StartsWith("SOAK", room.Data.Name);
        Assert.True(room.IsLocalLeader);

        // Three more soak players join the same room; at four the leader starts the match.
        var others = new[] { "Soak1", "Soak2", "Soak3" }.Select(n => new RelayClient(_servers.Relay, n)).ToList();
        try
        {
            foreach (var o in others) o.Join("joinOrCreate", room.Data.Name);
            Run(() => State?.Round != null, 30, "the soak match");
            Assert.True(State.Config.Soak);
            Assert.Equal(4, State.Players.Length);
            Assert.All(State.Config.Players, p => Assert.Equal(GameConfig.ePlayerType.AI, p.type));

            // The computer plays this player's seat; the others' moves come over the network.
            var state = State;
            var gc = GameHarness.Find<GameController>();
            int local = gc.GetLocalPlayerIdx(), lastTurn = -1;
            Run(() =>
            {
                int cur = state.Round.CurrentPlayer;
                if (cur != local && state.Players[cur].Hand.All(c => c != null) && lastTurn != state.Round.AllTurns)
                {
                    var move = RemoteMove(cur);
                    if (move != null) { others.First(o => o.Nick == state.Config.Players[cur].playerName).SendMove(move); lastTurn = state.Round.AllTurns; }
                }
                return state.GameActions.OfType<UseCardAction>().Count() >= 6 && others[0].RoomMessages.Any(m => (string)m["event"] == "game_action" && (string)m["payload"]["senderId"] == PhotonNetwork.playerName);
            }, 60, "the moves of the soak match");
        }
        finally { others.ForEach(o => o.Dispose()); }
    }
}
