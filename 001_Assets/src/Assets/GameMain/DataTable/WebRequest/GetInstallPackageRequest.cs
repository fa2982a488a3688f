/*
 * Builds a pooled GET request to "/Apps/version" with a platform flag in the query string. Create
 * picks the flag from the running platform and stores the caller's UserData, and DataFormat
 * appends the flag. Clear resets both for reuse. No body or form is sent.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
	/// 用户获取最新安装包信息
	/// </summary>
    [WebAttribute(10043)]
    public class GetInstallPackageRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10043;

        /// <summary>
        /// 用户获取最新安装包信息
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
            // On an iPhone the path becomes "/Apps/version?upobject=1"; on Android or Windows it
            // is "/Apps/version?upobject=0".
            return "/Apps/version?upobject=" + UpObject;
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
        /// 创建用户获取最新安装包信息请求
        /// </summary>
        /// <param name="userData">用户自定义数据</param>
        /// <returns>创建的用户获取最新安装包信息请求请求</returns>
        public static GetInstallPackageRequest Create(object userData)
        {
            GetInstallPackageRequest request = ReferencePool.Acquire<GetInstallPackageRequest>();
            // Only the three Apple runtime platforms listed give 1; every other platform,
            // including the Windows editor and player, gives 0.
            request.UpObject = Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.IPhonePlayer ? 1 : 0;
            request.UserData = userData;
            return request;
        }

        /// <summary>
        /// 清理用户获取最新安装包信息请求。
        /// </summary>
        public override void Clear()
        {
            // After this reset a cleared instance looks the same as one created on a non-Apple
            // platform until Create runs again.
            UpObject = 0;
            UserData = null;
        }
    }
}
