/*
 * Builds a pooled POST request that lists notices of one type within a time range, with all three
 * values in the query string of "/api/game/notice/list". Create converts the two DateTime
 * arguments to ulong through DateTimeUtility.GetMillisecond, and DataFormat concatenates the type
 * and both numbers into the URL. Clear zeroes all three for reuse. The body is a fixed literal and
 * no form is built.
 */
using GameFramework;
using System;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 通过公告类型和时间获取公告列表
    /// </summary>
    [WebAttribute(10031)]
    public class GetNoticeListRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10031;

        /// <summary>
        /// 通过公告类型获取公告列表
        /// </summary>
        public byte NoticeType
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the start of the range as the number DateTimeUtility.GetMillisecond returned, not
        /// the DateTime itself.
        /// </summary>
        public ulong BeginTime
        {
            get;
            private set;
        }
        public ulong EndTime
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
            // Numbers print in decimal, so type 1 with times 100 and 200 gives
            // "/api/game/notice/list?noticeType=1&beginTime=100&endTime=200". The trailing empty
            // string adds nothing.
            return "/api/game/notice/list?noticeType="+ NoticeType+"&beginTime="+ BeginTime+"&endTime="+ EndTime+"";
        }

        public override byte[] PostData()
        {
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            return null;
        }

        /// <summary>
        /// 创建通过公告类型获取公告列表请求
        /// </summary>
        /// <param name="noticeType">公告类型</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>创建的通过公告类型获取公告列表请求</returns>
        public static GetNoticeListRequest Create(byte noticeType, DateTime beginTime,DateTime endTime)
        {
            GetNoticeListRequest GetNoticeListRequest = ReferencePool.Acquire<GetNoticeListRequest>();
            GetNoticeListRequest.NoticeType = noticeType;
            // The two times are converted separately and sent in whatever order the caller gave
            // them.
            GetNoticeListRequest.BeginTime = DateTimeUtility.GetMillisecond(beginTime);
            GetNoticeListRequest.EndTime = DateTimeUtility.GetMillisecond(endTime);
            return GetNoticeListRequest;
        }

        /// <summary>
        /// 清理通过公告类型获取公告列表请求。
        /// </summary>
        public override void Clear()
        {
            NoticeType = 0;
            BeginTime = 0;
            EndTime = 0;
        }
    }
}
