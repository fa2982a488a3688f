/*
 * Builds a pooled GET request to the same "/Pc/Firmware2" path that GetFirmwareRequest uses, with
 * its own event number and query value. Create sets UpObject to 7 and attaches the caller's
 * UserData, and DataFormat appends UpObject. Clear resets both for reuse. No body or form is sent.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 获得UWB固件
    /// </summary>
    [WebAttribute(10063)]
    public class GetUWBFirmwareRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10063;

        /// <summary>
        /// 请求UWB升级客户端
        /// </summary>
        public int UpObject
        {
            get;
            private set;
        }

        /// <summary>
        /// 编号。
        /// </summary>
        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        /// <summary>
        /// 请求类型。
        /// </summary>
        public override WebRequestType RequestType
        {
            get
            {
                return WebRequestType.Get;
            }
        }

        /// <summary>
        /// 获取API接口
        /// </summary>
        public override string DataFormat()
        {
            // With the value from Create the path is "/Pc/Firmware2?upobject=7"; a cleared
            // instance would give "?upobject=0".
            return "/Pc/Firmware2?upobject=" + UpObject;
        }

        public override byte[] PostData()
        {
            return null;
        }
        public override WWWForm WWWFormData()
        {
            return null;
        }

        /// <summary>
        /// 创建获得UWB固件请求
        /// </summary>
        /// <param name="userData">用户自定义数据</param>
        /// <returns>创建的获得UWB固件请求</returns>
        public static GetUWBFirmwareRequest Create(object userData)
        {
            GetUWBFirmwareRequest request = ReferencePool.Acquire<GetUWBFirmwareRequest>();

            // Fixed value, not taken from an argument; it is the only difference in the query from
            // GetFirmwareRequest, which uses 2.
            request.UpObject = 7;
            request.UserData = userData;
            return request;
        }

        /// <summary>
        /// 清理获得UWB固件请求。
        /// </summary>
        public override void Clear()
        {
            UpObject = 0;
            UserData = null;
        }
    }
}
