/*
 * Asset that lists the taunts offered in game, each a text ID and an icon; TauntHUD maps entries
 * to them by array index.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Game.UI
{
    [Serializable]
    public class TauntConfig
    {
        public string textID;
        public Sprite icon;
    }

    [CreateAssetMenu(fileName = "TauntRepo", menuName = "LoveLetter/TauntRepo")]
    public class TauntRepo : ScriptableObject
    {
        public TauntConfig[] taunts;
    }
}
