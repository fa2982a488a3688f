/*
 * Reports the level's step counts, both the total and the current count. Pooled through
 * ReferencePool; the ID is the type's hash code.
 */
using GameFramework;
using GameFramework.Event;

namespace LevelProgramming {
    /// <summary>
    /// 更新关卡步数事件。
    /// </summary>
    public class UpdateLevelStepsEventArgs : GameEventArgs {
        /// <summary>
        /// 获取更新关卡步数事件编号。
        /// </summary>
        public static readonly int EventId = typeof(UpdateLevelStepsEventArgs).GetHashCode();
        public override int Id {
            get { return EventId; }
        }
        
        public int AllSteps {
            get;
            private set;
        }

        /// <summary>
        /// AirFlowBlock and WindTunnelBlock read only this value, which they store and report back
        /// in their DroneMoveSteps event.
        /// </summary>
        public int Steps {
            get; 
            private set;
        }

        /// <summary>
        /// 创建更新关卡步数事件。
        /// </summary>
        public static UpdateLevelStepsEventArgs Create(int allSteps, int steps) {
            var eventArgs = ReferencePool.Acquire<UpdateLevelStepsEventArgs>();
            eventArgs.AllSteps = allSteps;
            eventArgs.Steps = steps;
            return eventArgs;
        }

        /// <summary>
        /// 清理更新关卡步数事件。
        /// </summary>
        public override void Clear() {
            AllSteps = Steps = 0;
        }
    }
}
