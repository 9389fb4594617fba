// Stand-in for UnityEngine.UI.InputField (text state shown in its textComponent; focus, onValueChanged and onEndEdit).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class InputField : Selectable, IPointerClickHandler
    {
        [System.Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public partial class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] Text m_TextComponent;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        bool m_AllowInput;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public bool isFocused => m_AllowInput;

        public Text textComponent
        {
            get => m_TextComponent;
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set { m_CharacterLimit = value < 0 ? 0 : value; if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); }
        }

        // Setting the text (from code or typing) cuts it to characterLimit, shows it and sends onValueChanged.
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                if (value == m_Text) return;
                m_Text = value;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        void UpdateLabel() { if (m_TextComponent != null) m_TextComponent.text = m_Text; }

        public void ActivateInputField()
        {
            // Focus starts at once here, whereas Unity also needs a textComponent with a font and
            // gives focus only on the next update, so there isFocused turns true a frame later.
            if (isActiveAndEnabled && IsInteractable()) m_AllowInput = true;
        }

        // Ends editing: sends onEndEdit with the text.
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (IsInteractable()) m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        /// <summary>
        /// Any click focuses the field here, whereas Unity ignores buttons other than the left one.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
    }
}
