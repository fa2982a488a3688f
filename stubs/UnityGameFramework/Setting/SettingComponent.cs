// Stand-in for UnityGameFramework's SettingComponent: named settings kept as text and stored by Save() in the file
// Application.persistentDataPath/GameFrameworkSetting.json (read back on first use).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GameFramework;
using Newtonsoft.Json;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class SettingComponent : GameFrameworkComponent
    {
        private SortedDictionary<string, string> m_Settings;

        private static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "GameFrameworkSetting.json");

        private SortedDictionary<string, string> Settings
        {
            get
            {
                if (m_Settings != null) return m_Settings;
                m_Settings = new SortedDictionary<string, string>(StringComparer.Ordinal);
                try
                {
                    if (File.Exists(FilePath))
                    {
                        var saved = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath));
                        if (saved != null) foreach (var kv in saved) m_Settings[kv.Key] = kv.Value;
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning("Load settings failure, file '{0}', error message '{1}'.", FilePath, exception.Message);
                }
                return m_Settings;
            }
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Settings, Formatting.Indented));
            }
            catch (Exception exception)
            {
                Log.Warning("Save settings failure, file '{0}', error message '{1}'.", FilePath, exception.Message);
            }
        }

        public bool HasSetting(string settingName) => Settings.ContainsKey(Check(settingName));
        public void RemoveSetting(string settingName) => Settings.Remove(Check(settingName));

        private static string Check(string settingName)
        {
            if (string.IsNullOrEmpty(settingName)) throw new GameFrameworkException("Setting name is invalid.");
            return settingName;
        }

        private bool TryGet(string settingName, out string value) => Settings.TryGetValue(Check(settingName), out value);
        private void Put(string settingName, string value) => Settings[Check(settingName)] = value;

        public bool GetBool(string settingName) => GetBool(settingName, false);
        public bool GetBool(string settingName, bool defaultValue) => TryGet(settingName, out string v) && int.TryParse(v, out int i) ? i != 0 : defaultValue;
        public void SetBool(string settingName, bool value) => Put(settingName, value ? "1" : "0");

        public int GetInt(string settingName) => GetInt(settingName, 0);
        public int GetInt(string settingName, int defaultValue) => TryGet(settingName, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public void SetInt(string settingName, int value) => Put(settingName, value.ToString(CultureInfo.InvariantCulture));

        public byte GetByte(string settingName) => GetByte(settingName, 0);
        public byte GetByte(string settingName, byte defaultValue) => TryGet(settingName, out string v) && byte.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out byte b) ? b : defaultValue;
        public void SetByte(string settingName, byte value) => Put(settingName, value.ToString(CultureInfo.InvariantCulture));

        public float GetFloat(string settingName) => GetFloat(settingName, 0f);
        public float GetFloat(string settingName, float defaultValue) => TryGet(settingName, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public void SetFloat(string settingName, float value) => Put(settingName, value.ToString("R", CultureInfo.InvariantCulture));

        public string GetString(string settingName) => GetString(settingName, null);
        public string GetString(string settingName, string defaultValue) => TryGet(settingName, out string v) ? v : defaultValue;
        public void SetString(string settingName, string value) => Put(settingName, value);

        public T GetObject<T>(string settingName) => GetObject(settingName, default(T));
        public T GetObject<T>(string settingName, T defaultValue) => TryGet(settingName, out string v) ? Utility.Json.ToObject<T>(v) : defaultValue;
        public void SetObject<T>(string settingName, T obj) => Put(settingName, Utility.Json.ToJson(obj));
    }
}
