/*
 * Reports a click on the level's run button, with whether the level is running and whether the
 * programming area should be reset. Create fills an instance from ReferencePool, Clear resets both
 * flags to false, and the ID is the type's hash code.
 */
using GameFramework;
using GameFramework.Event;

namespace LevelProgramming {
    /// <summary>
    /// 点击关卡运行按钮事件。
    /// </summary>
    public class RunningLevelButtonClickEventArgs : GameEventArgs {
        /// <summary>
        /// 获取点击关卡运行按钮事件编号。
        /// </summary>
        public static readonly int EventId = typeof(RunningLevelButtonClickEventArgs).GetHashCode();
        public override int Id {
            get { return EventId; }
        }
        public bool Running {
            get;
            private set;
        }

        public bool ResetProgrammingArea {
            get;
            private set;
        }

        /// <summary>
        /// 创建点击关卡运行按钮事件。
        /// </summary>
        public static RunningLevelButtonClickEventArgs Create(bool running,bool resetProgrammingArea) {
            var eventArgs = ReferencePool.Acquire<RunningLevelButtonClickEventArgs>();
            eventArgs.Running = running;
            eventArgs.ResetProgrammingArea = resetProgrammingArea;
            return eventArgs;
        }

        /// <summary>
        /// 清理点击关卡运行按钮事件
        /// </summary>
        public override void Clear() {
            Running = ResetProgrammingArea = false;
        }
    }
}
