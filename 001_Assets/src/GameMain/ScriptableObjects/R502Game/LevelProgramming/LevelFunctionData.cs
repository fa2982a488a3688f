using System;
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// ClassType and FuncType are plain ints, so enum values such as 501 or 5010004 need a cast
    /// when stored or read. In a default value every number is 0, every string is null and
    /// DronePosition is Vector3.zero. A 0 here cannot be told apart from a field that was never
    /// set.
    /// </summary>
    [Serializable]
    public struct LevelFunctionData
    {
        /// <summary>
        /// 类别
        /// </summary>
        public int ClassType;
        /// <summary>
        /// 功能(积木块编号)名称
        /// </summary>
        public int FuncType;
        /// <summary>
        /// 位置
        /// </summary>
        public string Position;
        /// <summary>
        /// 是否顺时针旋转
        /// </summary>
        public bool ClockWise;
        /// <summary>
        /// 方向
        /// </summary>
        public string Direction;
        /// <summary>
        /// 高度(参数)
        /// </summary>
        public float Height;
        /// <summary>
        /// 半径
        /// </summary>
        public float Radius;
        /// <summary>
        /// 角度
        /// </summary>
        public float Angle;
        /// <summary>
        /// 距离
        /// </summary>
        public float Distance;
        /// <summary>
        /// 时长
        /// </summary>
        public float Duration;
        /// <summary>
        /// 循环次数
        /// </summary>
        public int Loops;
        /// <summary>
        /// 嵌入式命令id
        /// </summary>
        public int EmbedId;
        /// <summary>
        /// 颜色模式
        /// </summary>
        public string ColorMode;
        /// <summary>
        /// 灯效模式
        /// </summary>
        public string LightEffectMode;
        /// <summary>
        /// 积木数量
        /// </summary>
        public int BlocksNumber;
        /// <summary>
        /// 积木Json
        /// </summary>
        public string BlockJsonData;
        /// <summary>
        /// 无人机的当前位置
        /// </summary>
        public Vector3 DronePosition;
        /// <summary>
        /// 积木块HashCode
        /// </summary>
        public int BlockHashCode;
    }
}
