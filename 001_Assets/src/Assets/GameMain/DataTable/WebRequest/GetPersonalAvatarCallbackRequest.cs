/*
 * Builds a pooled POST request to "/usernew/game/uploadPicCallback" that reports a finished file
 * upload. It sends the user id, flag, name, extension, size and source platform as form fields.
 * Create copies the five arguments and derives the platform code from Application.platform, and
 * WWWFormData turns all six properties into form fields. Clear resets every one so a reused
 * instance carries no earlier upload. The raw body from PostData is a fixed literal, so the upload
 * details travel only in the form.
 */
using GameFramework;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 通知系统上传文件成功
    /// </summary>
    [WebAttribute(10039)]
    public class GetPersonalAvatarCallbackRequest : WebRequestPacketBase
    {
        /// <summary>
        /// 通知系统上传文件成功
        /// </summary>
        public static readonly int EventId = 10039;

        /// <summary>
        /// 用户Id
        /// </summary>
        public string UserId
        {
            get;
            private set;
        }

        /// <summary>
        /// 文件标志
        /// </summary>
        public int Flag
        {
            get;
            private set;
        }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName
        {
            get;
            private set;
        }

        /// <summary>
        /// 文件后缀
        /// </summary>
        public string FileExtension
        {
            get;
            private set;
        }

        /// <summary>
        /// 文件尺寸
        /// </summary>
        public long FileSize
        {
            // Declared long; it is sent as decimal text and is never narrowed to int.
            get;
            private set;
        }

        /// <summary>
        /// 用户请求来源平台
        /// </summary>
        public string FileSourcePlatform
        {
            // Holds the platform code as text ("0", "1", "2" or "4") rather than as a number,
            // because Create formats it before storing.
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
            return "/usernew/game/uploadPicCallback";
        }

        public override byte[] PostData()
        {
            return System.Text.Encoding.UTF8.GetBytes("PostData");
        }
        public override WWWForm WWWFormData()
        {
            WWWForm form = new WWWForm();
            form.AddField("uid", UserId);
            // Uses the int overload of AddField, so the flag is written as decimal text.
            form.AddField("flag", Flag);
            form.AddField("fname", FileName);
            form.AddField("fext", FileExtension);
            // Interpolation writes the long as decimal text, so a size of 2048 becomes "2048".
            // This avoids the int overload, which could not hold sizes above int.MaxValue.
            form.AddField("fsize", $"{FileSize}");
            form.AddField("platform", FileSourcePlatform);
            return form;
        }

        /// <summary>
        /// 创建通知系统上传文件成功请求
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="flag">文件标志</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="fileExtension">文件后缀</param>
        /// <param name="fileSize">文件尺寸</param>
        /// <returns>创建的通知系统上传文件成功请求</returns>
        public static GetPersonalAvatarCallbackRequest Create(string userId, int flag, string fileName, string fileExtension, long fileSize)
        {
            GetPersonalAvatarCallbackRequest GetPersonalAvatarCallbackRequest = ReferencePool.Acquire<GetPersonalAvatarCallbackRequest>();
            GetPersonalAvatarCallbackRequest.UserId = userId;
            GetPersonalAvatarCallbackRequest.Flag = flag;
            GetPersonalAvatarCallbackRequest.FileName = fileName;
            GetPersonalAvatarCallbackRequest.FileExtension = fileExtension;
            GetPersonalAvatarCallbackRequest.FileSize = fileSize;
            // Windows editor and player give 0, Android gives 1 and iPhone gives 2. Every other
            // platform, including the macOS editor, falls to 4, and no case here produces 3.
            byte sourceType = Application.platform switch
            {
                RuntimePlatform.WindowsEditor => 0,
                RuntimePlatform.WindowsPlayer => 0,
                RuntimePlatform.Android => 1,
                RuntimePlatform.IPhonePlayer => 2,
                _ => 4,
            };
            // For example, on Android sourceType is 1, so the stored string is "1".
            GetPersonalAvatarCallbackRequest.FileSourcePlatform = $"{sourceType}";
            return GetPersonalAvatarCallbackRequest;
        }

        /// <summary>
        /// 清理通知系统上传文件成功请求。
        /// </summary>
        public override void Clear()
        {
            // Every property that Create sets is reset here; a property added to Create needs a
            // matching reset.
            UserId = null;
            Flag = 0;
            FileName = null;
            FileExtension = null;
            FileSize = 0;
            FileSourcePlatform = null;
        }
    }
}
