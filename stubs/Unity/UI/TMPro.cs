// Stand-in for TextMeshPro (TMPro): texts, input field and dropdown as state holders. Nothing is
// rendered; StandIn.Act types into fields and picks dropdown entries.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514
    }

    public class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private bool m_enableAutoSizing;
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_outlineWidth;
        [SerializeField] private Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        [SerializeField] private bool m_overrideHtmlColors;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set => m_enableAutoSizing = value;
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public float outlineWidth
        {
            get => m_outlineWidth;
            set => m_outlineWidth = value;
        }

        public Color32 outlineColor
        {
            get => m_outlineColor;
            set => m_outlineColor = value;
        }

        public bool overrideColorTags
        {
            get => m_overrideHtmlColors;
            set => m_overrideHtmlColors = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [SerializeField] private string m_Text = "";
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        private bool m_AllowInput;
        private readonly OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private readonly SubmitEvent m_OnEndEdit = new SubmitEvent();
        private readonly SubmitEvent m_OnSubmit = new SubmitEvent();

        public OnChangeEvent onValueChanged => m_OnValueChanged;
        public SubmitEvent onEndEdit => m_OnEndEdit;
        public SubmitEvent onSubmit => m_OnSubmit;

        /// <summary>The text object that shows what was typed; it follows the field's text.</summary>
        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                ShowText();
            }
        }

        /// <summary>Password shows one asterisk for each character typed.</summary>
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                ShowText();
            }
        }

        /// <summary>As TMP does, the text shown ends in a zero-width space (U+200B) for the caret.</summary>
        private void ShowText()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = (m_ContentType == ContentType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text) + "\u200B";
        }

        /// <summary>Raises onValueChanged only when the text changes.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value)
                    return;
                m_Text = value ?? "";
                ShowText();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>True while StandIn.Act is typing into or submitting this field.</summary>
        public bool isFocused => m_AllowInput;

        /// <summary>Ends editing of a focused field: it loses focus and raises onEndEdit.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput)
                return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <summary>The player focuses the field, replaces its text and leaves it.</summary>
        internal void ActType(string newText)
        {
            m_AllowInput = true;
            m_Text = newText ?? "";
            ShowText();
            m_OnValueChanged.Invoke(m_Text);
            DeactivateInputField();
        }

        /// <summary>The player presses Enter in the field.</summary>
        internal void ActSubmit()
        {
            m_AllowInput = true;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        private readonly DropdownEvent m_OnValueChanged = new DropdownEvent();

        public DropdownEvent onValueChanged => m_OnValueChanged;

        public List<OptionData> options => m_Options;

        /// <summary>Clamped to the options; onValueChanged only on a change, never with no options.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                    return;
                // Unity's dropdown also updates its caption text and image to the chosen option
                // here; this stub has no caption, so only the index and the event change.
                m_Value = Math.Clamp(value, 0, m_Options.Count - 1);
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
                m_Options.Add(new OptionData(option));
        }
    }
}
