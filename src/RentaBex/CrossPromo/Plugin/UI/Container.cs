/*
 * Abstract base for the sections of the game details popup. Init keeps the owning popup for
 * subclasses to use, and Zoom does nothing unless overridden.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using RentaBex.Common.Plugin.UI;
using UnityEngine.UI;

namespace RentaBex.CrossPromo.Plugin.UI
{
    /// <summary>
    /// Container is the base class for crosspromo popup sections
    /// </summary>
    public abstract class Container : UIBehaviour
    {
        [Serializable]
        public class UIContainer
        {
            public RectTransform RectTransform;
            public Transform Loading;
            public LayoutElement Layout;
        }

        /// <summary>
        /// Inspector references to the section's transform, loading indicator and layout element.
        /// </summary>
        public UIContainer uiContainer;
        protected GameDetailsPopup _popup;

        public virtual void Zoom(bool zoomed)
        {
            // Intentionally left blank
        }


        public virtual void Init(GameDetailsPopup popup)
        {
            _popup = popup;
        }
    }
}
