namespace LevelProgramming
{
    /// <summary>
    /// 着陆基座方块
    /// </summary>
    public class LandPedestalBlock : LandBlock
    {
    }
}
