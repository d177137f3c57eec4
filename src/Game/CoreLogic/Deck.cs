/*
 * Keeps the full card set and, each round, builds a fresh draw queue from either the next preset
 * list in _riggedDecks or a shuffled copy of every card. PrepareDeck must run before Take,
 * Remaining or ToString, because all three read the queue it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Util;

namespace Game.CoreLogic
{
    public class Deck
    {
        private List<Card> _cards = null;
        private CowQueue<Card> _currentDeck;
        private UnityRandom _urand;
        private List<List<Card>> _riggedDecks;  //if this is set, we will use this deck before resuming normal play.
        private int _round = 0;

        public Deck(IEnumerable<Card> cards, UnityRandom urand, List<List<Card>> riggedDecks = null)
        {
            _cards = cards.ToList();
            _urand = urand;
            _riggedDecks = riggedDecks;
        }
        
        public void PrepareDeck()
        {
            // Preset lists are picked by round number. With two lists, rounds 0 and 1 use them and
            // round 2 onward is shuffled.
            if (_riggedDecks != null && _round < _riggedDecks.Count)
            {
                // Copying keeps the stored preset list apart from the queue being drawn from.
                var riggedDeck = new List<Card>(_riggedDecks[_round]);
                _currentDeck = new CowQueue<Card>(riggedDeck);
            }
            else
            {
                PrepareShuffledDeck();
            }
            // State is reset on every card in the full set, not only on the queued ones.
            foreach( var card in _cards )
            {
                card.ResetState();
            }
            // Advancing here makes the next call pick the next preset list.
            ++_round;
        }

        private void PrepareShuffledDeck()
        {
             var deck = new List<Card>(_cards);
             //Fisher/yates shuffle
             int i = deck.Count;
             // With 3 cards, i becomes 2 and then 1, so j is drawn from 0..2 and then from 0..1.
             while (i > 1)
             {
                 i--;
                 int j = _urand.Range(0, i + 1);//random list index 0->i

                 Card swap = deck[j];
                 deck[j] = deck[i];
                 deck[i] = swap;
             } 
             _currentDeck = new CowQueue<Card>(deck);
        }

        public Card Take()
        {
            // An empty queue yields null, which DealCard checks before it falls back to the bank.
            if (_currentDeck.Count == 0)
            {
               return null; 
            }
            return _currentDeck.Dequeue();
        }

        public int Remaining
        {
            get { return _currentDeck.Count; }
        }
        
        public override string ToString()
        {
            var deckCards = _currentDeck.ToList();
            if (deckCards.Count == 0)
            {
                return string.Empty;
            }
            string text = string.Empty + deckCards[0].CardId;
            for( int i = 1; i < deckCards.Count; ++i )
            {
                text += " " + deckCards[i].CardId;
            }
            return text;
        }
    }
}
