/*
 * Setting key names, each string equal to its constant's name; NullValue is the stored value
 * meaning a guest or an unset entry.
 */
namespace GameMain.Constant
{
    /// <summary>
    /// 用户配置项的键名。
    /// </summary>
    public static class Setting
    {
        /// <summary>
        /// 空值（游客或未设置）。
        /// </summary>
        public const string NullValue = "NullValue";

        public const string UserId = "UserId";
        public const string CurrentChapterId = "CurrentChapterId";
        public const string CurrentLevelId = "CurrentLevelId";
        public const string DirectlyOpenSelectForm = "DirectlyOpenSelectForm";
    }
}
