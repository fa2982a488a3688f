/*
 * Builds a pooled POST request that asks for one notice by putting its id in the query string of
 * "/api/game/notice/detail". Create stores the id, DataFormat appends it, and Clear nulls it so a
 * reused instance carries no earlier id. The body is a fixed literal and no form is built, so the
 * id reaches the server only through the URL.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 通过公告编号获取公告详细信息
    /// </summary>
    [WebAttribute(10033)]
    public class GetNoticeDetailRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10033;

        /// <summary>
        /// 通过公告编号获取公告详细信息
        /// </summary>
        public string NoticeId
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
            // An id of "42" gives "/api/game/notice/detail?noticeId=42". Concatenating a null
            // NoticeId adds nothing, so a cleared instance gives "...detail?noticeId=".
            return "/api/game/notice/detail?noticeId=" + NoticeId;
        }

        public override byte[] PostData()
        {
            // Fixed bytes that do not depend on NoticeId.
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            return null;
        }

        /// <summary>
        /// 创建通过公告编号获取公告详细信息请求
        /// </summary>
        /// <param name="noticeId">公告编号</param>
        /// <returns>创建的通过公告编号获取公告详细信息请求</returns>
        public static GetNoticeDetailRequest Create(string noticeId)
        {
            GetNoticeDetailRequest GetNoticeDetailRequest = ReferencePool.Acquire<GetNoticeDetailRequest>();
            GetNoticeDetailRequest.NoticeId = noticeId;
            return GetNoticeDetailRequest;
        }

        /// <summary>
        /// 清理通过公告编号获取公告详细信息请求。
        /// </summary>
        public override void Clear()
        {
            NoticeId = null;
        }
    }
}
