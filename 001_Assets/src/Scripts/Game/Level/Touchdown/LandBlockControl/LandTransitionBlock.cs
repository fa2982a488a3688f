namespace LevelProgramming
{
    /// <summary>
    /// 着陆过渡方块
    /// </summary>
    public class LandTransitionBlock : LandBlock
    {
    }
}
