using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.CoreLogic;
using Game.CoreLogic;
using Game.Data;
using Game.Localisation;
using Game.Scenes;
using Game.UI;
using LoveLetter.Scenes;
using Shared.Scripts;
using Stubs;
using UnityEngine;
using Xunit;
using T = Game.Data.CardData.eType;

/// <summary>J3 local match, J4 in-match actions, J5 tutorial, J14/J15 local parts, J18 soak (issue 5),
/// then the card rules and the scoring they rest on. Card plays are made deterministic with the
/// game's rigged test deck: each array is one round's draw order (the bank first, then one card per
/// seat, then the draws).</summary>
public class GameTests : IClassFixture<StubServerFixture>
{
    /// <summary>The game's event bus and the rigged-deck switch are static: a match an earlier test
    /// left running must not hear this test's events.</summary>
    public GameTests()
    {
        Game.UI.Events.GameEventController.RemoveHandlers();
        LoveLetterGlobalSettings.UseRiggedTestDeck = false;
    }

    // ---- the match as the program joins it ----

    static GameState State(LLGameRoot root) => GameHarness.Field<GameState>(root._gameController, "_gameState");
    static UIDelegate Ui(LLGameRoot root) => root.GetComponent<UIDelegate>();
    static PlayerHand Hand(LLGameRoot root) => GameHarness.Field<PlayerHand>(Ui(root), "_playerHand");
    static LLCardInfoDialogRoot CardInfo(LLGameRoot root) => GameHarness.Field<LLCardInfoDialogRoot>(Ui(root), "_cardInfoView");
    static LLGuardSelectDialogRoot GuardSelect(LLGameRoot root) => GameHarness.Field<LLGuardSelectDialogRoot>(Ui(root), "_guardSelect");
    static PlayerHUD Hud(LLGameRoot root, int seat) =>
        GameHarness.Field<PlayerHUD[]>(Ui(root), "_playerHUDs")[GameHarness.Field<Dictionary<int, int>>(Ui(root), "_playerHUDLookupTable")[seat]];
    static Card Held(GameState st, int seat, T type) => st.Players[seat].Hand.FirstOrDefault(c => c != null && c.Data.Type == type);

    /// <summary>Sets the rounds' draw orders on the game's rigged test deck as the scene loads
    /// (LLGameRoot reads it once its dialogs are loaded), then waits for the match's state.</summary>
    static LLGameRoot AwaitMatch(GameHarness game, T[][] riggedRounds)
    {
        LoveLetterGlobalSettings.UseRiggedTestDeck = riggedRounds.Length > 0;
        game.RunUntil(() => GameHarness.Find<LLGameRoot>() != null, 10, "the game scene");
        var root = GameHarness.Find<LLGameRoot>();
        if (riggedRounds.Length > 0)
        {
            var repo = GameHarness.Field<CardRepository>(root, "_riggedTestRepository");
            repo.RiggedDecks = riggedRounds.Select(r => r.Select(repo.GetCardForType).ToArray()).ToList();
        }
        game.RunUntil(() => root._gameController != null && GameHarness.Field<GameState>(root._gameController, "_gameState") != null, 10, "the match");
        return root;
    }

    /// <summary>Title → local play → single player: the game config.</summary>
    static void OpenGameConfig(GameHarness game)
    {
        game.RunToTitle();
        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(1);
        game.Run("call LLGameModeSelectDialogRoot.PlayLocalGame");
        game.Player.Wait(1);
    }

    /// <summary>The game config (the clicks given) → Start.</summary>
    static LLGameRoot StartLocalMatch(GameHarness game, string[] configClicks, params T[][] riggedRounds)
    {
        OpenGameConfig(game);
        foreach (var c in configClicks) game.Run(c);
        game.Run("click Start");
        return AwaitMatch(game, riggedRounds);
    }

    /// <summary>A match of local seats of the given types started as the title starts one (the
    /// curtains to LLGameRoot with its GameParams), with a fixed seed.</summary>
    static LLGameRoot StartMatch(GameHarness game, GameConfig.ePlayerType[] seats, int tokensToWin, params T[][] riggedRounds)
    {
        game.RunToTitle();
        WaitForCurtains(game);
        var players = seats.Select((t, i) => new GamePlayerConfig(t, "P" + i, GameConfig.AIDifficulty.Medium) { playerIconIndex = i }).ToArray();
        var config = new GameConfig(players, GameConfig.eGameType.Local, 7) { TokensToWin = tokensToWin };
        GameHarness.Resolve<ICurtains>().ChangeSceneT<LLGameRoot, LLGameRoot.GameParams>(new LLGameRoot.GameParams(config));
        return AwaitMatch(game, riggedRounds);
    }

    /// <summary>A scene change asked for while the curtains still open on the last one is dropped, as a user's would be.</summary>
    static void WaitForCurtains(GameHarness game) =>
        game.RunUntil(() => GameHarness.Find<Shared.Scenes.Curtains.CurtainsScene>() is var c && c != null && !GameHarness.Field<bool>(c, "_inTransition"), 10, "the curtains");

    static readonly GameConfig.ePlayerType[] TwoHumans = { GameConfig.ePlayerType.Human, GameConfig.ePlayerType.Human };

    /// <summary>Runs until the seat's turn waits for its play: two cards in hand, which the hand shows enabled.</summary>
    static void WaitForTurn(GameHarness game, LLGameRoot root, int seat, float seconds = 60)
    {
        var st = State(root);
        game.RunUntil(() => st.Round.CurrentPlayer == seat && st.Players[seat].GetNumCards() == 2 && CanDrag(root, seat), seconds, "seat " + seat + "'s turn");
    }

    static bool CanDrag(LLGameRoot root, int seat) => State(root).Players[seat].Hand.All(c =>
    {
        try { var pc = Hand(root).GetCardForId(c.CardId); return pc.IsCardEnabled() && pc.enabled && pc.gameObject.activeInHierarchy; }
        catch (Exception) { return false; }
    });

    /// <summary>Drags the human's card of that kind onto the target's HUD, as the player's drag command does.</summary>
    static void Drag(LLGameRoot root, T card, int target, int seat = 0)
    {
        var pc = Hand(root).GetCardForId(Held(State(root), seat, card).CardId);
        Assert.True(UiDriver.Drag(pc.gameObject, Hud(root, target).gameObject));
    }

    /// <summary>The current seat plays through GameController.EnqueueAction, as the AI and the network do.</summary>
    static void Enqueue(GameHarness game, LLGameRoot root, int seat, T card, int target, int guess = 0)
    {
        WaitForTurn(game, root, seat);
        var st = State(root);
        root._gameController.EnqueueAction(new UseCardAction(st.GameActions.Count, Held(st, seat, card).CardId, target) { GuardTargetCard = guess });
        game.RunUntil(() => st.Round.CurrentPlayer != seat || st.Players.Count(p => !p.OutOfRound) < 2 || st.Deck.Remaining == 0, 30, card + " played");
    }

    static bool CanUse(LLGameRoot root, int seat, T card, int target)
    {
        var st = State(root);
        return Held(st, seat, card).Data.Behaviour.CanUse(GameHarness.Resolve<LLLocalisationService>(), seat, target, st).canUse;
    }

    static void EndRiggedDeck() => LoveLetterGlobalSettings.UseRiggedTestDeck = false;

    static List<TItem> Drain<TItem>(IEnumerator<TItem> e) { var l = new List<TItem>(); while (e.MoveNext()) l.Add(e.Current); return l; }

    static string Describe(LLGameRoot root)
    {
        var st = State(root);
        return $" (turn of {st.Round.CurrentPlayer}, deck {st.Deck.Remaining}, flow paused {root._gameController.PauseGameFlow}, hands " +
            string.Join(" | ", st.Players.Select(p => (p.OutOfRound ? "out " : "") + (p.Handmaid ? "protected " : "") + string.Join(",", p.Hand.Where(c => c != null).Select(c => c.Data.Type)))) +
            $", card info {CardInfo(root).isShown}, scores {string.Join("-", st.Players.Select(p => p.Score))})";
    }

    // ---- J3 ----

    /// <summary>Plays the seat's turns as a plain user would (the first card it may play, dragged onto
    /// the first player it may target; a Guard names the Priest; the Priest's view is closed) until done.</summary>
    static void PlayUntil(GameHarness game, LLGameRoot root, int seat, Func<bool> done, float seconds, Action eachFrame = null)
    {
        var loc = GameHarness.Resolve<LLLocalisationService>();
        bool ended = EngineLoop.RunUntil(() =>
        {
            eachFrame?.Invoke();
            if (done()) return true;
            if (GameHarness.Find<LLGameRoot>() != root) return false;
            var st = State(root);
            if (CardInfo(root).isShown && !GameHarness.Field<bool>(CardInfo(root), "_complete")) CardInfo(root).Close();
            else if (GameHarness.Field<bool>(GuardSelect(root), "_active")) Assert.True(UiDriver.Click(UiDriver.FindActive("GuessPriest")));
            else if (st.Round.CurrentPlayer == seat && !st.Players[seat].OutOfRound && st.Players[seat].GetNumCards() == 2 && CanDrag(root, seat))
            {
                var play = st.Players[seat].Hand.SelectMany(c => Enumerable.Range(0, st.Players.Length).Select(t => (c, t)))
                    .First(p => p.c.Data.Behaviour.CanUse(loc, seat, p.t, st).canUse);
                Drag(root, play.c.Data.Type, play.t, seat);
            }
            return false;
        }, seconds);
        if (!ended) Assert.Fail("timed out waiting for the end of the play" + (root != null ? Describe(root) : ""));
    }

    [Fact]
    public void ALocalMatchGoesFromTheGameConfigThroughItsRoundsToTheResultsAndBackToTheTitle()
    {
        using var game = new GameHarness();
        OpenGameConfig(game);
        var screen = game.Run("screen");
        Assert.Contains("text Name: You", screen);
        Assert.Contains("text TokensToWin: 7", screen);
        game.Run("click AddPlayer");
        game.Run("click AddPlayer");
        Assert.Contains("text TokensToWin: 4", game.Run("screen"));
        game.Run("click RemovePlayer");
        game.Run("click PlayerEntry(Clone)(Clone)");
        game.Player.Wait(1);
        screen = game.Run("screen");
        Assert.Contains("text Name: Player 3", screen);
        Assert.Contains("text TokensToWin: 5", screen);
        game.Run("click PlayerEntry(Clone)(Clone)");
        game.Run("click SubtractTokens");
        game.Run("click SubtractTokens");
        game.Run("click SubtractTokens");
        game.Player.Wait(1);
        screen = game.Run("screen");
        Assert.Contains("text Name: AI 2", screen);
        Assert.Contains("text TokensToWin: 2", screen);
        Assert.Contains("button ResetTokens", screen);
        game.Run("click Start");
        var root = AwaitMatch(game, new T[0][]);
        var st = State(root);
        Assert.Equal(new[] { GameConfig.ePlayerType.Human, GameConfig.ePlayerType.AI, GameConfig.ePlayerType.AI }, st.Config.Players.Select(p => p.type));
        Assert.Equal(2, st.Config.TokensToWin);

        // The human plays its turns; each round ends on the round-complete banner.
        var banner = GameHarness.Field<LLRoundCompleteDialogRoot>(Ui(root), "_roundCompleteDialog").gameObject;
        int rounds = 0; bool shown = false;
        PlayUntil(game, root, 0, () => GameHarness.Find<LLResultsSceneRoot>() != null, 1200, () =>
        {
            if (banner != null && banner.activeSelf && !shown) rounds++;
            shown = banner != null && banner.activeSelf;
        });
        Assert.Equal(2, st.Players.Max(p => p.Score));
        Assert.Equal(st.Players.Sum(p => p.Score), rounds);

        game.Player.Wait(6);
        screen = game.Run("screen");
        Assert.Contains("LLResultsSceneDesktopRoot", screen);
        game.Run("click Continue");
        var title = game.RunToTitle();
        Assert.Equal(LLTitleRoot.EntryType.SkipIntro, title.Parameter);
    }

    // ---- J4 ----

    [Fact]
    public void AHumanPlaysEachCardByDraggingItOntoAPlayer()
    {
        using var game = new GameHarness();
        try
        {
            var root = StartLocalMatch(game, new string[0],
                new[] {
                    T.Guard, T.Guard, T.Guard, T.Guard, T.Priest, T.Priest,
                    T.Handmaid, T.Priest, T.Baron, T.Priest, T.Guard, T.Priest, T.King, T.Priest, T.Countess, T.Priest,
                    T.Prince, T.Priest, T.Priest, T.Priest, T.Priest, T.Guard, T.Priest },
                new[] { T.Guard, T.Guard, T.Guard, T.Guard, T.Princess, T.Handmaid, T.Handmaid, T.Handmaid, T.Prince, T.Handmaid, T.Guard });
            var st = State(root);
            Game.CoreLogic.Player you = st.Players[0], ai = st.Players[1];

            // The Handmaid protects: the AI can aim its Priest only at itself.
            WaitForTurn(game, root, 0);
            Drag(root, T.Handmaid, 0);
            game.RunUntil(() => you.Handmaid && ai.DiscardPile.Count == 1, 20, "the Handmaid and the AI's Priest");
            Assert.DoesNotContain(you.Hand.First(c => c != null), ai.KnownCardsAndOwners.Where(k => k.Value == 0).Select(k => k.Key));

            // The Baron compares hands: Priest against Priest changes nothing.
            WaitForTurn(game, root, 0);
            Drag(root, T.Baron, 1);
            game.RunUntil(() => you.DiscardPile.Count == 2, 20, "the Baron");
            Assert.False(you.OutOfRound || ai.OutOfRound);

            // The Guard's wrong guess.
            WaitForTurn(game, root, 0);
            Drag(root, T.Guard, 1);
            game.RunUntil(() => GameHarness.Field<bool>(GuardSelect(root), "_active"), 10, "the guess dialog");
            game.Run("click GuessBaron");
            game.RunUntil(() => you.DiscardPile.Count == 3, 20, "the Guard");
            Assert.False(ai.OutOfRound);

            // The Priest's view shows the AI's hand until closed.
            WaitForTurn(game, root, 0);
            var aiCard = ai.Hand.First(c => c != null);
            Drag(root, T.Priest, 1);
            game.RunUntil(() => CardInfo(root).isShown, 10, "the Priest's view");
            game.Player.Wait(1);
            Assert.Contains("text CardName: Priest", game.Run("screen"));
            game.Run("click Background");
            game.RunUntil(() => you.KnownCardsAndOwners.TryGetValue(aiCard, out var owner) && owner == 1, 20, "the Priest");

            // With the Countess the King is refused; the Countess is played on oneself.
            WaitForTurn(game, root, 0);
            Drag(root, T.King, 1);
            game.Player.Wait(0.5f);
            Assert.Contains("You must play the Countess.", game.Run("screen"));
            Assert.Equal(2, you.GetNumCards());
            Drag(root, T.Countess, 0);
            game.RunUntil(() => you.DiscardPile.Last().Data.Type == T.Countess, 20, "the Countess");

            // The Prince makes the AI discard its hand and draw.
            WaitForTurn(game, root, 0);
            aiCard = ai.Hand.First(c => c != null);
            Drag(root, T.Prince, 1);
            game.RunUntil(() => ai.DiscardPile.Contains(aiCard) && ai.GetNumCards() == 1, 20, "the Prince");

            // The King trades hands.
            WaitForTurn(game, root, 0);
            aiCard = ai.Hand.First(c => c != null);
            var yours = Held(st, 0, T.Priest);
            Drag(root, T.King, 1);
            game.RunUntil(() => you.Hand.Contains(aiCard) && ai.Hand.Contains(yours), 20, "the King");

            // The Guard's right guess ends the round; the human takes the token.
            WaitForTurn(game, root, 0);
            Drag(root, T.Guard, 1);
            game.RunUntil(() => GameHarness.Field<bool>(GuardSelect(root), "_active"), 10, "the guess dialog");
            game.Run("click GuessPriest");
            game.RunUntil(() => you.Score == 1, 30, "the round");
            Assert.True(ai.OutOfRound);

            // Round two: the Princess may not be played, and the Prince aimed at oneself while the
            // AI is protected discards her, which loses the round.
            WaitForTurn(game, root, 0);
            Drag(root, T.Handmaid, 0);
            WaitForTurn(game, root, 0);
            Assert.True(ai.Handmaid);
            Drag(root, T.Princess, 1);
            game.Player.Wait(0.5f);
            Assert.Equal(2, you.GetNumCards());
            Drag(root, T.Prince, 0);
            game.RunUntil(() => ai.Score == 1, 30, "the round");
            Assert.Contains(you.DiscardPile, c => c.Data.Type == T.Princess);
        }
        finally { EndRiggedDeck(); }
    }

    [Fact]
    public void InAMatchCardInfoTheLogTheRulesSkipToTheEndOfTheRoundPauseResumeAndResignWork()
    {
        using var game = new GameHarness();
        try
        {
            var root = StartLocalMatch(game, new[] { "click AddPlayer" },
                new[] { T.Guard, T.Baron, T.Priest, T.Priest, T.Guard, T.Priest, T.Priest, T.Priest, T.Priest, T.Priest, T.Priest, T.Priest, T.Priest });
            var st = State(root);
            var pubSub = GameHarness.Resolve<Shared.Scripts.Services.PubSubService>();
            var ends = pubSub.RegisterSubscriber();
            pubSub.Subscribe(ends, Game.LoveLetterChannels.LLC_GameEnd);
            WaitForTurn(game, root, 0);

            // Card info: a click on a card in hand.
            Assert.True(UiDriver.Click(Hand(root).GetCardForId(Held(st, 0, T.Guard).CardId).gameObject));
            game.Player.Wait(1);
            Assert.Contains("text CardName: Guard", game.Run("screen"));
            game.Run("click Background");
            game.RunUntil(() => !CardInfo(root).isShown, 5, "the card info to close");

            // The game log pauses the flow while open.
            game.Run("click LogButton");
            game.Player.Wait(1);
            Assert.True(root._gameController.PauseGameFlow);
            Assert.Contains("LLGameLogRoot", game.Run("screen"));
            game.Run("click Close");
            game.Player.Wait(1);
            Assert.False(root._gameController.PauseGameFlow);

            // The rules stop the game's time until closed.
            root.ShowRules(GameHarness.Field<RectTransform>(root, "_logButton"));
            game.Player.Wait(1);
            Assert.Equal(0f, Time.timeScale);
            game.Run("click Flip");
            game.Run("click LLRulesDialogRoot/Close");
            game.Player.Wait(1);
            Assert.Equal(1f, Time.timeScale);
            Assert.DoesNotContain("LLRulesDialogRoot", game.Run("screen"));

            // Knocked out by its own Baron, the human may skip to the end of the round.
            Drag(root, T.Baron, 1);
            game.RunUntil(() => st.Players[0].OutOfRound && UiDriver.FindActive("NextRoundButton") is GameObject b && b.GetComponent<UnityEngine.UI.Button>().interactable, 30, "the next-round button");
            game.Run("click NextRoundButton");
            Assert.True(Ui(root).shouldSkipToEndOfRound);
            game.RunUntil(() => st.Players.Sum(p => p.Score) == 1, 60, "the skipped round's end");

            // Pause and resume, then pause and resign.
            game.RunUntil(() => UiDriver.FindActive("PauseButton") != null && !Ui(root).shouldSkipToEndOfRound, 30, "the next round");
            game.Run("click PauseButton");
            game.Player.Wait(1);
            Assert.Contains("LLPauseScreenRoot", game.Run("screen"));
            Assert.True(root._gameController.PauseGameFlow);
            Assert.Equal(0f, Time.timeScale);
            game.Run("click Resume");
            game.Player.Wait(1);
            Assert.False(root._gameController.PauseGameFlow);
            Assert.Equal(1f, Time.timeScale);
            game.Run("click PauseButton");
            game.Player.Wait(1);
            game.Run("click QuitGame");
            game.Player.Wait(1);
            game.Run("click Yes");
            var title = game.RunToTitle();
            Assert.Equal(LLTitleRoot.EntryType.SkipIntro, title.Parameter);
            var end = (GameController.GameEndMessage)Drain(pubSub.Messages(ends)).Single().Message;
            Assert.Equal("resign", end.end_reason);
        }
        finally { EndRiggedDeck(); }
    }

    [Fact]
    public void LosingFocusPausesTheMatchOnlyWhenThePlayerAskedForIt()
    {
        using var game = new GameHarness();
        var root = StartLocalMatch(game, new string[0]);
        WaitForTurn(game, root, 0);
        game.Run("focus off");
        game.Player.Wait(1);
        Assert.DoesNotContain("LLPauseScreenRoot", game.Run("screen"));
        game.Run("focus on");

        PlayerPrefs.SetInt("pause_when_out_of_focus", 1);
        game.Run("focus off");
        game.Player.Wait(1);
        Assert.Contains("LLPauseScreenRoot", game.Run("screen"));
        Assert.True(root._gameController.PauseGameFlow);
        game.Run("focus on");
        game.Run("click Resume");
        game.Player.Wait(1);
        Assert.False(root._gameController.PauseGameFlow);
    }

    /// <summary>A Windows player's match pauses into the desktop pause, whose settings set the window
    /// mode; it resumes, then resigns.</summary>
    [Fact]
    public void OnWindowsTheMatchPausesIntoTheDesktopPauseWhichResumesAndResigns()
    {
        Environment.SetEnvironmentVariable("STUBS_PLATFORM", "WindowsPlayer");
        using var game = new GameHarness();
        var root = StartLocalMatch(game, new string[0]);
        WaitForTurn(game, root, 0);
        game.Run("click PauseButton");
        game.Player.Wait(1);
        Assert.Contains("LLPauseScreenDesktopRoot", game.Run("screen"));
        Assert.True(root._gameController.PauseGameFlow);
        game.Run("click Windowed");
        game.Player.Wait(0.5f);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        game.Run("click Resume");
        game.Player.Wait(1);
        Assert.False(root._gameController.PauseGameFlow);
        Assert.DoesNotContain("LLPauseScreenDesktopRoot", game.Run("screen"));

        game.Run("click PauseButton");
        game.Player.Wait(1);
        game.Run("click QuitGame");
        game.Player.Wait(1);
        game.Run("click Yes");
        Assert.Equal(LLTitleRoot.EntryType.SkipIntro, game.RunToTitle().Parameter);
    }

    // ---- J5 ----

    /// <summary>The user does what each of the tutorial's messages asks (the number of the message
    /// shown), and taps through its dialogs.</summary>
    [Fact]
    public void TheTutorialRunsFromItsFirstStepToItsEnd()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        var pubSub = GameHarness.Resolve<Shared.Scripts.Services.PubSubService>();
        var steps = pubSub.RegisterSubscriber();
        pubSub.Subscribe(steps, Game.LoveLetterChannels.LLC_Tutorial);
        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(1);
        game.Run("call LLGameModeSelectDialogRoot.PlayTutorial");
        game.RunUntil(() => GameHarness.Find<LLTutorialDialogRoot>() is LLTutorialDialogRoot d && GameHarness.Field<object>(d, "_tutorialUI") != null, 20, "the tutorial");
        var root = GameHarness.Find<LLGameRoot>();
        var st = State(root);
        Assert.Equal(GameConfig.eGameType.Tutorial, st.Config.GameType);
        var dialog = GameHarness.Find<LLTutorialDialogRoot>();
        var tap = GameHarness.Field<UnityEngine.UI.Button>(dialog, "_tapToContinue").gameObject;
        var text = GameHarness.Field<TextLocalizer>(dialog, "_text");
        var cardInfo = CardInfo(root);
        int Msg() => int.TryParse(System.Text.RegularExpressions.Regex.Match(GameHarness.Field<string>(text, "_key") ?? "", "[0-9]+$").Value, out var n) ? n : -1;
        PlayerCard Card(T t) { var c = Held(st, 0, t); try { return c == null ? null : Hand(root).GetCardForId(c.CardId); } catch (Exception) { return null; } }
        float shown = -1;
        void Until(int msg, Func<bool> ready, string what) => game.RunUntil(() =>
        {
            // A tap is taken once the dialog has waited its 0.7 s for it.
            if (tap.activeInHierarchy)
            {
                if (shown < 0) shown = Time.unscaledTime;
                else if (Time.unscaledTime - shown > 0.8f) { Assert.True(UiDriver.Click(tap)); shown = -1; }
                return false;
            }
            shown = -1;
            return Msg() == msg && ready();
        }, 120, what + " at message " + msg);
        void Open(int msg, T t) { Until(msg, () => Card(t) is PlayerCard p && p.gameObject.activeInHierarchy && !cardInfo.isShown, "open " + t); Assert.True(UiDriver.Click(Card(t).gameObject)); }
        void Close(int msg) { Until(msg, () => cardInfo.isShown && !GameHarness.Field<bool>(cardInfo, "_preventClose"), "close"); game.Run("click Background"); }
        void Play(int msg, T t, int target) { Until(msg, () => !cardInfo.isShown && Card(t) is PlayerCard p && p.IsCardEnabled() && !GameHarness.Field<bool>(p, "_tutorialInteractOverride"), "play " + t); Drag(root, t, target); }
        void Guess() { Until(Msg(), () => GameHarness.Field<bool>(GuardSelect(root), "_active"), "guess"); Assert.True(UiDriver.Click(GameHarness.Field<UnityEngine.UI.Button[]>(GuardSelect(root), "_cardButtons").Single(b => b.interactable).gameObject)); }
        void Move(int msg, string button) { Until(msg, () => GameHarness.Field<LLMoveViewDialogRoot>(Ui(root), "_moveView").gameObject.activeInHierarchy, button); game.Run("click " + button); }

        Open(6, T.Priest); Close(9); Play(10, T.Priest, 1); Close(11);
        Move(181, "Card/CycleInfo"); Move(182, "LLMoveViewDialogRoot/Close");
        Open(19, T.Princess); Close(21); Open(22, T.Handmaid); Close(23); Play(24, T.Handmaid, 0);
        Open(27, T.King); Close(29); Play(31, T.King, 1);
        Play(38, T.Guard, 1); Guess();
        Open(44, T.Guard); Close(48); Play(51, T.Guard, 1); Guess();
        Play(55, T.Countess, 0); Play(59, T.Prince, 0);
        Open(60, T.Baron); Close(62); Play(62, T.Baron, 1);
        var published = new List<Game.Tutorial.TutorialStep>();
        Until(64, () => { published.AddRange(Drain(pubSub.Messages(steps)).Select(m => (Game.Tutorial.TutorialStep)m.Message)); return published.Any(s => s._tutorialComplete); }, "the tutorial's end");
        Assert.Equal(Enumerable.Range(0, 16).Select(i => i * 10), published.Select(s => s._stepNumber));
        Assert.All(published, s => Assert.Equal(Game.Tutorial.StepStatus.COMPLETED, s._stepStatus));
        Assert.Equal("tut_complete", published.Last()._stepId);
    }

    // ---- J14, J15 (local parts) ----

    /// <summary>From the title, a match of one token that the human wins with a right Guard guess
    /// (the guard_guess achievement), up to the achievement's banner.</summary>
    internal static LLGameRoot WinAOneTokenMatchByARightGuardGuess(GameHarness game)
    {
        Game.UI.Events.GameEventController.RemoveHandlers();
        try
        {
            var root = StartLocalMatch(game, Enumerable.Repeat("click SubtractTokens", 6).ToArray(),
                new[] { T.Handmaid, T.Handmaid, T.Handmaid, T.Handmaid, T.Guard, T.Priest, T.Guard, T.Handmaid });
            Assert.Equal(1, State(root).Config.TokensToWin);
            WaitForTurn(game, root, 0);
            Drag(root, T.Guard, 1);
            game.RunUntil(() => GameHarness.Field<bool>(GuardSelect(root), "_active"), 10, "the guess dialog");
            game.Run("click GuessPriest");
            game.RunUntil(() => UiDriver.FindActive("Dismiss") != null, 20, "the banner");
            return root;
        }
        finally { EndRiggedDeck(); }
    }

    [Fact]
    public void ARightGuardGuessEarnsItsAchievementWithTheBannerAndItsAccoladeIsDetailedInTheResults()
    {
        using var game = new GameHarness();
        // The banner shows the achievement, which is saved.
        WinAOneTokenMatchByARightGuardGuess(game);
        var screen = game.Run("screen");
        Assert.Contains("button Dismiss", screen);
        Assert.Contains(GameHarness.Resolve<LLLocalisationService>().GetText("achievement_name_guard_guess"), screen);
        Assert.Contains("guard_guess", PlayerPrefs.GetString("achievement_data"));
        game.Run("click Dismiss");

        // The match (one token) ends on the results; the human's accolade opens its details.
        game.RunUntil(() => GameHarness.Find<LLResultsSceneRoot>() != null, 60, "the results");
        game.Player.Wait(8);
        var accolade = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Single(b => b.name.StartsWith("AccoladeGroup") && b.gameObject.activeInHierarchy);
        Assert.True(UiDriver.Click(accolade.gameObject));
        game.Player.Wait(1);
        var dialog = GameHarness.Find<LLAccoladeInfoDialogRoot>();
        Assert.True(dialog.isShown);
        game.Run("click Exit");
        game.Player.Wait(1);
        Assert.False(dialog.isShown);
        game.Run("click Continue");
        game.RunToTitle();
    }

    // ---- J18 ----

    [Fact]
    public void TheSoakFromTheTitlePlaysAIOnlyMatchesOneAfterAnother()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        WaitForCurtains(game);
        game.Run("call LLTitleRoot.SoakPressed");
        game.RunUntil(() => GameHarness.Find<LLGameRoot>() is LLGameRoot r && r._gameController != null && State(r) != null, 30, "the first soak match");
        var first = GameHarness.Find<LLGameRoot>();
        var st = State(first);
        Assert.True(st.Config.Soak);
        Assert.All(st.Config.Players, p => Assert.Equal(GameConfig.ePlayerType.AI, p.type));
        Assert.Equal(100f, Time.timeScale);
        game.RunUntil(() => GameHarness.Find<LLResultsSceneRoot>() != null, 600, "the first soak match's results");
        Assert.Contains(st.Players, p => p.Score == st.Config.TokensToWin);
        game.RunUntil(() => GameHarness.Find<LLGameRoot>() is LLGameRoot r && r != first && r._gameController != null && State(r) != null, 60, "the next soak match");
        Assert.True(State(GameHarness.Find<LLGameRoot>()).Config.Soak);
    }

    // ---- the card rules and the scoring they rest on (two local humans; plays through GameController.EnqueueAction) ----

    [Fact]
    public void AWrongGuardGuessChangesNothing_ThePriestRevealsAHand_TheBaronsLowerHandLosesAndTheWinnerStartsTheNextRound()
    {
        using var game = new GameHarness();
        try
        {
            var root = StartMatch(game, TwoHumans, 3,
                new[] { T.Handmaid, T.Handmaid, T.Handmaid, T.Handmaid, T.Guard, T.Priest, T.Baron, T.Priest, T.Guard, T.Handmaid });
            var st = State(root);
            Enqueue(game, root, 0, T.Guard, 1, guess: 3);
            Assert.False(st.Players[1].OutOfRound);
            var baron = Held(st, 0, T.Baron);
            Enqueue(game, root, 1, T.Priest, 0);
            Assert.Equal(0, st.Players[1].KnownCardsAndOwners[baron]);
            // Guard (1) in hand against the Priest (2): the Baron's player loses and shows its hand.
            WaitForTurn(game, root, 0);
            var guard = st.Players[0].Hand.First(c => c != null && c.Data.Type == T.Guard);
            Enqueue(game, root, 0, T.Baron, 1);
            game.RunUntil(() => st.Players[1].Score == 1, 30, "the round's end");
            Assert.True(st.Players[0].OutOfRound);
            Assert.Contains(guard, st.Players[0].DiscardPile);
            game.RunUntil(() => st.Players.All(p => !p.OutOfRound && p.GetNumCards() >= 1) && st.Players[st.Round.CurrentPlayer].GetNumCards() == 2, 30, "the next round");
            Assert.Equal(1, st.Round.CurrentPlayer);
        }
        finally { EndRiggedDeck(); }
    }

    [Fact]
    public void HandmaidProtectsUntilItsPlayersNextTurn_TheCountessMustGoBeforeAPrince_ThePrincessIsNeverPlayedAndIsLostOnDiscard()
    {
        using var game = new GameHarness();
        try
        {
            var root = StartMatch(game, TwoHumans, 3,
                new[] { T.Guard, T.Guard, T.Guard, T.Guard, T.Handmaid, T.Guard, T.Prince, T.Priest, T.Countess, T.Princess, T.Guard, T.Guard });
            var st = State(root);
            Enqueue(game, root, 0, T.Handmaid, 0);
            WaitForTurn(game, root, 1);
            Assert.False(CanUse(root, 1, T.Guard, 0));
            Assert.False(CanUse(root, 1, T.Priest, 0));
            // With every other player protected a card may be aimed at its own player, as a plain discard.
            Assert.True(CanUse(root, 1, T.Priest, 1));
            Enqueue(game, root, 1, T.Priest, 1);
            Assert.DoesNotContain(0, st.Players[1].KnownCardsAndOwners.Values);

            WaitForTurn(game, root, 0);
            Assert.False(st.Players[0].Handmaid);
            Assert.True(CanUse(root, 1, T.Guard, 0));
            Assert.False(CanUse(root, 0, T.Prince, 1));
            Assert.False(CanUse(root, 0, T.Prince, 0));
            Assert.False(CanUse(root, 0, T.Countess, 1));
            Enqueue(game, root, 0, T.Countess, 0);

            WaitForTurn(game, root, 1);
            Assert.False(CanUse(root, 1, T.Princess, 0));
            Assert.False(CanUse(root, 1, T.Princess, 1));
            Enqueue(game, root, 1, T.Guard, 0, guess: 4);
            Enqueue(game, root, 0, T.Prince, 1);
            game.RunUntil(() => st.Players[0].Score == 1, 30, "the round's end");
            Assert.True(st.Players[1].OutOfRound);
            Assert.Contains(st.Players[1].DiscardPile, c => c.Data.Type == T.Princess);
            Assert.Equal(0, st.Players[1].GetNumCards());
        }
        finally { EndRiggedDeck(); }
    }

    /// <summary>Against an AI holding two Princes, whose only play is a Prince aimed at the human (two
    /// local humans can't trade: the hand shows both seats' cards and loses track of traded ones).</summary>
    [Fact]
    public void TheKingTradesHands_ThePrinceMakesItsTargetDiscardAndDraw_FromTheSetAsideCardOnceTheDeckIsEmpty()
    {
        using var game = new GameHarness();
        try
        {
            var root = StartMatch(game, new[] { GameConfig.ePlayerType.Human, GameConfig.ePlayerType.AI }, 3,
                new[] { T.Countess, T.Guard, T.Guard, T.Guard, T.King, T.Priest, T.Prince, T.Prince, T.Baron, T.Prince });
            var st = State(root);
            WaitForTurn(game, root, 0);
            Card setAside = st.Bank[0], mine = Held(st, 0, T.Prince), theirs = Held(st, 1, T.Priest);
            Enqueue(game, root, 0, T.King, 1);
            Assert.Contains(theirs, st.Players[0].Hand);
            Assert.Contains(mine, st.Players[1].Hand);

            // The AI's Prince: the human discards the traded Priest and draws the Baron.
            WaitForTurn(game, root, 0);
            Assert.Contains(theirs, st.Players[0].DiscardPile);
            Assert.Contains(st.Players[0].Hand, c => c != null && c.Data.Type == T.Baron);

            // The turn's draw took the deck's last card; the Prince's target draws the set-aside card.
            Assert.Equal(0, st.Deck.Remaining);
            var held = st.Players[1].GetRemainingCard();
            root._gameController.EnqueueAction(new UseCardAction(st.GameActions.Count, Held(st, 0, T.Prince).CardId, 1));
            game.RunUntil(() => st.Players[1].Hand.Contains(setAside), 30, "the set-aside card");
            Assert.Contains(held, st.Players[1].DiscardPile);
            // The deck is out: the Countess (7) beats the Baron (3).
            game.RunUntil(() => st.Players[1].Score == 1, 30, "the round's end");
            Assert.Equal(0, st.Players[0].Score);
        }
        finally { EndRiggedDeck(); }
    }

    [Fact]
    public void ARoundEndsWhenTheDeckRunsOut_TheHighestHandWins_ATieGoesToTheHigherDiscards_AndTheMatchEndsAtTheTokensToWin()
    {
        using var game = new GameHarness();
        try
        {
            var root = StartMatch(game, TwoHumans, 2,
                new[] { T.Guard, T.Guard, T.Guard, T.Guard, T.Priest, T.Priest, T.Guard, T.Handmaid },
                new[] { T.Guard, T.Guard, T.Guard, T.Guard, T.Guard, T.Princess, T.Priest, T.Countess });
            var st = State(root);
            // Priest against Priest: seat 1's discarded Handmaid (4) beats seat 0's Guard (1).
            Enqueue(game, root, 0, T.Guard, 1, guess: 3);
            Enqueue(game, root, 1, T.Handmaid, 1);
            game.RunUntil(() => st.Players.Sum(p => p.Score) == 1, 30, "round one's end");
            Assert.Equal(1, st.Players[1].Score);

            // Round two, begun by its winner: the Princess (8) beats the Guard (1), and two tokens end the match.
            Enqueue(game, root, 1, T.Priest, 0);
            Enqueue(game, root, 0, T.Countess, 0);
            game.RunUntil(() => GameHarness.Find<LLResultsSceneRoot>() != null, 60, "the results");
            Assert.Equal(new[] { 0, 2 }, st.Players.Select(p => p.Score));
        }
        finally { EndRiggedDeck(); }
    }
}
