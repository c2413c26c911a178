// Stand-in for TextMeshPro (not a part of the program): texts, input fields and dropdowns.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Keeps all state in plain fields and draws nothing: the input field's label and the
    /// dropdown's caption are rebuilt at once into strings read through shownText, a property
    /// TextMeshPro does not have, and focus is a single static field set by ActivateInputField.
    /// </summary>
    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public ContentType contentType;
        public bool readOnly;
        [SerializeField] string m_Text = "";
        [SerializeField] string m_Label = "";
        int posicion;
        static TMP_InputField enfocado;

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == (value ?? "")) return;
                SetTextWithoutNotify(value);
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Stand-in only: what the field's label shows (asterisks for a password).</summary>
        public string shownText => m_Label;

        public void SetTextWithoutNotify(string input)
        {
            m_Text = input ?? "";
            posicion = Mathf.Min(posicion, m_Text.Length);
            ForceLabelUpdate();
        }

        public int stringPosition
        {
            get => posicion;
            set => posicion = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public bool isFocused => enfocado == this;

        public void ActivateInputField() => enfocado = this;

        public void ForceLabelUpdate() => m_Label = contentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
    }

    public class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) => this.text = text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] string m_Caption = "";

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>Stand-in only: the caption the dropdown shows.</summary>
        public string shownText => m_Caption;

        public void RefreshShownValue() => m_Caption = m_Value < options.Count ? options[m_Value].text : "";

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> nuevas)
        {
            foreach (string texto in nuevas) options.Add(new OptionData(texto));
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> nuevas)
        {
            options.AddRange(nuevas);
            RefreshShownValue();
        }
    }
}
