/*
 * Builds a pooled POST request to "/api/game/pass" that uploads one level result as seven form
 * fields. The fields are the user id, chapter id and stars, level id and stars, block JSON text
 * and a success byte. Create copies the arguments and turns a null or empty block string into "",
 * and WWWFormData writes each property under its form key. Clear resets them all so a reused
 * instance carries no earlier result. The raw body is a fixed literal, so the result travels only
 * in the form.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 用户关卡结果上传
    /// </summary>
    [WebAttribute(10025)]
    public class LevelPassRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10025;

        /// <summary>
        /// 注册者Id，登录时获取，本地保存
        /// </summary>
        public string UserId
        {
            get;
            private set;
        }

        /// <summary>
        /// 关卡大章节id
        /// </summary>
        public byte ChapterId
        {
            // As a byte, the chapter id is limited to 0–255.
            get;
            private set;
        }

        /// <summary>
        /// 获得大章节星星数量
        /// </summary>
        public ushort ChapterStarNumber
        {
            // As a ushort, the star count is limited to 0–65535.
            get;
            private set;
        }

        /// <summary>
        /// 小章节id
        /// </summary>
        public ushort LevelId
        {
            get;
            private set;
        }

        /// <summary>
        /// 获得小章节星星数量
        /// </summary>
        public ushort LevelStarNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// 本关上传方块个数
        /// </summary>
        public string BlockJsonData
        {
            get;
            private set;
        }

        /// <summary>
        /// 是否成功
        /// </summary>
        public byte Success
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
            return "/api/game/pass";
        }
        public override byte[] PostData()
        {
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            WWWForm from = new();
            from.AddField("registrantId", UserId);
            // Byte and ushort values widen to the int overload of AddField and are written as
            // decimal text, so ChapterId 3 becomes "3".
            from.AddField("chapterId", ChapterId);
            from.AddField("chapterStarNumber", ChapterStarNumber);
            from.AddField("levelId", LevelId);
            from.AddField("levelStarNumber", LevelStarNumber);
            // After Create this is never null; it is either the caller's text or "".
            from.AddField("blockJsonData", BlockJsonData);
            // The success byte is sent as its number, such as "1" or "0", not as a boolean word.
            from.AddField("success", Success);
            return from;
        }

        /// <summary>
        /// 创建用户关卡结果上传请求
        /// </summary>
        /// <param name="userId">注册者Id，登录时获取，本地保存</param>
        /// <param name="chapterId">关卡大章节</param>
        /// <param name="chapterStarNumber">获得大章节星星数量</param>
        /// <param name="levelId">小章节id</param>
        /// <param name="levelStarNumber">获得小章节星星数量</param>
        /// <param name="blockJsonData">本关上传方块个数</param>
        /// <param name="success">是否成功</param>
        /// <returns>创建的用户关卡结果上传请求</returns>
        public static LevelPassRequest Create(string userId, byte chapterId, ushort chapterStarNumber, ushort levelId, ushort levelStarNumber, string blockJsonData, byte success)
        {
            LevelPassRequest LevelPassRequest = ReferencePool.Acquire<LevelPassRequest>();
            LevelPassRequest.UserId = userId;
            LevelPassRequest.ChapterId = chapterId;
            LevelPassRequest.ChapterStarNumber = chapterStarNumber;
            LevelPassRequest.LevelId = levelId;
            LevelPassRequest.LevelStarNumber = levelStarNumber;
            // Null and "" both become "", so the form always receives a string for this field; a
            // non-empty value passes through unchanged.
            LevelPassRequest.BlockJsonData = string.IsNullOrEmpty(blockJsonData) ? "" : blockJsonData;
            LevelPassRequest.Success = success;
            return LevelPassRequest;
        }

        /// <summary>
        /// 清理用户关卡结果上传请求。
        /// </summary>
        public override void Clear()
        {
            UserId = null;
            // The chain assigns right to left. 0 goes into the byte Success, then into the byte
            // ChapterId, and then into the wider ushort fields. Reordering the chain so a ushort
            // value feeds a byte property would not compile without a cast.
            LevelId = ChapterStarNumber = LevelStarNumber = ChapterId = Success = 0;
            // Cleared to null, not "", so the empty-string rule applies only through Create.
            BlockJsonData = null;
        }
    }
}
