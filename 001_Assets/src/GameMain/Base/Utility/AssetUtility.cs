/*
 * Builds asset paths under Assets/GameMain by formatting a name into a fixed folder and extension
 * with the framework's Utility.Text.Format. Data tables and dictionaries use a .bytes file when
 * fromBytes is set and a text format otherwise, and dictionaries also nest under the current
 * localization language name.
 */
using GameFramework;

namespace GameMain
{
    /// <summary>
    /// 资源路径。
    /// </summary>
    public static class AssetUtility
    {
        public static string GetDataTableAsset(string assetName, bool fromBytes)
        {
            return Utility.Text.Format("Assets/GameMain/DataTables/{0}.{1}", assetName, fromBytes ? "bytes" : "txt");
        }

        public static string GetDictionaryAsset(string assetName, bool fromBytes)
        {
            // E.g. name Default without bytes gives
            // Assets/GameMain/Localization/<language>/Dictionaries/Default.xml, with the language
            // read from GameEntry.Localization at call time.
            return Utility.Text.Format("Assets/GameMain/Localization/{0}/Dictionaries/{1}.{2}", GameEntry.Localization.Language.ToString(), assetName, fromBytes ? "bytes" : "xml");
        }

        public static string GetSceneAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Scenes/{0}.unity", assetName);
        }

        public static string GetSoundAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Sounds/{0}.wav", assetName);
        }

        /// <summary>
        /// UIExtension builds every UIFormId lookup path with this, so the path must match where
        /// the prefab lies.
        /// </summary>
        public static string GetUIFormAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/UI/UIForms/{0}.prefab", assetName);
        }

        public static string GetLevelAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Levels/{0}.prefab", assetName);
        }

        public static string GetLevelSpritesAsset(string assetName)
        {
            return Utility.Text.Format("Assets/GameMain/Textures/LevelSprites/{0}.png", assetName);
        }
    }
}
