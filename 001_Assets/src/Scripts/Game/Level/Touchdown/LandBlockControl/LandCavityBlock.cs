namespace LevelProgramming
{
    /// <summary>
    /// 着陆凹槽方块
    /// </summary>
    public class LandCavityBlock : LandBlock
    {
    }
}
