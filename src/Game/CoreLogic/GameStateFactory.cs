/*
 * Builds a new GameState from a config, picking the tutorial or the standard path by game type.
 * Both paths create one UnityRandom from the config seed and draw one value per player to seed
 * that player's own generator. They then hand that same generator to the Deck and to the
 * GameState, so the deck receives it only after all player draws.
 */
using Assets.Game.CoreLogic;
using UnityEngine;

namespace Game.CoreLogic
{
    /// <summary>
    /// Creates and seeds a GameState based on a configuration
    /// </summary>
    internal class GameStateFactory
    {

        private CardFactory _cardFactory;

        private CardIndex _index;

        private GameConfig _config;

        public GameStateFactory( CardFactory cardFactory, CardIndex index, GameConfig config )
        {
            _cardFactory = cardFactory;
            _index = index;
            _config = config;

        }

        public GameState CreateGameState()
        {
            
            if( _config.GameType == GameConfig.eGameType.Tutorial )
            {
                return CreateTutorialGameState();
            }
            
            return CreateStandardGameState();
        }

        private GameState CreateStandardGameState()
        {
            UnityRandom rand = new UnityRandom(_config.Seed);



            Player[] players = new Player[_config.Players.Length];
            for (int i = 0; i < players.Length; i++)
            {
                // Players draw from rand before the deck is built, so adding, removing or
                // reordering draws here changes the generator's state when the deck receives it.
                players[i] = new Player(rand.Next(), _config.Players[i].difficulty);
            }

            var cards = _cardFactory.CreateCards();
            var riggedDecks = _cardFactory.CreateRiggedDecks();
            var deck = new Deck(cards, rand, riggedDecks);

            return new GameState(players, deck, _index, _config, rand);
        }

        public GameState CreateTutorialGameState()
        {
            UnityRandom rand = new UnityRandom(_config.Seed);

            // The tutorial always has two players and reads only the first two config entries, so
            // config.Players needs at least two entries or the indexing below throws.
            Player[] players = new Player[2];
            for (int i = 0; i < players.Length; i++)
            {
                players[i] = new Player(rand.Next(), _config.Players[i].difficulty);
            }

            var cards = _cardFactory.CreateCards();
            var riggedDecks = _cardFactory.CreateRiggedDecks();
            var deck = new Deck(cards, rand, riggedDecks);

            return new GameState(players, deck, _index, _config, rand);
        }
    }
}
