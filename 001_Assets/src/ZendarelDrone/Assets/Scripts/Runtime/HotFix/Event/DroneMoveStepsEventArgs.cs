/*
 * Carries a drone move of a number of steps, with a half-step flag and a direction. Create takes
 * an instance from ReferencePool and sets all three values. Clear returns them to 0, false and
 * Forward so that a reused pooled instance keeps nothing from its last fire. The event ID comes
 * from the type's hash code, so every instance shares it.
 */
using DroneProgramming;
using GameFramework;
using GameFramework.Event;

namespace LevelProgramming {
    /// <summary>
    /// 无人机移动步数事件。
    /// </summary>
    public class DroneMoveStepsEventArgs : GameEventArgs {
        /// <summary>
        /// 获取无人机移动步数事件编号。
        /// </summary>
        public static readonly int EventId = typeof(DroneMoveStepsEventArgs).GetHashCode();
        public override int Id {
            get { return EventId; }
        }

        public int Steps {
            get;
            private set;
        }

        public bool HalfStep {
            get;
            private set;
        }

        public DroneProgramming.Direction Direction {
            get; 
            private set;
        }

        /// <summary>
        /// 创建无人机移动步数事件。
        /// </summary>
        public static DroneMoveStepsEventArgs Create(int steps,bool halfStep,DroneProgramming.Direction direction) {
            var eventArgs = ReferencePool.Acquire<DroneMoveStepsEventArgs>();
            eventArgs.Steps = steps;
            eventArgs.HalfStep = halfStep;
            eventArgs.Direction = direction;
            return eventArgs;
        }

        /// <summary>
        /// 清理无人机移动步数事件。
        /// </summary>
        public override void Clear() {
            Steps = 0;
            HalfStep = false;
            // Forward is also the default direction that the level blocks in this document fall
            // back to.
            Direction = DroneProgramming.Direction.Forward;
        }
    }
}
