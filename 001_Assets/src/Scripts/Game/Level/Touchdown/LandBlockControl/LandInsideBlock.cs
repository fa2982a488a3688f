namespace LevelProgramming
{
    /// <summary>
    /// 着陆内部方块
    /// </summary>
    public class LandInsideBlock : LandBlock
    {
    }
}
