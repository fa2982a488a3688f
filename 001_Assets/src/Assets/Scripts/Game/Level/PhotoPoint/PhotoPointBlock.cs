/*
 * Photo point block: forward moves are ignored, and any other direction runs the base interaction
 * and then forces keepMoving to true, whatever the base set.
 */
using DroneProgramming;
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// 拍照点方块
    /// </summary>
    public class PhotoPointBlock : Block
    {
        #region UpdateInteractionPerformance

        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            if (direction == Direction.Forward) return;
            base.UpdateInteractionPerformance(direction, ref keepMoving);
            keepMoving = true;
        }

        #endregion UpdateInteractionPerformance
    }
}
