// Stand-in for UnityEngine.UI's InputField and Dropdown: text/value holders whose events (onValueChanged,
// onEndEdit, onSubmit) fire as Unity fires them when the text is set, the field focused, submitted or left.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Content-type filtering and the character limit, shared by InputField and TMP_InputField.</summary>
    internal static class InputText
    {
        // Content types, numbered alike in both input fields.
        internal const int IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Password = 7, Pin = 8;

        internal static string Validate(string text, int contentType, int characterLimit)
        {
            text = text ?? "";
            // Only these four types are filtered here. Name and EmailAddress keep the text as
            // given, while Unity validates those types too. This stub also has no onValidateInput
            // hook.
            if (contentType == IntegerNumber || contentType == DecimalNumber || contentType == Alphanumeric || contentType == Pin)
            {
                var sb = new StringBuilder();
                foreach (char c in text)
                {
                    bool ok = contentType == Alphanumeric ? char.IsLetterOrDigit(c)
                        : c >= '0' && c <= '9'
                          || c == '-' && sb.Length == 0 && contentType != Pin
                          || c == '.' && contentType == DecimalNumber && !sb.ToString().Contains('.');
                    if (ok) sb.Append(c);
                }
                text = sb.ToString();
            }
            if (characterLimit > 0 && text.Length > characterLimit) text = text.Substring(0, characterLimit);
            return text;
        }

        internal static string Shown(string text, int contentType, char asterisk) =>
            contentType == Password || contentType == Pin ? new string(asterisk, text.Length) : text;
    }

    public class InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] char m_AsteriskChar = '*';
        EndEditEvent m_OnEndEdit = new EndEditEvent();
        SubmitEvent m_OnSubmit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_Focused;

        public EndEditEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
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
        /// Never set to true here, because no key input is read. In Unity, pressing Escape cancels
        /// the edit and sets it.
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
            // Focus is taken at once here, so isFocused is true right after the call. Unity defers
            // activation to the next frame's update and also opens the touch-screen keyboard on
            // platforms that use one.
            if (!IsActive() || !IsInteractable()) return;
            wasCanceled = false;
            m_Focused = true;
            var es = EventSystem.current;
            if (es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
        }
        /// <summary>Leaves the field; fires onEndEdit when it had the focus.</summary>
        public void DeactivateInputField()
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

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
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

    public class Dropdown : Selectable, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }
        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] int m_Value;
        [SerializeField] Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public RectTransform template { get; set; }
        public Text itemText { get; set; }
        public Image itemImage { get; set; }
        /// <summary>Clamped to the options; fires onValueChanged when it changes.</summary>
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        void Set(int v, bool sendCallback)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>Shows the chosen option's text and image in the caption.</summary>
        public void RefreshShownValue()
        {
            var data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data?.image; m_CaptionImage.enabled = data?.image != null; }
        }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { this.options.AddRange(options.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { this.options.AddRange(options.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// Both are empty, so no option list is built from the template and an option is chosen
        /// only by setting value. Unity's Show builds the list from the template.
        /// </summary>
        public void Show() { }
        public void Hide() { }
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        protected override void Start() { base.Start(); RefreshShownValue(); }
    }
}
