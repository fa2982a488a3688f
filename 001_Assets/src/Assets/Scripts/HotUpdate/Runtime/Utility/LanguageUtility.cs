/*
 * Maps the supported languages to their localized display names through GameEntry.Localization.
 * The name can come from the current language or from a position in the Languages array. Both
 * lookups use the same six string keys in the same order, so Languages, the index switch and the
 * language switch must stay aligned when a language is added.
 */
using GameFramework.Localization;

namespace GameMain
{
    public static class LanguageUtility
    {
        /// <summary>
        /// Position matters: each language's index here is the index that
        /// GetLanguageStringValue(int) accepts. For example, index 2 is English and 5 is Korean.
        /// </summary>
        public static readonly Language[] Languages = new[] { Language.ChineseSimplified, Language.ChineseTraditional, Language.English, Language.Russian, Language.Japanese, Language.Korean };

        public static string GetLanguageStringValue()
        {
            string language;
            switch (GameEntry.Localization.Language)
            {
                case Language.ChineseSimplified:
                    language = GameEntry.Localization.GetString("12206");
                    break;
                case Language.ChineseTraditional:
                    language = GameEntry.Localization.GetString("12215");
                    break;
                case Language.English:
                    language = GameEntry.Localization.GetString("12207");
                    break;
                case Language.Russian:
                    language = GameEntry.Localization.GetString("12231");
                    break;
                case Language.Japanese:
                    language = GameEntry.Localization.GetString("12236");
                    break;
                case Language.Korean:
                    language = GameEntry.Localization.GetString("12232");
                    break;
                // Any current language not in the list falls back to the same key as simplified
                // Chinese.
                default:
                    language = GameEntry.Localization.GetString("12206");
                    break;
            }
            return language;
        }

        /// <summary>
        /// index is read as a position in Languages. Values outside 0 to 5, including negatives,
        /// fall back to the key of the first entry.
        /// </summary>
        public static string GetLanguageStringValue(int index)
        {
            string language;
            switch (index)
            {
                case 0:
                    language = GameEntry.Localization.GetString("12206");
                    break;
                case 1:
                    language = GameEntry.Localization.GetString("12215");
                    break;
                case 2:
                    language = GameEntry.Localization.GetString("12207");
                    break;
                case 3:
                    language = GameEntry.Localization.GetString("12231");
                    break;
                case 4:
                    language = GameEntry.Localization.GetString("12236");
                    break;
                case 5:
                    language = GameEntry.Localization.GetString("12232");
                    break;
                default:
                    language = GameEntry.Localization.GetString("12206");
                    break;
            }
            return language;
        }
    }
}
