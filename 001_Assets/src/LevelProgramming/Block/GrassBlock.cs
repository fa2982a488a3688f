/*
 * When the drone heads down, this block sets keepMoving to true; every other direction is left to
 * the base Block handling.
 */
namespace LevelProgramming
{
    public class GrassBlock : Block
    {
        public override void UpdateInteractionPerformance(DroneProgramming.Direction direction, ref bool keepMoving)
        {
            if (direction == DroneProgramming.Direction.Down)
            {
                keepMoving = true;
                return;
            }

            base.UpdateInteractionPerformance(direction, ref keepMoving);
        }
    }
}
