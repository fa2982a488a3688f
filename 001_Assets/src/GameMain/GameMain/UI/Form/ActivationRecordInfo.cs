namespace GameMain
{
    /// <summary>
    /// 激活记录
    /// </summary>
    public struct ActivationRecordInfo
    {
        /// <summary> 飞机SN码 </summary>
        public string SNCode;
        /// <summary> 激活状态(1:已激活/0:取消激活) </summary>
        public byte Status;
        /// <summary> 激活时间(毫秒时间戳) </summary>
        public ulong Millisecond;
    }
}
