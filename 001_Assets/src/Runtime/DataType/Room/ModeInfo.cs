/*
 * Serializable battle mode record pairing a numeric id with its name.
 */
using System;

namespace GameMain
{
    /// <summary>
    /// 对战模式信息
    /// </summary>
    [Serializable]
    public struct ModeInfo
    {
        public int modeId;
        public string modeName;
    }
}
