using System;
using UnityEngine;

namespace RentaBex.CrossPromo.Plugin.Domain.Data
{
    /// <summary>
    /// Look of the cross-promo popups that a game may change without touching the prefabs.
    /// </summary>
    [Serializable]
    public class CrossPromoSkin
    {
        [Serializable]
        public class TextSkin
        {
            public float FontSize = 36f;
            public Color Color = Color.white;
        }

        public TextSkin PopupHeaderText = new TextSkin();
    }
}
