using System;

namespace LevelProgramming
{
    /// <summary>
    /// 积木块种类枚举
    /// </summary>
    [Flags]
    public enum BlockType
    {
        /// <summary>
        /// 障碍物积木
        /// </summary>
        BarrierBlock = 1,

        /// <summary>
        /// 基础积木
        /// </summary>
        BasicBlock = 2,

        /// <summary>
        /// 采集积木
        /// </summary>
        CollectionBlock = 4,

        /// <summary>
        /// 装饰积木
        /// </summary>
        DecorationBlock = 8,

        /// <summary>
        /// 互动积木
        /// </summary>
        InteractionBlock = 16,

        /// <summary>
        /// 机关积木
        /// </summary>
        MechanismBlock = 32,

        /// <summary>
        /// 陷阱积木
        /// </summary>
        TrapBlock = 64
    }
}
