namespace LevelProgramming
{
    /// <summary>
    /// 中心方块（关卡中心点）
    /// </summary>
    public class CenterBlock : Block
    {
    }
}
