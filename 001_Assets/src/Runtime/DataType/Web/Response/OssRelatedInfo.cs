using System;

namespace GameMain
{
    /// <summary>
    /// Oss上传图片所需要的相关信息
    /// </summary>
    [Serializable]
    public struct OssRelatedInfo
    {
        public string kid;
        public string ksecret;
        public string ktoken;
        public string expire;
        /// <summary>/// 存储空间名称/// </summary>
        public string bname;
        /// <summary>/// 对象目录/// </summary>
        public string oname;
        /// <summary>/// 访问域名/// </summary>
        public string epoint;
        public string callback;
    }
}
