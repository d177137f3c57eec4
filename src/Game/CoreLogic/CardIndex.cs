/*
 * Stores created cards in a list where a card's id is its position. GetNextCardId returns the
 * current count, and Get indexes the list directly.
 */
using System.Collections.Generic;

namespace Game.CoreLogic
{
    public class CardIndex
    {
        public List<Card> Cards;

        public CardIndex()
        {
            Cards = new List<Card>();
        }

        public int GetNextCardId()
        {
            return Cards.Count;
        }

        public void Add(Card newCard)
        {
            Cards.Add(newCard);
        }

        public Card Get(int cardId)
        {
            return Cards[cardId];
        }
    }
}
