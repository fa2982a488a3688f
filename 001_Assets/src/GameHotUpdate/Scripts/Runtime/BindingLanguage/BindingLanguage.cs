/*
 * Lets a Text component carry a font size and line spacing for each language, chosen by the
 * current localization language, and holds a language key that is set from outside through
 * UpdateBindingLanguage. When no entry matches the language, or the matching entry has both values
 * at zero, the Text component's own settings are reported instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 绑定中英文语言对应 Text 组件
    /// </summary>
    [RequireComponent(typeof(Text))]
    [DisallowMultipleComponent]
    public class BindingLanguage : MonoBehaviour
    {
        /// <summary>
        /// Set only by UpdateBindingLanguage, so it stays null until that method is called.
        /// </summary>
        public string LanguageKey { get; private set; }
        /// <summary>
        /// UI 组件的文本替换属性
        /// </summary>
        [Header("中英文文本属性")]
        [SerializeField]
        private TextProperty[] m_TextProperties;

        public int FontSize
        {
            get
            {
                if (m_TextProperties == null || m_TextProperties.Length == 0)
                {
                    return GetComponent<Text>().fontSize;
                }
                // Array.Find returns a default struct when no entry matches the current language.
                // Its zero FontSize and LineSpacing send it down the fallback branch below.
                TextProperty textProperty = Array.Find(m_TextProperties, value => value.Language == GameEntry.Localization.Language);
                // The fallback applies only when both fields are zero. Otherwise the entry's own
                // field is returned as it is.
                if (textProperty.FontSize == 0 && textProperty.LineSpacing == 0)
                {
                    return GetComponent<Text>().fontSize;
                }
                return textProperty.FontSize;
            }
        }
        public float LineSpacing
        {
            get
            {
                if (m_TextProperties == null || m_TextProperties.Length == 0)
                {
                    return GetComponent<Text>().lineSpacing;
                }
                TextProperty textProperty = Array.Find(m_TextProperties, value => value.Language == GameEntry.Localization.Language);
                if (textProperty.FontSize == 0 && textProperty.LineSpacing == 0)
                {
                    return GetComponent<Text>().lineSpacing;
                }
                return textProperty.LineSpacing;
            }
        }

        public void UpdateBindingLanguage(string key)
        {
            LanguageKey = key;
        }

        [Serializable]
        public struct TextProperty
        {
            public int FontSize;
            public float LineSpacing;
            public GameFramework.Localization.Language Language;
        }
    }
}
