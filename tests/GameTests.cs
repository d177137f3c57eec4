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
    public void Explore()
    {
        using var game = new GameHarness();
        try
        {
            var root = StartLocalMatch(game, new string[0], new[] {
                T.Guard, T.Guard, T.Guard, T.Guard,          // bank
                T.Priest, T.Priest,                          // deal: human, AI
                T.Handmaid, T.Priest, T.Baron, T.Priest, T.Priest, T.Priest });
            var st = State(root);
            WaitForTurn(game, root, 0);
            _out.WriteLine(Hands(st));
            Drag(root, T.Handmaid, 0);
            game.Player.Wait(3);
            _out.WriteLine(Hands(st) + " cur " + st.Round.CurrentPlayer);
            WaitForTurn(game, root, 0);
            _out.WriteLine(Hands(st));
            Drag(root, T.Baron, 1);
            game.Player.Wait(5);
            _out.WriteLine(Hands(st) + " cur " + st.Round.CurrentPlayer);
            _out.WriteLine(game.Run("screen"));
        }
        finally { LoveLetterGlobalSettings.UseRiggedTestDeck = false; }
    }
}
