/*
 * Another GrassBlock variant that adds no members of its own.
 */
namespace LevelProgramming
{
    public class GrassTurfBlock : GrassBlock
    {
       
    }
}
