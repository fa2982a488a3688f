/*
 * Haystack block: downward moves leave keepMoving untouched; other directions reset it, then let
 * the drone continue only when the block is Flyable.
 */
using DroneProgramming;
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// 稻草方块
    /// </summary>
    public class HaystackBlock : Block
    {
        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving){
            if (direction == Direction.Down)
            {
                return;
            }
            base.UpdateInteractionPerformance(direction, ref keepMoving);
            keepMoving = Flyable;
        }
    }
}
