/*
 * SnapInfo describes one captured item on the drone, with a file path and a thumbnail path. After
 * Initialize, ConvertSnapInfo strips a leading /sdcard from both paths and, when the linked
 * drone's IP string is known, builds ThumbPathUrl and PathUrl from it. CompareTo matches items by
 * name to decide which one is selected.
 */
using System;
using GameFramework.Event;

namespace GameMain
{
    public struct SnapInfo
    {
        public string path { get; private set; }
        
        public string thumb_path { get; private set; }
        
        public string date { get; private set; }
        
        public string size { get; private set; }
        
        public string name { get; private set; }

        public string ThumbPathUrl { get; private set; }
        
        public string PathUrl { get; private set; }
        
        /// <summary>
        /// Returns this by value, so callers must keep the returned copy or call it on a variable
        /// they keep.
        /// </summary>
        public SnapInfo Initialize(string path, string thumbPath, string date, string size, string name, string thumbPathUrl, string pathUrl)
        {
            this.path = path;
            thumb_path = thumbPath;
            this.date = date;
            this.size = size;
            this.name = name;
            ThumbPathUrl = thumbPathUrl;
            PathUrl = pathUrl;
            return this;
        }
        
        // 转换为本地无人机文件系统信息
        public SnapInfo ConvertSnapInfo()
        {
            var removePrefix = "/sdcard";
            path = path.StartsWith(removePrefix) ? path.Replace(removePrefix, null) : path;
            // The thumbnail path is checked on its own, so one path may carry the prefix while the
            // other does not.
            thumb_path = thumb_path.StartsWith(removePrefix) ? thumb_path.Replace(removePrefix, null) : thumb_path;
            
            var ipStr = GameEntry.DroneMgr && GameEntry.DroneMgr.LinkedPlane != null ? GameEntry.DroneMgr.LinkedPlane.IPAddressString : null;

            // With no IP, both paths stay stripped while the two URLs keep their previous values.
            if (string.IsNullOrEmpty(ipStr))
            {
                return this;
            }
            
            ThumbPathUrl = "http://" + ipStr + ":12346" + thumb_path;
            PathUrl = "http://" + ipStr + ":12346" + path;

            return this;
        }
        
        // 当前项是否选中
        public bool CompareTo(SnapInfo snapInfo)
        {
            // Two items whose names are both null or empty never match, so unnamed entries are
            // never treated as selected; null against "" counts as both empty.
            if (string.IsNullOrEmpty(snapInfo.name) && string.IsNullOrEmpty(name)) return false;

            // Otherwise names are compared with string equality, so "a" against "a" is true and
            // "a" against "" is false.
            return snapInfo.name == name;
        }
    }
}
