/*
 * Lets the user pick the app language from toggles under m_Parent; toggle i maps to
 * LanguageUtility.Languages[i], so their orders must match. Confirm sets the localization
 * language, reloads the Default dictionary and saves the choice to settings. When the dictionary
 * finishes loading, the success handler updates the language button label and fires
 * LanguageChangedEventArgs. It then refreshes the HTTP "V" header, queues a
 * GetInstallPackageRequest and hides the panel. InitializeChangeLanguagePanel must run before the
 * other methods, because it fills m_LanguageToggles and subscribes to the load events.
 */
using GameFramework.Localization;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UGFEvent = GameFramework.Event;

namespace GameMain
{
    public class ChangeLanguagePanel : MonoBehaviour
    {
        [Space(5f)]
        [SerializeField] private Transform m_Parent = null;
        [SerializeField] private Button m_LanguageButton = null;
        private Toggle[] m_LanguageToggles;

        [Space(5f)]
        [SerializeField] private Button m_CancelButton = null;
        [SerializeField] private Button m_ConfirmButton = null;

        private void Awake()
        {
            m_CancelButton.onClick.RemoveAllListeners();
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);

            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);
        }

        private void OnCancelButtonClickEvent()
        {
            gameObject.SetActive(false);
        }

        private void OnConfirmButtonClickEvent()
        {
            // With no toggle on, index 0 is used. An index outside the language array is logged
            // and also falls back to 0.
            int index = GetActiveToggleIndex();
            Language[] languages = LanguageUtility.Languages;
            if (index < 0 || index >= languages.Length)
            {
                Debug.Log(string.Format("下标值{0}不满足当前语言的长度{1}", index, languages.Length));
                index = 0;
            }
            GameEntry.Localization.Language = languages[index];
            // The dictionary is reloaded after the language is set, so the asset is read for the
            // new language.
            LoadDictionary(@"Default");
            // Saved as the enum's ToString text under "Setting.Language".
            GameEntry.Setting.SetString("Setting.Language", languages[index].ToString());
            GameEntry.Setting.Save();
        }

        private int GetActiveToggleIndex()
        {
            for (int i = 0; i < m_LanguageToggles.Length; i++)
            {
                if (m_LanguageToggles[i].isOn)
                {
                    return i;
                }
            }
            return 0;
        }

        private void LoadDictionary(string dictionaryName)
        {
            // Clearing the raw strings first means no entries from the previous language remain
            // once the new dictionary loads.
            GameEntry.Localization.RemoveAllRawStrings();
            string dictionaryAssetName = AssetUtility.GetDictionaryAsset(dictionaryName, false);
            GameEntry.Localization.ReadData(dictionaryAssetName, this);
        }

        public void InitializeChangeLanguagePanel()
        {
            gameObject.SetActive(false);
            if (m_Parent)
            {
                m_LanguageToggles = m_Parent.GetComponentsInChildren<Toggle>(true);
            }
            // The panel gets its results through these events; ShutdownChangeLanguagePanel must
            // unsubscribe the same handlers.
            GameEntry.Event.Subscribe(UnityGameFramework.Runtime.LoadDictionarySuccessEventArgs.EventId, OnLoadDictionarySuccess);
            GameEntry.Event.Subscribe(UnityGameFramework.Runtime.LoadDictionaryFailureEventArgs.EventId, OnLoadDictionaryFailure);
        }

        public void UpdateLanguageToggles()
        {
            Language language = GameEntry.Localization.Language;
            Language[] languages = LanguageUtility.Languages;
            // A current language that is not in the array selects the first toggle.
            int index = Array.FindIndex(languages, value => value == language);
            int temp = index < 0 || index >= languages.Length ? 0 : index;
            m_LanguageToggles[temp].isOn = true;
        }

        public void ShutdownChangeLanguagePanel()
        {
            GameEntry.Event.Unsubscribe(UnityGameFramework.Runtime.LoadDictionarySuccessEventArgs.EventId, OnLoadDictionarySuccess);
            GameEntry.Event.Unsubscribe(UnityGameFramework.Runtime.LoadDictionaryFailureEventArgs.EventId, OnLoadDictionaryFailure);
        }

        public void UpdateLanguageButtonText(Button languageButton)
        {
            languageButton.GetComponentInChildren<Text>().text = LanguageUtility.GetLanguageStringValue();
        }

        private void OnLoadDictionarySuccess(object sender, UGFEvent.GameEventArgs e)
        {
            UnityGameFramework.Runtime.LoadDictionarySuccessEventArgs ne = (UnityGameFramework.Runtime.LoadDictionarySuccessEventArgs)e;
            UnityGameFramework.Runtime.Log.Info("Load dictionary '{0}' OK.", ne.DictionaryAssetName);
            UpdateLanguageButtonText(m_LanguageButton);
            LanguageChangedEventArgs args = LanguageChangedEventArgs.Create();
            GameEntry.Event.Fire(this, args);
            // The "V" header and the install-package request are refreshed after each successful
            // load.
            GameEntry.Http.AddRequestHeader("V", WebUtility.GetVParameter());
            GetInstallPackageRequest getInstallPackageRequest = GetInstallPackageRequest.Create(this);
            GameEntry.Http.AddWebRequest(getInstallPackageRequest);
            gameObject.SetActive(false);
        }

        private void OnLoadDictionaryFailure(object sender, UGFEvent.GameEventArgs e)
        {
            var ne = (UnityGameFramework.Runtime.LoadDictionaryFailureEventArgs)e;
            UnityGameFramework.Runtime.Log.Error("Can not load dictionary '{0}' from '{1}' with error message '{2}'.", ne.DictionaryAssetName, ne.DictionaryAssetName, ne.ErrorMessage);
        }
    }
}
