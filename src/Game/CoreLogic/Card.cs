/*
 * Card pairs a numeric id with shared CardData and a Darken flag; ResetState clears the flag back
 * to false.
 */
using Game.Data;

namespace Game.CoreLogic
{
    public class Card
    {
        public readonly int CardId;
        public readonly CardData Data;
        public bool Darken;

        public Card(int cardId, CardData data, bool darken = false)
        {
            CardId = cardId;
            Data = data;
            Darken = darken;
        }

        public void ResetState()
        {
            Darken = false;
        }
    }
}
