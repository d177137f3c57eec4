/*
 * Plays games with AI players only: each time the scene finishes its transition in, it logs a
 * running game count, builds a random local game of 2 to 4 AI players with the soak flag set, and
 * changes scene to the game root through the curtains.
 */
using System;
using Game.CoreLogic;
using Shared.Scripts;
using UnityEngine;
using Zenject;

namespace Game.Scenes
{
    public class LLSoakRoot : SceneRoot
    {
        [Inject]
        ICurtains _curtains;
        
        public override void OnTransitionInComplete()
        {
            base.OnTransitionInComplete();
            
            // The counter starts at -1 and is incremented before printing, so the first game logs
            // 0.
            logger.Info("Games played: "+ ++GamesPlayed);

            // The integer Random.Range excludes its upper bound, so this yields 2, 3 or 4 players.
            GamePlayerConfig[] players = new GamePlayerConfig[UnityEngine.Random.Range(2,5)];
            for (int i = 0; i < players.Length; i++)
            {
                // Player i gets the difficulty whose value is i, so a 3-player game uses
                // difficulty values 0, 1 and 2.
                players[i] = new GamePlayerConfig(GameConfig.ePlayerType.AI, (GameConfig.AIDifficulty)i);
                players[i].playerIconIndex = i;
            }

            // ToBinary returns a long; the cast keeps only its low 32 bits as the seed.
            int seed = (int)DateTime.UtcNow.ToBinary();
            
            GameConfig gameConfig = new GameConfig(players, GameConfig.eGameType.Local, seed, soak: true);
            LLGameRoot.GameParams gameParams = new LLGameRoot.GameParams(gameConfig);
            _curtains.ChangeSceneT<LLGameRoot, LLGameRoot.GameParams>(gameParams);
        }

        /// <summary>
        /// Static, so the count lasts across scene loads.
        /// </summary>
        private static int GamesPlayed = -1;
    }
}
