// Stand-in for Unity's UnityEngine.UI.InputField: text validated per content type or onValidateInput and cut to the character
// limit, focus (ActivateInputField, click, select) and onEndEdit when editing ends (DeactivateInputField, deselect).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        enum CharacterValidation { None = 0, Integer = 1, Decimal = 2, Alphanumeric = 3, Name = 4, EmailAddress = 5 }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] bool m_MultiLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] protected string m_Text = string.Empty;
        OnValidateInput m_OnValidateInput;
        bool m_AllowInput;

        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; EnforceContentType(); } }
        public bool isFocused => m_AllowInput;

        // A text set from code goes through the same validation and limit as typed characters.
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                value ??= string.Empty;
                value = value.Replace("\0", string.Empty);
                if (!m_MultiLine) value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
                if (m_OnValidateInput != null || m_CharacterValidation != CharacterValidation.None)
                {
                    m_Text = string.Empty;
                    OnValidateInput validator = m_OnValidateInput ?? Validate;
                    int count = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
                    for (int i = 0; i < count; i++)
                    {
                        char c = validator(m_Text, m_Text.Length, value[i]);
                        if (c != 0) m_Text += c;
                    }
                }
                else m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
                // Unity's InputField also raises onValueChanged at this point; this stub has no
                // such event.
                UpdateLabel();
            }
        }

        char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                    if (pos == 0 && text.Length > 0 && text[0] == '-') return '\0';
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0) return ch;
                    if ((ch == '.' || ch == ',') && m_CharacterValidation == CharacterValidation.Decimal && !text.Contains(".") && !text.Contains(",")) return ch;
                    return '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                case CharacterValidation.Name:
                    if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpper(ch) : char.ToLower(ch);
                    if (ch == '\'' && !text.Contains("'") && pos > 0 && text[pos - 1] != ' ') return ch;
                    if (ch == ' ' && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'') return ch;
                    return '\0';
                case CharacterValidation.EmailAddress:
                    if (char.IsLetterOrDigit(ch) && ch < 128) return ch;
                    if (ch == '@' && !text.Contains("@")) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) return ch;
                    if (ch == '.' && (pos == 0 || text[pos - 1] != '.')) return ch;
                    return '\0';
            }
            return ch;
        }

        // Each content type fixes the character validation (and makes the field single-line).
        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Custom: return;
                case ContentType.IntegerNumber: case ContentType.Pin: m_CharacterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: m_CharacterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: m_CharacterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: m_CharacterValidation = CharacterValidation.EmailAddress; break;
                default: m_CharacterValidation = CharacterValidation.None; break;
            }
            if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected) m_MultiLine = false;
        }

        // The placeholder shows while the text is empty.
        void UpdateLabel()
        {
            // Only the placeholder is toggled here. Unity's UpdateLabel also writes the shown text
            // into the field's text component, masked for passwords, and this stub has no text
            // component.
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable() { base.OnEnable(); m_Text ??= string.Empty; UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            // Focus takes effect at once here. Unity's InputField only flags the activation and
            // turns isFocused on during its next LateUpdate.
            m_AllowInput = true;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }
    }
}
