/*
 * LogInfo describes one log file on the drone and can turn its path into an HTTP URL on the linked
 * drone. Initialize fills the fields. ConvertLogInfo then strips a leading /sdcard and, when the
 * drone's IP string is known, builds PathUrl from it. Both mutate the struct they are called on
 * and return a copy of it.
 */
using System;
using GameFramework.Event;

namespace GameMain
{
    public struct LogInfo
    {
        public string path { get; private set; }
        
        
        public string date { get; private set; }
        
        public string size { get; private set; }
        
        public string name { get; private set; }
        
        public string PathUrl { get; private set; }
        
        public LogInfo Initialize(string path, string thumbPath, string date, string size, string name, string pathUrl)
        {
            this.path = path;
            this.date = date;
            this.size = size;
            this.name = name;
            PathUrl = pathUrl;
            return this;
        }

        // 转换为本地无人机文件系统信息
        public LogInfo ConvertLogInfo()
        {
            var removePrefix = "/sdcard";
            // For example, "/sdcard/logs/a.txt" becomes "/logs/a.txt", while paths without the
            // prefix pass through unchanged.
            path = path.StartsWith(removePrefix) ? path.Replace(removePrefix, null) : path;

            var ipStr = GameEntry.DroneMgr && GameEntry.DroneMgr.LinkedPlane != null ? GameEntry.DroneMgr.LinkedPlane.IPAddressString : null;

            // With no linked drone or no IP, the path is still stripped but PathUrl keeps its
            // previous value.
            if (string.IsNullOrEmpty(ipStr))
            {
                return this;
            }

            PathUrl = "http://" + ipStr + ":12346" + path;

            return this;
        }
    }
}
