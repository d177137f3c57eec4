/*
 * Bundles everything one game needs into a single object: config, players, deck, turn tracking,
 * card index and the shared random source, plus a bank of cards and a log of game actions that
 * both start empty.
 */
using Game.CoreLogic;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.CoreLogic
{
    public class GameState
    {
        public readonly GameConfig Config;
        public readonly Player[] Players;
        public readonly Deck Deck;
        public readonly Round Round;
        public readonly CardIndex Index;
        public readonly UnityRandom Rand;
        public List<Card> Bank;
        public List<IGameAction> GameActions;

        public GameState( Player[] players, Deck deck, CardIndex index, GameConfig config, UnityRandom rand)
        {
            Config = config;

            Players = players;
            Deck = deck;
            // Round receives the player count so its turn rotation wraps back to player 0 after
            // the last player.
            Round = new Round( players.Length );
            Index = index;
            Rand = rand;

            GameActions = new List<IGameAction>();

            Bank = new List<Card>();
        }


    }
}
