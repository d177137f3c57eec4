using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.CoreLogic;
using Game.CoreLogic;
using Game.Data;
using Game.Scenes;
using Game.UI;
using LoveLetter.Scenes;
using Stubs;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using T = Game.Data.CardData.eType;

/// <summary>J3 local match, J4 in-match actions, J5 tutorial, J14/J15 local parts, J18 soak (issue 5).</summary>
public class GameTests : IClassFixture<StubServerFixture>
{
    readonly ITestOutputHelper _out;
    public GameTests(ITestOutputHelper output) { _out = output; }

    static GameState State(LLGameRoot root) => GameHarness.Field<GameState>(root._gameController, "_gameState");
    static UIDelegate Ui(LLGameRoot root) => root.GetComponent<UIDelegate>();

    /// <summary>Title → local play → game config (the clicks given) → Start, with the rounds' draw
    /// orders set on the game's rigged test deck (none: the shuffled deck).</summary>
    static LLGameRoot StartLocalMatch(GameHarness game, string[] configClicks, params T[][] riggedRounds)
    {
        game.RunToTitle();
        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(1);
        game.Run("call LLGameModeSelectDialogRoot.PlayLocalGame");
        game.Player.Wait(1);
        foreach (var c in configClicks) game.Run(c);
        LoveLetterGlobalSettings.UseRiggedTestDeck = riggedRounds.Length > 0;
        game.Run("click Start");
        game.RunUntil(() => GameHarness.Find<LLGameRoot>() != null, 10, "the game scene");
        var root = GameHarness.Find<LLGameRoot>();
        if (riggedRounds.Length > 0)
        {
            var repo = GameHarness.Field<CardRepository>(root, "_riggedTestRepository");
            repo.RiggedDecks = riggedRounds.Select(r => r.Select(t => repo.GetCardForType(t)).ToArray()).ToList();
        }
        game.RunUntil(() => root._gameController != null && GameHarness.Field<GameState>(root._gameController, "_gameState") != null, 10, "the match");
        return root;
    }

    /// <summary>Runs until the seat's turn waits for its play (two cards in hand, enabled).</summary>
    static void WaitForTurn(GameHarness game, LLGameRoot root, int seat, float seconds = 30)
    {
        var st = State(root);
        var hand = GameHarness.Field<PlayerHand>(Ui(root), "_playerHand");
        game.RunUntil(() => st.Round.CurrentPlayer == seat && st.Players[seat].GetNumCards() == 2 && st.Players[seat].Hand.All(c =>
        {
            try { var pc = hand.GetCardForId(c.CardId); return pc.IsCardEnabled() && pc.enabled && pc.gameObject.activeInHierarchy; }
            catch (Exception) { return false; }
        }), seconds, "seat " + seat + "'s turn");
    }

    static string Hands(GameState st) => string.Join(" | ", st.Players.Select(p => (p.OutOfRound ? "OUT " : "") + (p.Handmaid ? "HM " : "") + string.Join(",", p.Hand.Where(c => c != null).Select(c => c.Data.Type + "#" + c.CardId))));

    /// <summary>Drags the seat-0 human's card of that kind onto the target's HUD, as the player's drag command does.</summary>
    static void Drag(LLGameRoot root, T card, int target)
    {
        var st = State(root);
        var ui = Ui(root);
        var c = st.Players[0].Hand.First(x => x != null && x.Data.Type == card);
        var pc = GameHarness.Field<PlayerHand>(ui, "_playerHand").GetCardForId(c.CardId);
        var hud = GameHarness.Field<PlayerHUD[]>(ui, "_playerHUDs")[GameHarness.Field<Dictionary<int, int>>(ui, "_playerHUDLookupTable")[target]];
        Assert.True(UiDriver.Drag(pc.gameObject, hud.gameObject));
    }

    [Fact]
    public void ExploreTutorial()
    {
        using var game = new GameHarness();
        game.RunToTitle();
        game.Run("call LLTitleRoot.LocalPlayPressed");
        game.Player.Wait(1);
        game.Run("call LLGameModeSelectDialogRoot.PlayTutorial");
        game.RunUntil(() => GameHarness.Find<LLTutorialDialogRoot>() is LLTutorialDialogRoot d && GameHarness.Field<object>(d, "_tutorialUI") != null, 20, "the tutorial");
        var root = GameHarness.Find<LLGameRoot>();
        var st = State(root);
        var dialog = GameHarness.Find<LLTutorialDialogRoot>();
        var tap = GameHarness.Field<UnityEngine.UI.Button>(dialog, "_tapToContinue");
        var text = GameHarness.Field<Shared.Scripts.TextLocalizer>(dialog, "_text");
        var step = GameHarness.Field<Game.Tutorial.TutorialStep>(GameHarness.Field<object>(dialog, "_tutorialUI"), "_currentStep");
        var cardInfo = GameHarness.Field<LLCardInfoDialogRoot>(Ui(root), "_cardInfoView");
        var hand = GameHarness.Field<PlayerHand>(Ui(root), "_playerHand");
        int Msg() { var k = GameHarness.Field<string>(text, "_key") ?? ""; var m = System.Text.RegularExpressions.Regex.Match(k, "[0-9]+$"); return m.Success ? int.Parse(m.Value) : -1; }
        float seen = -1;
        void Until(Func<bool> ready, string what) => game.RunUntil(() =>
        {
            if (tap.gameObject.activeInHierarchy)
            {
                if (seen < 0) seen = Time.unscaledTime;
                else if (Time.unscaledTime - seen > 0.8f) { _out.WriteLine("tap " + Msg()); Assert.True(UiDriver.Click(tap.gameObject)); seen = -1; }
                return false;
            }
            seen = -1;
            return ready();
        }, 120, what);
        PlayerCard Card(T t) { var c = st.Players[0].Hand.FirstOrDefault(x => x != null && x.Data.Type == t); if (c == null) return null; try { return hand.GetCardForId(c.CardId); } catch (Exception) { return null; } }
        void Open(int msg, T t) { Until(() => Msg() == msg && Card(t) is PlayerCard p && p.gameObject.activeInHierarchy && !cardInfo.isShown, "open " + t); _out.WriteLine("open " + t + " at " + Msg()); Assert.True(UiDriver.Click(Card(t).gameObject)); }
        void Close(int msg) { Until(() => Msg() == msg && cardInfo.isShown && !GameHarness.Field<bool>(cardInfo, "_preventClose"), "close at " + msg); _out.WriteLine("close at " + Msg()); game.Run("call LLCardInfoDialogRoot.Close"); }
        void Play(int msg, T t, int target) { Until(() => Msg() == msg && !cardInfo.isShown && Card(t) is PlayerCard p && p.IsCardEnabled() && !GameHarness.Field<bool>(p, "_tutorialInteractOverride"), "play " + t); _out.WriteLine("play " + t + " at " + Msg()); Drag(root, t, target); }
        void Guess() { var g = GameHarness.Field<LLGuardSelectDialogRoot>(Ui(root), "_guardSelect"); Until(() => GameHarness.Field<bool>(g, "_active"), "guard dialog"); var b = GameHarness.Field<UnityEngine.UI.Button[]>(g, "_cardButtons").Single(x => x.interactable); _out.WriteLine("guess " + b.name); Assert.True(UiDriver.Click(b.gameObject)); }
        void Move(int msg, string button) { Until(() => Msg() == msg && GameHarness.Field<LLMoveViewDialogRoot>(Ui(root), "_moveView").gameObject.activeInHierarchy, button); _out.WriteLine(button + " at " + Msg()); _out.WriteLine(game.Run("click " + (button == "CycleInfo" ? "Card/CycleInfo" : "LLMoveViewDialogRoot/Close"))); }

        Open(6, T.Priest); Close(9); Play(10, T.Priest, 1); Close(11);
        Move(181, "CycleInfo"); Move(182, "Close");
        Open(19, T.Princess); Close(21); Open(22, T.Handmaid); Close(23); Play(24, T.Handmaid, 0);
        Open(27, T.King); Close(29); Play(31, T.King, 1);
        Play(38, T.Guard, 1); Guess();
        Open(44, T.Guard); Close(48); Play(51, T.Guard, 1); Guess();
        Play(55, T.Countess, 0); Play(59, T.Prince, 0);
        Open(60, T.Baron); Close(62); Play(62, T.Baron, 1);
        Until(() => step._tutorialComplete, "the end of the tutorial");
        _out.WriteLine(step.ToString() + " scores " + st.Players[0].Score + "-" + st.Players[1].Score);
    }
}
