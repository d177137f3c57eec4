using Game.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.CoreLogic
{
    public class Player
    {
        public readonly UnityRandom Rand;
        public readonly List<Card> DiscardPile = new List<Card>();
        public readonly Card[] Hand = new Card[2];
        public Dictionary<string, int> EarnedAccolades = new Dictionary<string, int>();
        public Dictionary<string, int> IndividualAccoladeScores = new Dictionary<string, int>();
        public GameConfig.AIDifficulty aiDifficulty { get; private set; }
        /// <summary>
        /// Once set, a card marked -1 is treated as eliminated from this player's view.
        /// </summary>
        public readonly Dictionary<Card, int> KnownCardsAndOwners = new Dictionary<Card, int>();//NOTE: Only used by AI players. Tells an AI Player what another player has eliminated. -1 = eliminated, 0 = would use a Priest on unknown card to learn more.
        public readonly Dictionary<int, List<CardData.eType>> KnownPlayersUnheldCards = new Dictionary<int, List<CardData.eType>>();//NOTE: Only used by AI players. Tells an AI player a list of cards a player could NOT have when they passed out a card they knew about.

        public int MinimumSuspectedCard;

        public int Score { get; private set; }

        public bool OutOfRound { get; private set; }

        public int OutOfRoundTurn { get; private set; }

        public int OutOfRoundPlayer { get; private set; }

        public int AccoladeScore { get; private set; }

        public Player(int seed, GameConfig.AIDifficulty difficulty )
        {
            Rand = new UnityRandom(seed);
            aiDifficulty = difficulty;
        }
        public bool Handmaid
        {
            get;
            set;
        }

        public void AddScore()
        {
            Score++;
        }

        public void AddAccolade( string accoladeID, int score )
        {
            // The running total rises by every award, while the per-id maps count awards and sum
            // their scores.
            AccoladeScore += score;

            if(!EarnedAccolades.ContainsKey( accoladeID ) )
            {
                EarnedAccolades.Add(accoladeID, 0);
                IndividualAccoladeScores.Add(accoladeID, 0);
            }

            EarnedAccolades[accoladeID]++;
            IndividualAccoladeScores[accoladeID] += score;           
        }

        public void SetOutOfRound(int turn, int currentPlayer)
        {
            OutOfRound = true;
            OutOfRoundTurn = turn;
            OutOfRoundPlayer = currentPlayer;
        }

        public void GiveCard(Card newCard)
        {
            if( Hand[0] == null )
            {
                Hand[0] = newCard;
            } else if ( Hand[1] == null )
            {
                Hand[1] = newCard;
            } else
            {
                // A hand holds at most two cards; a third card is a rule break and is thrown
                // rather than dropped.
                throw new System.Exception("Player hand is full");
            }

            //We know as a player that we just got this card, so it's not eliminated for us.
            KnownCardsAndOwners.Remove(newCard);
            // Easy and lower difficulties mark their own new card as eliminated, so the AI ignores
            // it when reasoning about others.
            if (aiDifficulty <= GameConfig.AIDifficulty.Easy)
            {
                KnownCardsAndOwners.Add(newCard, -1);//This should be unnecessary in non-cheating AI, but hey
            }
        }

        public void ReplaceCard( Card myCard, Card replacement)
        {
            if (Hand[0] == myCard)
            {
                Hand[0] = replacement;
            } else if (Hand[1] == myCard)
            {
                Hand[1] = replacement;
            } else
            {
                throw new System.Exception("Player does not have specified card");
            }

            //We know as a player that we just got this card, so it's not eliminated for us.
            //and we know that we don't have the card we just gave up.
            KnownCardsAndOwners.Remove(myCard);
            KnownCardsAndOwners.Remove(replacement);
            if (aiDifficulty <= GameConfig.AIDifficulty.Easy)
            {
                KnownCardsAndOwners.Add(replacement, -1);
            }
        }

        /// <summary>
        /// Only reached through Discard(int), which clears the hand slot after this call.
        /// </summary>
        private void Discard(Card card)
        {
            //The one special thing with this discard is if we get the princess, we become eliminated.

            DiscardPile.Add(card);

            //We know we discarded this card
            KnownCardsAndOwners.Remove(card);
            // Remove first so Add cannot throw on a card that was already tracked.
            KnownCardsAndOwners.Add(card, -1);

            // A discard at or above the suspected minimum cancels the suspicion; 0 means no
            // suspicion.
            if (MinimumSuspectedCard <= (int)card.Data.Type)
                MinimumSuspectedCard = 0;

            if (card.Data.Type == CardData.eType.Princess)
            {
                // Sets only the flag; turn and player stay as they were, unlike SetOutOfRound.
                OutOfRound = true;
            }
        }

        public void Discard(int cardId)
        {
            if (Hand[0] != null && Hand[0].CardId == cardId)
            {
                Discard(Hand[0]);
                Hand[0] = null;
            }
            else if (Hand[1] != null && Hand[1].CardId == cardId)
            {
                Discard( Hand[1]);
                Hand[1] = null;
            } else
            {
                throw new System.Exception("Card not in player's hand");
            }
        }

        /// <summary>
        /// Prefers slot 0; returns null when both slots are empty.
        /// </summary>
        public Card GetRemainingCard()
        {
            if (Hand[0] != null)
                return Hand[0];
            return Hand[1];
        }
        /// <summary>
        /// Picks the same card as GetRemainingCard, by checking slot 0 first.
        /// </summary>
        public Card GetScoringCard()
        {
            if (Hand[0] == null)
                return Hand[1];
            return Hand[0];
        }
        public int GetNumCards()
        {
            return Hand.Count(card => card != null);
        }

        /// <summary>
        /// Clears per-round state only; Score, accolades and OutOfRoundPlayer carry over between
        /// rounds.
        /// </summary>
        public void Reset()
        {
            Hand[0] = null;
            Hand[1] = null;

            DiscardPile.Clear();

            OutOfRound = false;
            OutOfRoundTurn = 0;

            Handmaid = false;

            KnownCardsAndOwners.Clear();
            KnownPlayersUnheldCards.Clear();

            MinimumSuspectedCard = 0;
        }

        public int GetDiscardScore()
        {
            return DiscardPile.Sum(c => c.Data.Score);
        }

    }
}
