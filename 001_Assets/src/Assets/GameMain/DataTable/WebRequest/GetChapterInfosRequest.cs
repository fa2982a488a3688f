/*
 * Builds a pooled POST request to "/api/game/passLevels" that carries one user id as the form
 * field "registrantId". Create takes an instance from ReferencePool and stores the id, and
 * WWWFormData reads it back into the form. Clear nulls the id so a reused instance carries nothing
 * over.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 获取用户关卡通过信息
    /// </summary>
    [WebAttribute(10027)]
    public class GetChapterInfosRequest : WebRequestPacketBase
    {

        /// <summary>
        /// Same number as the WebAttribute argument; Id returns it.
        /// </summary>
        public static readonly int EventId = 10027;

        /// <summary>
        /// 用户编号
        /// </summary>
        public string UserId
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
                return WebRequestType.Post;
            }
        }

        /// <summary>
        /// 获取API接口
        /// </summary>
        public override string DataFormat()
        {
            return "/api/game/passLevels";
        }

        public override byte[] PostData()
        {
            // Fixed literal bytes that do not depend on UserId; the id is sent only in the form
            // built below.
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            WWWForm from = new WWWForm();
            // The id goes under the key "registrantId", not "userId"; a null id, as after Clear,
            // is handed to AddField unchanged.
            from.AddField("registrantId", UserId);
            return from;
        }

        /// <summary>
        /// 创建获取用户关卡通过信息请求
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <returns>创建的获取用户关卡通过信息请求</returns>
        public static GetChapterInfosRequest Create(string userId)
        {
            GetChapterInfosRequest request = ReferencePool.Acquire<GetChapterInfosRequest>();
            request.UserId = userId;
            return request;
        }

        /// <summary>
        /// 清理获取用户关卡通过信息请求。
        /// </summary>
        public override void Clear()
        {
            UserId = null;
        }
    }
}
