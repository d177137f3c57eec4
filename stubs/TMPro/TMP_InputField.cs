// Stand-in for TextMesh Pro's input field: text holder whose events (onValueChanged, onEndEdit, onSubmit,
// onSelect, onDeselect) fire as TMP fires them when the text is set, the field focused, submitted or left.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] char m_AsteriskChar = '*';
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        SubmitEvent m_OnSubmit = new SubmitEvent();
        SelectionEvent m_OnSelect = new SelectionEvent();
        SelectionEvent m_OnDeselect = new SelectionEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_Focused;

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        /// <summary>
        /// Only the label is refreshed here. TMP's own setter also enforces the content type, for
        /// example switching to single line and standard input for IntegerNumber. That is not done
        /// here, so lineType and inputType keep whatever was set.
        /// </summary>
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; UpdateLabel(); } }
        public InputType inputType { get => m_InputType; set => m_InputType = value; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        /// <summary>0: no limit.</summary>
        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; UpdateLabel(); } }
        public bool isFocused => m_Focused;
        /// <summary>
        /// Nothing here ever sets this to true. In TMP it turns true when the player cancels the
        /// edit with Escape.
        /// </summary>
        public bool wasCanceled { get; private set; }

        /// <summary>Setting it (filtered by content type and limit) fires onValueChanged when it changes.</summary>
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        protected void SetText(string value, bool sendCallback)
        {
            var v = InputText.Validate(value, (int)m_ContentType, m_CharacterLimit);
            if (v == m_Text) { UpdateLabel(); return; }
            m_Text = v;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }
        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = InputText.Shown(m_Text ?? "", (int)m_ContentType, m_AsteriskChar);
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        /// <summary>Takes the keyboard focus (and the EventSystem's selection) when active and interactable.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            wasCanceled = false;
            // Here the field is focused at once, so isFocused is true as soon as this returns.
            // TMP's own ActivateInputField only marks the field for activation on its next update,
            // so isFocused turns true a frame later.
            m_Focused = true;
            var es = EventSystem.current;
            if (es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
        }
        /// <summary>Leaves the field; fires onEndEdit when it had the focus.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <summary>The player's Enter: onSubmit, then the edit ends (onEndEdit).</summary>
        internal bool Submit()
        {
            if (!m_Focused) return false;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
            return true;
        }
        /// <summary>The player types text into the field (replacing its content) and presses Enter.</summary>
        internal bool TypeAndSubmit(string input)
        {
            if (!IsActive() || !IsInteractable() || m_ReadOnly) return false;
            ActivateInputField();
            text = input;
            Submit();
            return true;
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); m_OnSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); m_OnDeselect.Invoke(m_Text); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused) ActivateInputField();
        }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }
    }
}
