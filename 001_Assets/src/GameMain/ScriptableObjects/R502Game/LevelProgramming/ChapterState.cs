using System;

namespace LevelProgramming
{
    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255. None is 0 and is the value of an
    /// unset field.
    /// </summary>
    [Serializable]
    public enum ChapterState : byte
    {
        /// <summary>
        /// 未知
        /// </summary>
        None = 0,
        
        /// <summary>
        /// 解锁
        /// </summary>
        Unlocked = 1,
        
        /// <summary>
        /// 锁定
        /// </summary>
        Locked = 2,
        
        /// <summary>
        /// 敬请期待
        /// </summary>
        CommingSoon = 3,
        
        /// <summary>
        /// 解锁中
        /// </summary>
        Unlocking = 4
    }
}
