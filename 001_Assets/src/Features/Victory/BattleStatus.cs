namespace GameMain
{
    /// <summary>
    /// 对战状态（写入RoomAndBattleInfo.BattleGameStatus和RoomGuestInfo.GuestBattleGameStatus）
    /// 1：房主确定开始，2：对战中
    /// </summary>
    public enum BattleStatus : byte
    {
        /// <summary>
        /// 准备中（回到房间）
        /// </summary>
        Preparing = 0,
        /// <summary>
        /// 对战结束（结算界面）
        /// </summary>
        Complete = 3,
    }
}
