/*
 * Holds the outcome of a dance-step script check: the failing drone's name, a result code, the
 * longest frame count and the drone that has it. It is plain data with two constructors and a
 * readable ToString.
 */
namespace Modules.Communication
{
    /// <summary>
    /// 舞步脚本检查结果
    /// </summary>
    public class ResultCondition
    {
        //出错的飞机名称
        public string errorDroneNum;
        //1 为通过，其他为错误码
        public int errorDroneResult;
        //最长的飞机帧数
        public long maxDroneFrame;
        //帧数最长的飞机名称
        public string maxFrameNum;

        public ResultCondition(string errorDroneNum, int errorDroneResult, long maxDroneFrame)
        {
            this.errorDroneNum = errorDroneNum;
            this.errorDroneResult = errorDroneResult;
            this.maxDroneFrame = maxDroneFrame;
        }

        /// <summary>
        /// Chains to the three-argument constructor, then sets maxFrameNum; with the shorter
        /// constructor maxFrameNum stays null.
        /// </summary>
        public ResultCondition(string errorDroneNum, int errorDroneResult, long maxDroneFrame, string maxFrameNum)
            : this(errorDroneNum, errorDroneResult, maxDroneFrame)
        {
            this.maxFrameNum = maxFrameNum;
        }

        public override string ToString()
        {
            // A null field shows as empty text, because string concatenation treats null as empty.
            return "ResultCondition{" +
                   "errorDroneNum=" + errorDroneNum +
                   ", errorDroneResult=" + errorDroneResult +
                   ", maxDroneFrame=" + maxDroneFrame +
                   ", maxFrameNum=" + maxFrameNum +
                   '}';
        }
    }
}
