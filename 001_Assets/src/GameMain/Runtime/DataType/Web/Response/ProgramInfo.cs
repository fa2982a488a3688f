using System;

namespace GameMain
{
    /// <summary>
    /// 服务器上的编程作品信息
    /// </summary>
    [Serializable]
    public struct ProgramInfo
    {
        public int infoId;
        /// <summary>/// 创建时间(毫秒)/// </summary>
        public long createTime;
    }
}
