using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.CrossPromo.Plugin.UI
{
    /// <summary>
    /// A filter tab of the more-games popup: TabToggle with a TextMesh Pro label.
    /// </summary>
    [Serializable]
    public class TabToggleTMP : Toggle
    {
        public Color ColorOn;
        public Color ColorOff;
        public Color ColorCheckMarkOn;
        public TextMeshProUGUI Text;
        public Image CheckMark;

        protected override void Start()
        {
            base.Start();

            // As in TabToggle, colours follow later changes only, not the initial state.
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
            CheckMark.color = ColorCheckMarkOn;
        }
    }
}
