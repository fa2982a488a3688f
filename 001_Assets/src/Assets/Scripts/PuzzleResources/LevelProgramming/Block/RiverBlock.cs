/*
 * A block type whose interaction response defers entirely to the base Block behaviour and adds
 * nothing.
 */
using DroneProgramming;
using GameFramework.Event;
using GameMain;
using UnityEngine;

namespace LevelProgramming
{
	public class RiverBlock : Block
	{
        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            base.UpdateInteractionPerformance(direction, ref keepMoving);
        }
    }
}
