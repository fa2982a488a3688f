namespace GameMain
{
    /// <summary>
    /// 阵营类型
    /// </summary>
    public enum CampType : byte
    {
        Unknown = 0,
        Player,     //玩家
        Enemy       //敌人
    }
}
