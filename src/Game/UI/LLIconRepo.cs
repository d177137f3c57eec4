/*
 * Maps effect kinds, effect results and player types to sprites. All three tables are filled in
 * the inspector and stored through Odin's serialized ScriptableObject, which lets dictionaries be
 * saved. Each getter returns the mapped sprite, or null when the key has no entry.
 */
using System.Collections.Generic;
using Game.CoreLogic;
using Game.CoreLogic.Cards;
using static Game.CoreLogic.GameConfig;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Game.UI
{
    [CreateAssetMenu(fileName = "IconRepo", menuName = "LoveLetter/IconRepo")]
    public class LLIconRepo : SerializedScriptableObject
    {
        /// <summary>
        /// A missing key is not an error: the getters check ContainsKey first, so callers get null
        /// instead of a KeyNotFoundException.
        /// </summary>
        [SerializeField] private Dictionary<eEffect, Sprite> _cardEffectIcons;
        [SerializeField] private Dictionary<eEffectResult, Sprite> _resultIcons;
        [SerializeField] private Dictionary<ePlayerType, Sprite> _playerTypeIcons;

        public Sprite GetEffectIcon(eEffect effect)
        {
            if (_cardEffectIcons.ContainsKey(effect))
            {
                return _cardEffectIcons[effect];
            }

            return null;
        }

        public Sprite GetResultIcon(eEffectResult result)
        {
            if (_resultIcons.ContainsKey(result))
            {
                return _resultIcons[result];
            }

            return null;
        }

        public Sprite GetPlayerTypeIcon(ePlayerType playerType)
        {
            if (_playerTypeIcons.ContainsKey(playerType))
            {
                return _playerTypeIcons[playerType];
            }

            return null;
        }
    }
}
