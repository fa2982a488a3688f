namespace GameMain
{
    /// <summary>
    /// 关卡发给编程页面的消息类型。
    /// </summary>
    public enum MessageFuncType
    {
        /// <summary>
        /// 开始运行
        /// </summary>
        RunStart = 1001,
        /// <summary>
        /// 运行结束
        /// </summary>
        RunEnd = 1002,
        /// <summary>
        /// 操作结束（清空编程区）
        /// </summary>
        OperationEnd = 1003,
        /// <summary>
        /// 发送本地保存的积木数据
        /// </summary>
        SendLocalJson = 1004
    }
}
