/*
 * Bridge block that counts as flyable only above the minimum interaction height; non-downward
 * moves run the base interaction and then take keepMoving from that height test, while downward
 * moves are ignored.
 */
using UnityEngine;
using DroneProgramming;

namespace LevelProgramming
{
    /// <summary>
    /// 通行桥方块
    /// </summary>
    public class BridgeBlock : Block
    {
        public override bool Flyable
        {
            // The comparison is strict, so at exactly MinInteractionHeight the bridge is not
            // flyable.
            get => DroneHeight > MinInteractionHeight;
        }

        #region UpdateInteractionPerformance

        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            if (direction == Direction.Down) return;
            base.UpdateInteractionPerformance(direction, ref keepMoving);
            //当无人机飞行高度大于最小交互高度时才能交互
            keepMoving = Flyable;
        }

        #endregion UpdateInteractionPerformance
    }
}
