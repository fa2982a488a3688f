/*
 * Another RiverBlock variant with no members beyond those it inherits.
 */
namespace LevelProgramming
{
	public class RiverInsideBlock : RiverBlock
	{
	}
}
