/*
 * Builds a pooled POST request to "/user/danceTypelist3" whose raw body is a single key=value text
 * pair holding one byte book type. Create stores the byte, PostData formats it into the body, and
 * Clear resets it to 0 for reuse. Unlike the form-based requests, WWWFormData returns null, so the
 * raw body carries all the data.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{

    /// <summary>
    /// 获取舞步列表
    /// </summary>
    [WebAttribute(10053)]
    public class GetDanceInfoListRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10053;

        /// <summary>
        /// 教材类型
        /// </summary>
        public byte BookType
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
            return "/user/danceTypelist3";
        }

        public override byte[] PostData()
        {
            // The byte prints as plain decimal, so bookType 3 gives "bookType=3" and 255 gives
            // "bookType=255" before UTF-8 encoding.
            string str = string.Format("bookType={0}", BookType);
            return System.Text.Encoding.UTF8.GetBytes(str);
        }
        public override WWWForm WWWFormData()
        {
            // No form is built; the book type is sent only through PostData.
            return null;
        }

        /// <summary>
        /// 创建获取舞步列表请求
        /// </summary>
        /// <param name="bookType">教材类型</param>
        /// <returns>创建的获取舞步列表请求</returns>
        public static GetDanceInfoListRequest Create(byte bookType)
        {
            GetDanceInfoListRequest request = ReferencePool.Acquire<GetDanceInfoListRequest>();

            request.BookType = bookType;
            return request;
        }

        /// <summary>
        /// 清理获取舞步列表请求。
        /// </summary>
        public override void Clear()
        {
            // 0 is also what PostData would format if a cleared instance were sent without going
            // through Create.
            BookType = 0;
        }
    }
}
