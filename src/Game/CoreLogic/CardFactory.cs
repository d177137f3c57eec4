/*
 * Builds Card objects from the repository and registers each in the shared CardIndex. CreateCards
 * makes DeckCount copies of every card data entry. CreateRiggedDecks builds one list per rigged
 * deck definition, or returns null when none exist. Both draw ids from the same index, so ids keep
 * rising across calls.
 */
using System.Collections.Generic;
using Game.Data;

namespace Game.CoreLogic
{
    public class CardFactory
    {
        private CardRepository _repository;
        private CardIndex _index;

        public CardFactory(CardRepository repository, CardIndex index)
        {
            _repository = repository;
            _index = index;
        }

        public IEnumerable<Card> CreateCards()
        {
            var cards = new List<Card>();
            foreach (var cardData in _repository.Cards)
            {
                for (var i = 0; i < cardData.DeckCount; ++i)
                {
                    // The id must be read before Add, because GetNextCardId returns the current
                    // count; this keeps each id equal to the card's index position.
                    var cardId = _index.GetNextCardId();
                    var card = new Card(cardId, cardData);
                    _index.Add(card);
                    cards.Add(card);
                }
            }

            return cards;
        }

        public List<List<Card>> CreateRiggedDecks()
        {
            if (_repository.RiggedDecks == null)
            {
                return null;
            }

            var riggedDecks = new List<List<Card>>();
            foreach (var cardTypes in _repository.RiggedDecks)
            {
                var deck = new List<Card>();
                foreach (var type in cardTypes)
                {
                    var cardId = _index.GetNextCardId();
                    var card = new Card(cardId, type);
                    _index.Add(card);
                    deck.Add(card);
                }

                riggedDecks.Add(deck);
            }

            return riggedDecks;
        }
    }
}
