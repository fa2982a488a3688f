/*
 * House block: downward moves leave keepMoving as given, and every other direction applies the
 * base rule, setting it false.
 */
using DroneProgramming;
using UnityEngine;

namespace LevelProgramming
{
    public class HouseBlock : Block
    {
        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving){
            if (direction == Direction.Down)
            {
                return;
            }
            base.UpdateInteractionPerformance(direction, ref keepMoving);
        }
    }
}
