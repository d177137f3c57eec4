/*
 * Toggle subclass that recolors itself when its on state changes. Its background uses ColorOn or
 * ColorOff, and its label uses ColorCheckMarkOn or white.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.Common.Plugin.UI
{
    [Serializable]
    public class TabToggle : Toggle
    {
        public Color ColorOn;
        public Color ColorOff;
        public Color ColorCheckMarkOn;
        public Text Text;
        public Image CheckMark;

        protected override void Start()
        {
            base.Start();
            
            // Colors are refreshed only on later changes, so the starting state keeps whatever
            // colors were set in the editor.
            onValueChanged.AddListener(OnValueChanged);
        }

        private void OnValueChanged(bool value)
        {
            RefreshShadowLine();
        }

        private void RefreshShadowLine()
        {
            targetGraphic.color = isOn ? ColorOn : ColorOff;
            Text.color = isOn ? ColorCheckMarkOn : Color.white;
            // The check mark color is the same whether the toggle is on or off.
            CheckMark.color = ColorCheckMarkOn;
        }
    }
}
