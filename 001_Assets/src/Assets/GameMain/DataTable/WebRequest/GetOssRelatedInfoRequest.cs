/*
 * Builds a pooled GET request to a fixed path under "/usernew/game/getUploadPicPass" that holds no
 * data of its own. Create only acquires an instance from ReferencePool, DataFormat returns a
 * constant string, and there is no body or form. The class has no properties of its own, so Clear
 * has nothing to reset.
 */
using UnityEngine;
using GameFramework;
using Newtonsoft.Json;
namespace GameMain
{

    /// <summary>
    /// 获取Oss上传图片所需要的相关信息
    /// </summary>
    [WebAttribute(10037)]
    public class GetOssRelatedInfoRequest : WebRequestPacketBase
    {
        /// <summary>
        /// 获取Oss上传图片所需要的相关信息
        /// </summary>
        public static readonly int EventId = 10037;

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
            // The query part is constant text; nothing from the instance is appended to it.
            return "/usernew/game/getUploadPicPass?uid&flag&fname";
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
        /// 创建获取Oss上传图片所需要的相关信息请求
        /// </summary>
        /// <returns>创建的获取Oss上传图片所需要的相关信息请求请求</returns>
        public static GetOssRelatedInfoRequest Create()
        {
            // A pooled instance needs no setup, since every member returns a constant value.
            GetOssRelatedInfoRequest GetOssRelatedInfoRequest = ReferencePool.Acquire<GetOssRelatedInfoRequest>();
            return GetOssRelatedInfoRequest;
        }

        /// <summary>
        /// 清理获取Oss上传图片所需要的相关信息请求。
        /// </summary>
        public override void Clear()
        {
        }
    }
}
