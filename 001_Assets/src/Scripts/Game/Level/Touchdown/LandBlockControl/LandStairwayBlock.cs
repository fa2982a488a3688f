namespace LevelProgramming
{
    /// <summary>
    /// 着陆楼梯方块
    /// </summary>
    public class LandStairwayBlock : LandBlock
    {
    }
}
