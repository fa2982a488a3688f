/*
 * A RiverBlock variant that adds no members or behaviour of its own.
 */
namespace LevelProgramming
{
	public class RiverFallsBlock : RiverBlock
	{
    }
}
