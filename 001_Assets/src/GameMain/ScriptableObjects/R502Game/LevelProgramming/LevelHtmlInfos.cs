using System;

namespace LevelProgramming
{
    /// <summary>
    /// ActiveBlocksId and BlockJsonData carry JSON as raw text. WebPageScale is a string and must
    /// be parsed before any numeric use.
    /// </summary>
    [Serializable]
    public struct LevelHtmlInfos
    {
        /// <summary>
        /// 类别
        /// </summary>
        public int ClassType;
        /// <summary>
        /// 功能(积木块编号)名称
        /// </summary>
        public int FuncType;
        /// <summary>
        /// 激活积木块Id集合(JSON字符串)
        /// </summary>
        public string ActiveBlocksId;
        /// <summary>
        /// 积木块Json数据
        /// </summary>
        public string BlockJsonData;
        /// <summary>
        /// 语言
        /// </summary>
        public string Language;
        /// <summary>
        /// 网页缩放比例
        /// </summary>
        public string WebPageScale;
        /// <summary>
        /// The return value is carried as a string, whatever its underlying type.
        /// </summary>
        public string FuncReturnValue;
    }
}
