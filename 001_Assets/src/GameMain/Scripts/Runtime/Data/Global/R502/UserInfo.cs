/*
 * Serializable user profile record; every field is a string except sex, which is an int, and
 * totaltime is also kept as text.
 */
using System;

namespace GameMain
{
    [Serializable]
    public struct UserInfo
    {
        public string uid;
        public string nickname;
        public int sex;
        public string introduce;
        public string thumb_path;
        public string photopath;
        public string totaltime;
        public string photoId;
        public string photoFullName;
        public string photoName;
    }	
}
