namespace LevelProgramming
{
    /// <summary>
    /// 出生方块（无人机起飞点）
    /// </summary>
    public class BornBlock : Block
    {
    }
}
