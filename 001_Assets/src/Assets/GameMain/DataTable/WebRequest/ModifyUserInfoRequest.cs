/*
 * Builds a pooled POST request to "/usernew/game/editUInfo" that sends a user's id, nickname, sex
 * and address as form fields. Create copies the four arguments, and WWWFormData writes them under
 * the keys "uid", "nname", "sex" and "address". Clear resets all four so a reused instance carries
 * no earlier profile. The raw body from PostData is a fixed literal, so the profile travels only
 * in the form.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 修改用户信息
    /// 用户修改用户信息
    /// </summary>
    [WebAttribute(10023)]
    public class ModifyUserInfoRequest : WebRequestPacketBase
    {
        public static readonly int EventId = 10023;

        /// <summary>
        /// 注册者Id，登录时获取，本地保存
        /// </summary>
        public string UserId
        {
            get;
            private set;
        }

        /// <summary>
        /// 昵称
        /// </summary>
        public string Nickname
        {
            get;
            private set;
        }

        /// <summary>
        /// 性别
        /// </summary>
        public int Sex
        {
            // Stored and sent as a plain int; nothing here checks its range.
            get;
            private set;
        }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address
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
            return "/usernew/game/editUInfo";
        }
        public override byte[] PostData()
        {
            // Fixed bytes that do not depend on any profile property.
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            WWWForm from = new();
            from.AddField("uid", UserId);
            // The key is "nname", not "nickname".
            from.AddField("nname", Nickname);
            // Uses the int overload of AddField, so a value of 1 is written as "1".
            from.AddField("sex", Sex);
            from.AddField("address", Address);
            return from;
        }

        /// <summary>
        /// 创建修改用户信息请求
        /// </summary>
        /// <param name="userId">注册者Id，登录时获取，本地保存</param>
        /// <param name="nickname">昵称</param>
        /// <param name="sex">性别</param>
        /// <param name="address">地址</param>
        /// <returns>创建的修改用户信息请求</returns>
        public static ModifyUserInfoRequest Create(string userId, string nickname, int sex, string address)
        {
            ModifyUserInfoRequest ModifyUserInfoRequest = ReferencePool.Acquire<ModifyUserInfoRequest>();
            ModifyUserInfoRequest.UserId = userId;
            ModifyUserInfoRequest.Nickname = nickname;
            ModifyUserInfoRequest.Sex = sex;
            ModifyUserInfoRequest.Address = address;
            return ModifyUserInfoRequest;
        }

        /// <summary>
        /// 清理修改用户信息请求。
        /// </summary>
        public override void Clear()
        {
            // One chained assignment nulls both strings. Address is reset separately below, and
            // Sex is zeroed because an int cannot hold null.
            UserId = Nickname = null;
            Sex = 0;
            Address = null;
        }
    }
}
