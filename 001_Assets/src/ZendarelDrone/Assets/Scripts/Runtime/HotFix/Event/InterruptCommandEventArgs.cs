/*
 * Requests that a running command be interrupted, naming the move command and a block hash code.
 * Create fills a ReferencePool instance; the ID is the type's hash code.
 */
using GameFramework;
using GameFramework.Event;

namespace LevelProgramming {
    /// <summary>
    /// 中断执行命令事件。
    /// </summary>
    public class InterruptCommandEventArgs : GameEventArgs {
        /// <summary>
        /// 获取中断执行命令事件编号。
        /// </summary>
        public static readonly int EventId = typeof(InterruptCommandEventArgs).GetHashCode();
        public override int Id {
            get { return EventId; }
        }

        public MoveCommandsFunctionName MoveCommands {
            get;
            private set;
        }

        public int BlockHashCode {
            get; 
            private set;
        }

        /// <summary>
        /// 创建中断执行命令事件。
        /// </summary>
        public static InterruptCommandEventArgs Create(MoveCommandsFunctionName moveCommands,int blockHashCode) {
            var eventArgs = ReferencePool.Acquire<InterruptCommandEventArgs>();
            eventArgs.MoveCommands = moveCommands;
            eventArgs.BlockHashCode = blockHashCode;
            return eventArgs;
        }

        /// <summary>
        /// 清理中断执行命令事件
        /// </summary>
        public override void Clear() {
            // Clear resets to None and 0 so that a pooled instance does not carry an earlier
            // command or block hash into its next fire.
            MoveCommands = MoveCommandsFunctionName.None;
            BlockHashCode = 0;
        }
    }
}
