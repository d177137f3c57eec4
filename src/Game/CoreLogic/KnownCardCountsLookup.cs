using Assets.Game.CoreLogic;
using Game.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.CoreLogic
{
    /// <summary>
    /// Counts, per card type, the cards the local human can see: all discard piles, their own hand
    /// and the visible end of the bank.
    /// </summary>
    public class KnownCardCountsLookup
    {
        /// <summary>
        /// One slot per CardData.eType value, so its length must track that enum.
        /// </summary>
        private int[] _counts = new int[8];
        public KnownCardCountsLookup(GameState gs, GameController gameCon)
        {
            //Get all the cards the local human should know about
            var knownCards = new List<Card>();
            foreach( var player in gs.Players )
            {
                knownCards.AddRange( player.DiscardPile );
                // IndexOf gives the seat index that GameController uses to identify players.
                if( gameCon.IsLocalHuman( System.Array.IndexOf(gs.Players, player) ) )
                {
                    foreach( var card in player.Hand)
                    {
                        if( card != null )
                        {
                            knownCards.Add( card );
                        }
                    }
                }
            }

            var bankCount = gs.Bank.Count;
            // With two cards in the bank the start index stops at 0, so both are counted; one or
            // zero cards skips this step.
            if( bankCount > 1 )
            {
                //Add the last 3 cards of the bank (these are the ones that are ever shown to the user)
                for (int i = Mathf.Max(0, bankCount - 3); i < bankCount; i++)
                {
                    knownCards.Add( gs.Bank[i] );
                }
            }

            for (int i = 0; i < _counts.Length; i++)
            {
                int type = i;
                // Copying i into type keeps each lambda bound to this pass's value.
                _counts[i] = knownCards.Count(c => (int)c.Data.Type == type);
            }
        }

        public int OfType( CardData.eType type )
        {
            return _counts[(int)type];
        }
    }
}
