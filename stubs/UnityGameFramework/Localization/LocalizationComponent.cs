// Stand-in for GameFramework.Localization.Language and UnityGameFramework's LocalizationComponent: raw strings by key,
// GetString with format arguments, and ReadData of an XML dictionary asset
// (<Dictionaries><Dictionary Language="English"><String Key=".." Value=".." /></Dictionary></Dictionaries>),
// keeping the strings of the current language and firing LoadDictionarySuccess/Failure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GameFramework;
using GameFramework.Event;
using GameFramework.Localization;
using UnityEngine;

namespace GameFramework.Localization
{
    /// <summary>
    /// Holds only eight of the library's many languages, so a Language value here need not have the
    /// same byte value as in the library.
    /// </summary>
    public enum Language : byte
    {
        Unspecified = 0,
        ChineseSimplified,
        ChineseTraditional,
        English,
        Japanese,
        Korean,
        Russian,
        Slovak,
    }
}

namespace UnityGameFramework.Runtime
{
    public sealed class LocalizationComponent : GameFrameworkComponent
    {
        private readonly Dictionary<string, string> m_Dictionary = new Dictionary<string, string>(StringComparer.Ordinal);
        private Language m_Language = Language.Unspecified;

        public Language Language
        {
            // In this stub an unset language falls back to SystemLanguage on every read. The
            // library's component assigns the language once at startup instead.
            get => m_Language == Language.Unspecified ? SystemLanguage : m_Language;
            set
            {
                if (value == Language.Unspecified) throw new GameFrameworkException("Language is invalid.");
                m_Language = value;
            }
        }

        public Language SystemLanguage
        {
            get
            {
                UnityEngine.SystemLanguage system = Application.systemLanguage;
                if (system == UnityEngine.SystemLanguage.Chinese) return Language.ChineseSimplified;
                // Maps by enum name, so a system language missing from this short enum gives
                // Unspecified, and the Language getter then returns Unspecified as well. The
                // library maps each Unity language explicitly.
                return Enum.TryParse(system.ToString(), out Language language) ? language : Language.Unspecified;
            }
        }

        public void ReadData(string dictionaryAssetName) => ReadData(dictionaryAssetName, null);

        /// <summary>
        /// Reads and parses the file synchronously before returning. The library loads the
        /// dictionary asset asynchronously through the resource module.
        /// </summary>
        public void ReadData(string dictionaryAssetName, object userData)
        {
            if (string.IsNullOrEmpty(dictionaryAssetName)) throw new GameFrameworkException("Dictionary asset name is invalid.");
            float start = Time.realtimeSinceStartup;
            string error = null;
            try
            {
                string file = AssetLoader.GetFilePath(dictionaryAssetName);
                if (!File.Exists(file)) error = Utility.Text.Format("Can not find dictionary asset file '{0}'.", file);
                else if (!ParseData(File.ReadAllText(file))) error = "Can not parse dictionary data.";
            }
            catch (Exception exception)
            {
                error = exception.Message;
            }
            EventComponent eventComponent = GameEntry.GetComponent<EventComponent>();
            if (error == null)
            {
                eventComponent?.Fire(this, LoadDictionarySuccessEventArgs.Create(dictionaryAssetName, Time.realtimeSinceStartup - start, userData));
                return;
            }
            Log.Warning("Load dictionary failure, asset name '{0}', error message '{1}'.", dictionaryAssetName, error);
            eventComponent?.Fire(this, LoadDictionaryFailureEventArgs.Create(dictionaryAssetName, error, userData));
        }

        private bool ParseData(string dictionaryString)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(dictionaryString);
            XmlNode root = document.SelectSingleNode("Dictionaries");
            if (root == null) return false;
            string currentLanguage = Language.ToString();
            foreach (XmlNode dictionary in root.ChildNodes)
            {
                if (dictionary.Name != "Dictionary") continue;
                if (dictionary.Attributes?.GetNamedItem("Language")?.Value != currentLanguage) continue;
                foreach (XmlNode node in dictionary.ChildNodes)
                {
                    if (node.Name != "String") continue;
                    string key = node.Attributes?.GetNamedItem("Key")?.Value;
                    string value = node.Attributes?.GetNamedItem("Value")?.Value;
                    if (!AddRawString(key, value))
                    {
                        Log.Warning("Can not add raw string with key '{0}' which may be invalid or duplicate.", key);
                        return false;
                    }
                }
            }
            return true;
        }

        public bool HasRawString(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new GameFrameworkException("Key is invalid.");
            return m_Dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Private in this stub, while the library exposes GetRawString publicly.
        /// </summary>
        private string GetRawString(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new GameFrameworkException("Key is invalid.");
            return m_Dictionary.TryGetValue(key, out string value) ? value : null;
        }

        public bool AddRawString(string key, string value)
        {
            // An empty key returns false here, where the library throws on an empty key.
            if (string.IsNullOrEmpty(key) || m_Dictionary.ContainsKey(key)) return false;
            m_Dictionary.Add(key, value ?? string.Empty);
            return true;
        }

        public void RemoveAllRawStrings() => m_Dictionary.Clear();

        public string GetString(string key, params object[] args)
        {
            string value = GetRawString(key);
            if (value == null) return Utility.Text.Format("<NoKey>{0}", key);
            if (args == null || args.Length == 0) return value;
            try
            {
                return string.Format(value, args);
            }
            catch (Exception exception)
            {
                return Utility.Text.Format("<Error>{0},{1},{2},{3}", key, value, string.Join(",", args), exception);
            }
        }
    }

    public sealed class LoadDictionarySuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadDictionarySuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public string DictionaryAssetName { get; private set; }
        public float Duration { get; private set; }
        public object UserData { get; private set; }

        public static LoadDictionarySuccessEventArgs Create(string dictionaryAssetName, float duration, object userData)
        {
            LoadDictionarySuccessEventArgs e = ReferencePool.Acquire<LoadDictionarySuccessEventArgs>();
            e.DictionaryAssetName = dictionaryAssetName; e.Duration = duration; e.UserData = userData;
            return e;
        }

        public override void Clear() { DictionaryAssetName = null; Duration = 0f; UserData = null; }
    }

    public sealed class LoadDictionaryFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadDictionaryFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public string DictionaryAssetName { get; private set; }
        public string ErrorMessage { get; private set; }
        public object UserData { get; private set; }

        public static LoadDictionaryFailureEventArgs Create(string dictionaryAssetName, string errorMessage, object userData)
        {
            LoadDictionaryFailureEventArgs e = ReferencePool.Acquire<LoadDictionaryFailureEventArgs>();
            e.DictionaryAssetName = dictionaryAssetName; e.ErrorMessage = errorMessage; e.UserData = userData;
            return e;
        }

        public override void Clear() { DictionaryAssetName = null; ErrorMessage = null; UserData = null; }
    }
}
