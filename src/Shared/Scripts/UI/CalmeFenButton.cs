/*
 * Extends the UI Button so that each visual state change is also pushed to the IFontStyler
 * components found on it and its children. Awake collects the stylers once. DoStateTransition and
 * InstantClearState run the base Button behaviour first, then map Unity's protected SelectionState
 * to the public USelectionState and forward it to every styler.
 */
using Shared.Scripts.Localize;
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Scripts.UI
{
    /// <summary>
    /// Custom button class to allow for custom font styling upon button state changes
    /// </summary>
    [AddComponentMenu("UI/CalmeFen/CalmeFen Button")]
    public class CalmeFenButton : Button
    {
        public enum USelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        IFontStyler [] _fontStylers;

        /// <summary>
        /// SelectionState is protected inside Selectable, so it is copied into the public enum that
        /// stylers can take. Any value not listed falls back to Normal.
        /// </summary>
        protected static USelectionState GetPublicSelectionState(SelectionState state)
        {
            switch (state)
            {
                case SelectionState.Normal:
                    return USelectionState.Normal;
                case SelectionState.Highlighted:
                    return USelectionState.Highlighted;
                case SelectionState.Pressed:
                    return USelectionState.Pressed;
                case SelectionState.Disabled:
                    return USelectionState.Disabled;
                default:
                    return USelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _fontStylers = GetComponentsInChildren<IFontStyler>();
        }

        protected override void InstantClearState()
        {
            base.InstantClearState();
            UpdateFontStylers(GetPublicSelectionState(currentSelectionState));
        }
        
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            UpdateFontStylers(GetPublicSelectionState(state));
        }

        private void UpdateFontStylers(USelectionState state){
            // The array stays null until Awake has run, and until then nothing is forwarded.
            if (_fontStylers == null) return;

            foreach (var fs in _fontStylers)
            {
                fs.SetSelectedState(state);
            }
        }
    }
}
