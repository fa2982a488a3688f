/*
 * Announces a new level game speed. AirFlowBlock and WindTunnelBlock read it as the time scale for
 * their tweens. Instances are pooled through ReferencePool; the ID is the type's hash code.
 */
using GameFramework;
using GameFramework.Event;

namespace LevelProgramming {
    /// <summary>
    /// 更新关卡游戏速度事件。
    /// </summary>
    public class UpdateLevelGameSpeedEventArgs : GameEventArgs {
        /// <summary>
        /// 获取更新关卡游戏速度事件编号。
        /// </summary>
        public static readonly int EventId = typeof(UpdateLevelGameSpeedEventArgs).GetHashCode();
        public override int Id {
            get { return EventId; }
        }

        public float GameSpeed {
            get; 
            private set;
        }

        /// <summary>
        /// 创建更新关卡游戏速度事件 。
        /// </summary>
        public static UpdateLevelGameSpeedEventArgs Create(float gameSpeed = 1.0f) {
            // Create defaults the speed to 1.0, but Clear sets it to 0.0, so a value read from a
            // cleared instance is 0.
            var eventArgs = ReferencePool.Acquire<UpdateLevelGameSpeedEventArgs>();
            eventArgs.GameSpeed = gameSpeed;
            return eventArgs;
        }

        /// <summary>
        /// 清理更新关卡游戏速度事件。
        /// </summary>
        public override void Clear() {
            GameSpeed = 0.0f;
        }
    }
}
