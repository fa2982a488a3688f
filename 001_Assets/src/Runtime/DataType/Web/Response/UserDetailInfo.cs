using System;

namespace GameMain
{
    [Serializable]
    public struct UserDetailInfo
    {
        /// <summary>/// 用户编号/// </summary>
        public string uid;
        /// <summary>/// 昵称/// </summary>
        public string nname;
        /// <summary>/// 性别/// </summary>
        public int sex;
        /// <summary>/// 地址/// </summary>
        public string address;
        /// <summary>/// 头像下载地址/// </summary>
        public string avatar;
        /// <summary>/// 头像在OSS上的完整路径/// </summary>
        public string photoFullName;
        /// <summary>/// 头像名称(不含后缀)/// </summary>
        public string photoName;
        /// <summary>/// 修改时间(毫秒)/// </summary>
        public long modifiedTime;
    }
}
