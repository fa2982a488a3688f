using System;

namespace GameMain
{
    /// <summary>
    /// Scratch网页发来的积木指令数据
    /// </summary>
    [Serializable]
    public struct FunctionData
    {
        public int ClassType;           //类别(ProgrammingClassName)
        public int FuncType;            //功能(积木块编号)
        public int EmbedId;             //嵌入式命令id(类别 * 10000 + 编号)
        public int BlocksNumber;        //积木数量
        public string Data;             //附加数据
        public string BlockJsonData;    //积木Json
        public string BlockPythonData;  //积木Python
        public bool SwitchOn;           //开关
        public bool EmbedSwitchOn;      //嵌入式命令开关
        public string Position;         //位置("x,y,z",厘米)
        public string Direction;        //方向(Direction名称)
        public string Space;            //坐标系(Space名称)
        public bool ClockWise;          //是否顺时针
        public float Height;            //高度
        public float Radius;            //半径
        public float Angle;             //角度
        public float EmbedAngle;        //嵌入式命令角度
        public float Distance;          //距离
        public float Duration;          //时长
        public float Speed;             //速度
        public float SpeedPercent;      //速度百分比
        public int Loops;               //循环次数
        public string LightColor;       //灯光颜色("r,g,b")
        public string LightEffectMode;  //灯效模式(LightEffectMode名称)
        public int Frequency;           //激光频率
        public int LaserLoops;          //激光次数
        public int VariableType;        //变量类型(1,2,3)
        public int TrackingTargetType;  //识别/追踪目标类型
        public int DeviceMode;          //设备模式
        public int LineColor;           //巡线颜色
    }
}
