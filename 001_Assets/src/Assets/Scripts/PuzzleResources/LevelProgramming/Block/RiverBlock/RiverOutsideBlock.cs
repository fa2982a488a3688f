/*
 * A RiverBlock variant declaring nothing beyond what RiverBlock provides.
 */
namespace LevelProgramming
{
	public class RiverOutsideBlock : RiverBlock
	{
    }
}
