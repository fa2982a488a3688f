/*
 * Parameter bag for opening the level tips form: an id, caller data and four optional callbacks,
 * OnClickConfirm, OnClickCancel, OnClickUnderstood and OnBlackBgComplete.
 */
using GameFramework;

namespace GameMain
{
    /// <summary>
    /// 关卡提示界面的打开参数。
    /// </summary>
    public class LevelTipsParams
    {
        /// <summary>
        /// 提示编号（大于100000时为提示表编号，否则为关卡编号）。
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// 回调时带回的自定义数据。
        /// </summary>
        public object CustomUserData
        {
            get;
            set;
        }

        /// <summary>
        /// The callbacks are plain settable delegates and stay null unless the caller assigns them.
        /// </summary>
        public GameFrameworkAction<object> OnClickConfirm
        {
            get;
            set;
        }

        public GameFrameworkAction<object> OnClickCancel
        {
            get;
            set;
        }

        public GameFrameworkAction<object> OnClickUnderstood
        {
            get;
            set;
        }

        public GameFrameworkAction<object> OnBlackBgComplete
        {
            get;
            set;
        }
    }
}
