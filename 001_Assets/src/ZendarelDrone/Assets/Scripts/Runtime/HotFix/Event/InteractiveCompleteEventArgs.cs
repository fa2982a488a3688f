/*
 * Signals that a drag interaction has finished, with game-over and apron-landing flags. Instances
 * come from ReferencePool through Create and are reset by Clear; the ID is the type's hash code.
 */
using GameFramework;
using GameFramework.Event;

namespace LevelProgramming {
    /// <summary>
    /// 拖拽交互完成事件。
    /// </summary>
    public class InteractiveCompleteEventArgs : GameEventArgs {
        /// <summary>
        /// 获取拖拽交互完成事件编号。
        /// </summary>
        public static readonly int EventId = typeof(InteractiveCompleteEventArgs).GetHashCode();
        public override int Id {
            get { return EventId; }
        }

        public bool GameOver {
            get;
            private set;
        }

        public bool LandOnApronPoint {
            get;
            private set;
        }

        /// <summary>
        /// 创建拖拽交互完成事件。
        /// </summary>
        public static InteractiveCompleteEventArgs Create(bool gameOver = false,bool landOnApronPoint =false) {
            // With no arguments, both flags are false, which is the same state Clear leaves;
            // callers pass only the flags that should be true.
            var eventArgs = ReferencePool.Acquire<InteractiveCompleteEventArgs>();
            eventArgs.GameOver = gameOver;
            eventArgs.LandOnApronPoint = landOnApronPoint;
            return eventArgs;
        }

        /// <summary>
        /// 清理拖拽交互完成事件
        /// </summary>
        public override void Clear() {
            GameOver = LandOnApronPoint = false;
        }
    }
}
