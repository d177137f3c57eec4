using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Data
{
    /// <summary>
    /// Repositories better express intent than referencing prefabs directly - this is stored on the CardCollection prefab
    /// </summary>
    public class CardRepository : SerializedMonoBehaviour
    {

        public CardData[] Cards;
        /// <summary>
        /// A List of arrays is serialized through Odin, which is why the class derives from
        /// SerializedMonoBehaviour.
        /// </summary>
        public List<CardData[]> RiggedDecks;

        public CardRepository()
        {

        }

        /// <summary>
        /// Relies on Cards being stored in eType order, one entry per type.
        /// </summary>
        public CardData GetCardForType(CardData.eType type)
        {
            return Cards[(int)type];
        }


    }
}
