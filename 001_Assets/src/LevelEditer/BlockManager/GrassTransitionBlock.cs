/*
 * A GrassBlock variant with no members of its own.
 */
namespace LevelProgramming
{
    public class GrassTransitionBlock : GrassBlock
    {
    }
}
