namespace LevelProgramming
{
    /// <summary>
    /// 果树积木块分组种类
    /// </summary>
    public enum FruitTreeBlockGroupType
    {
        /// <summary>
        /// 单果树
        /// </summary>
        SingleFruitTree = 1,
        /// <summary>
        /// 多果树
        /// </summary>
        MultiFruitTrees = 2
    }
}
