/*
 * Applies the saved language and mute settings on entering, then hands over to the splash
 * procedure on the first update. The language is resolved in three steps: the saved setting, then
 * the system language if the result is Unspecified, then the first supported language if the
 * result is not in the supported list.
 */
using System;
using GameFramework.Fsm;
using GameFramework.Localization;
using GameFramework.Procedure;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 启动流程：初始化语言与声音设置。
    /// </summary>
    public class ProcedureLaunch : ProcedureBase
    {
        public override bool UseNativeDialog
        {
            get
            {
                return true;
            }
        }

        protected override void OnEnter(IFsm<IProcedureManager> procedureOwner)
        {
            base.OnEnter(procedureOwner);

            // 语言配置：设置当前使用的语言，如果不设置，则默认使用操作系统语言
            InitLanguageSettings();

            // 声音配置：根据用户配置数据，设置即将使用的声音选项
            InitSoundSettings();
        }

        /// <summary>
        /// There is no wait condition, so the state lasts exactly one enter and one update.
        /// </summary>
        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            // 运行一帧即切换到 Splash 展示流程
            ChangeState<ProcedureSplash>(procedureOwner);
        }

        private void InitLanguageSettings()
        {
            Language language = GameEntry.Localization.Language;
            string languageString = GameEntry.Setting.GetString("Setting.Language", string.Empty);
            // An empty or missing setting keeps the localization component's current language as
            // the starting value.
            if (!string.IsNullOrEmpty(languageString))
            {
                try
                {
                    // Enum.Parse throws on a string that doesn't parse as a Language, and the
                    // catch then keeps the earlier value and only logs a warning.
                    language = (Language)Enum.Parse(typeof(Language), languageString);
                }
                catch
                {
                    Log.Warning("Setting language '{0}' is invalid.", languageString);
                }
            }

            if (language == Language.Unspecified)
            {
                language = GameEntry.Localization.SystemLanguage;
            }

            // Example: a saved value that parses to a language missing from
            // LanguageUtility.Languages is replaced by Languages[0], whatever the system language
            // is.
            if (Array.IndexOf(LanguageUtility.Languages, language) < 0)
            {
                // 若是暂不支持的语言，则使用第一个支持的语言
                language = LanguageUtility.Languages[0];
            }

            GameEntry.Localization.Language = language;
            Log.Info("Init language settings complete, current language is '{0}'.", language.ToString());
        }

        private void InitSoundSettings()
        {
            // Each sound group is muted from its own saved flag, which defaults to unmuted when
            // the key was never stored.
            GameEntry.Sound.Mute("Music", GameEntry.Setting.GetBool("Setting.MusicMuted", false));
            GameEntry.Sound.Mute("Sound", GameEntry.Setting.GetBool("Setting.SoundMuted", false));
            GameEntry.Sound.Mute("UISound", GameEntry.Setting.GetBool("Setting.UISoundMuted", false));
            Log.Info("Init sound settings complete.");
        }
    }
}
