/*
 * Landing block behaviour shared by its empty subclasses: a downward move sets keepMoving to true
 * and skips the base interaction, while other directions defer entirely to the base.
 */
using DroneProgramming;
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// 着陆方块
    /// </summary>
    public class LandBlock : Block
    {
        #region UpdateInteractionPerformance

        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            if (direction == Direction.Down)
            {
                keepMoving = true;
                return;
            }
            base.UpdateInteractionPerformance(direction, ref keepMoving);
        }

        #endregion UpdateInteractionPerformance
    }
}
