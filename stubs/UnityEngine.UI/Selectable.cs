// Stand-in for UnityEngine.UI's selectables (Selectable, Button, Toggle, ToggleGroup, Slider): their state
// (interactable, selection state, isOn, value) and events, driven by pointer events from the EventSystem.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f,
        };
    }

    /// <summary>A pressable element: interactable (also through every CanvasGroup above it) and its selection state,
    /// whose changes call DoStateTransition.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        static readonly List<Selectable> s_Selectables = new List<Selectable>();
        public static Selectable[] allSelectablesArray => s_Selectables.ToArray();
        public static int allSelectableCount => s_Selectables.Count;

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] Graphic m_TargetGraphic;
        bool isPointerInside, isPointerDown, hasSelection;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.Existing;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
                DoStateTransition(currentSelectionState, false);
            }
        }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        /// <summary>The graphic the transitions tint; the object's own Graphic when none was given.</summary>
        public Graphic targetGraphic
        {
            get { if (m_TargetGraphic == null && gameObject != null) m_TargetGraphic = GetComponent<Graphic>(); return m_TargetGraphic; }
            set => m_TargetGraphic = value;
        }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        /// <summary>False when not interactable or when a CanvasGroup above (up to one that ignores parent groups) is not.</summary>
        public virtual bool IsInteractable() => m_Interactable && GroupsAllowInteraction();
        bool GroupsAllowInteraction()
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake() { base.Awake(); if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
            var es = EventSystem.Existing;
            hasSelection = es != null && es.currentSelectedGameObject == gameObject;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }
        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            InstantClearState();
            base.OnDisable();
        }

        /// <summary>Resets to the normal look at once and forgets pointer and selection.</summary>
        protected virtual void InstantClearState()
        {
            if (m_Transition == Transition.ColorTint) Tint(Color.white, true);
            isPointerInside = false; isPointerDown = false; hasSelection = false;
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Only ColorTint does anything in this stub. SpriteSwap and Animation leave the look
            // unchanged, unlike Unity, which swaps the target Image's sprite or sets animator
            // triggers for them.
            if (!gameObject.activeInHierarchy || m_Transition != Transition.ColorTint) return;
            Color c;
            switch (state)
            {
                case SelectionState.Highlighted: c = m_Colors.highlightedColor; break;
                case SelectionState.Pressed: c = m_Colors.pressedColor; break;
                case SelectionState.Selected: c = m_Colors.selectedColor; break;
                case SelectionState.Disabled: c = m_Colors.disabledColor; break;
                default: c = m_Colors.normalColor; break;
            }
            Tint(c * m_Colors.colorMultiplier, instant);
        }
        void Tint(Color c, bool instant)
        {
            var g = targetGraphic;
            if (g != null) g.CrossFadeColor(c, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        void Evaluate()
        {
            if (!IsActive() || !IsInteractable()) return;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.Existing != null) EventSystem.Existing.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            Evaluate();
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            Evaluate();
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; Evaluate(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; Evaluate(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Evaluate(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Evaluate(); }
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>Fires onClick, only when active and interactable.</summary>
        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
            if (!IsActive() || !IsInteractable()) return;
            // Here the pressed tint stays until the next pointer or selection event, unlike Unity,
            // which fades back to the current state after fadeDuration.
            DoStateTransition(SelectionState.Pressed, false);
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None = 0, Fade = 1 }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        /// <summary>The check mark, shown while on.</summary>
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        /// <summary>Setting it fires onValueChanged when it changes (as a click does).</summary>
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            bool grouped = m_Group != null && m_Group.isActiveAndEnabled && IsActive();
            // The last toggle on in a group that can't be all off stays on.
            if (grouped && !value && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
            m_IsOn = value;
            if (grouped && value) m_Group.NotifyToggleOn(this, sendCallback);
            ShowCheck(toggleTransition == ToggleTransition.None);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }
        void ShowCheck(bool instant) { if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true); }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null) m_Group.RegisterToggle(this);
            ShowCheck(true);
        }
        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }
        protected override void Start() { base.Start(); ShowCheck(true); }

        void Flip()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Flip();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }

    /// <summary>At most one of its toggles is on; with allowSwitchOff false, one always is once any was.</summary>
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);
        public void NotifyToggleOn(Toggle toggle) => NotifyToggleOn(toggle, true);
        /// <summary>
        /// A toggle that is not in the group raises no error here, unlike Unity, which throws an
        /// ArgumentException.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (var t in m_Toggles.ToList())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
        internal bool AnyOtherOn(Toggle except) => m_Toggles.Any(t => t != except && t.isOn);
        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);
        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
        public void SetAllTogglesOff() => SetAllTogglesOff(true);
        public void SetAllTogglesOff(bool sendCallback)
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in m_Toggles.ToList()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            m_AllowSwitchOff = old;
        }
    }

    /// <summary>
    /// Setting a value only stores it in this stub. fillRect and handleRect are not moved, and
    /// dragging or keyboard moves do nothing, unlike Unity's Slider, which updates both rects and
    /// responds to drag and move events.
    /// </summary>
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); } }
        /// <summary>Clamped to [minValue, maxValue] (rounded when wholeNumbers); fires onValueChanged when it changes.</summary>
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float lo = Math.Min(m_MinValue, m_MaxValue), hi = Math.Max(m_MinValue, m_MaxValue);
            float v = Mathf.Clamp(input, lo, hi);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }
}
