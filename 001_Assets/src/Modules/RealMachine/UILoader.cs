namespace Managers
{
    /// <summary>
    /// 对战控制界面打开的界面编号（对应界面配置表 UIForm）
    /// </summary>
    public enum UILoader
    {
        /// <summary>
        /// 对战结算（完成界面）
        /// </summary>
        SettlementForm = 109,
    }
}
