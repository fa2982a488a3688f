/*
 * Serializable notice record with a base title and content plus one variant per language suffix,
 * alongside the id, pinning flag, read state and update time.
 */
using System;

namespace GameMain
{
    /// <summary>
    /// 公告信息
    /// </summary>
    [Serializable]
    public struct NoticeInfo
    {
        public string noticeId;
        /// <summary>/// 是否置顶/// </summary>
        public int isTop;
        /// <summary>/// 公告状态(1:未读)/// </summary>
        public int noticeStat;
        /// <summary>/// 更新时间(毫秒)/// </summary>
        public ulong updateTime;
        /// <summary>
        /// Each title field has a content field with the same suffix.
        /// </summary>
        public string title;
        public string titleEn;
        public string titleJa;
        public string titleKr;
        public string titleRu;
        public string titleTw;
        public string content;
        public string contentEn;
        public string contentJa;
        public string contentKr;
        public string contentRu;
        public string contentTw;
    }
}
