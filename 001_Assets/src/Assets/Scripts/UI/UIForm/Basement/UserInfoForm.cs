/*
 * Lets the user change their avatar, nickname and sex, and saves the result locally and, when the
 * network is reachable, on the server. On open it takes the current avatar sprite from userData
 * and reads the stored user details into m_LocalUserDetailInfo. It also requests OSS upload
 * credentials. Choosing a preset avatar while online uploads its PNG through a presigned URL, and
 * m_ModifyUserIcon is set only on HTTP 200. Confirm writes the edits locally, then either goes
 * offline-overwrite-and-close, or sends an avatar callback request followed by a modify-info
 * request, or sends the modify-info request alone. The four event subscriptions made in OnOpen are
 * removed in OnClose, and all edit state is reset there.
 */
using DG.Tweening;
using GameFramework.Localization;
using GameFramework.Event;
using System;
using UnityEngine;
using UnityEngine.UI;
using Aliyun.OSS;
using Aliyun.OSS.Model;
using System.IO;

namespace GameMain
{
    /// <summary>
    /// 用户信息界面.
    /// </summary>
    public class UserInfoForm : UGuiForm
    {
        //数据类

        // ——————————————— 用户信息单例数据类 ———————————————

        /// <summary>
        /// 本地用户详细信息.
        /// </summary>
        private UserDetailInfo m_LocalUserDetailInfo;

        /// <summary>
        /// Oss相关信息.
        /// </summary>
        private OssRelatedInfo m_OssRelatedInfo;

        /// <summary>
        /// 用户头像.
        /// </summary>
        private Sprite m_UserIconSprite = null;


        //UI组件
        // ——————————————— 用户信息面板 ———————————————

        /// <summary>
        /// 关闭界面按钮.
        /// </summary>
        [SerializeField]
        private Button m_CloseButton = null;

        /// <summary>
        /// 修改用户头像按钮.
        /// </summary>
        [Space(5), SerializeField]
        private Button m_ModifyUserIconButton = null;

        /// <summary>
        /// 用户头像图片.
        /// </summary>
        [SerializeField]
        private Image m_UserIconImage = null;

        /// <summary>
        /// 图片名称.
        /// </summary>
        private string m_PhotoName = null;

        /// <summary>
        /// 图片字节数组.
        /// </summary>
        private byte[] m_PhotoBytes = null;

        /// <summary>
        /// 是否修改用户头像.
        /// </summary>
        private bool m_ModifyUserIcon = false;


        /// <summary>
        /// 用户昵称输入框.
        /// </summary>
        [SerializeField]
        private InputField m_NicknameInputField = null;

        /// <summary>
        /// 用户昵称.
        /// </summary>
        private string m_Nickname = null;


        /// <summary>
        /// 选择性别按钮.
        /// </summary>
        [SerializeField]
        private Button m_ModifyUserSexButton = null;

        /// <summary>
        /// 用户性别文本.
        /// </summary>
        [SerializeField]
        private Text m_SexText = null;

        /// <summary>
        /// 提示信息背景图.
        /// </summary>
        [SerializeField]
        private Image m_PromptImage = null;

        /// <summary>
        /// 提示信息文本.
        /// </summary>
        [SerializeField]
        private Text m_TipsText = null;

        /// <summary>
        /// 文本淡入淡出效果控件.
        /// </summary>
        private Tween m_TextTween = null;


        /// <summary>
        /// 取消按钮
        /// </summary>
        [SerializeField]
        private Button m_CancelButton = null;

        /// <summary>
        /// 确定按钮.
        /// </summary>
        [SerializeField]
        private Button m_ConfirmButton = null;

        /// <summary>
        /// 选择用户头像面板.
        /// </summary>
        [Space(5), SerializeField]
        private RectTransform m_ModifyUserIconPanel = null;

        /// <summary>
        /// 选择用户头像面板关闭按钮.
        /// </summary>
        [SerializeField]
        private Button m_CloseModifyUserIconPanelButton = null;

        /// <summary>
        /// 用户头像Toggle组件组.
        /// </summary>
        [SerializeField]
        private ToggleGroup m_UserIconToggleGroup;


        /// <summary>
        /// 让用户点击以选择预设的头像图片.
        /// </summary>
        private Toggle[] m_Toggles = null;

        /// <summary>
        /// 确认选择用户头像按钮.
        /// </summary>
        [SerializeField]
        private Button m_ConfirmModifyUserIconButton = null;

        /// <summary>
        /// 选择性别面板.
        /// </summary>
        [Space(5), SerializeField]
        private RectTransform m_ModifyUserSexPanel = null;

        /// <summary>
        /// 选择性别面板（男/女）关闭按钮.
        /// </summary>
        [SerializeField]
        private Button m_CloseModifyUserSexPanelButton = null;

        /// <summary>
        /// 男性选项按钮.
        /// </summary>
        [SerializeField]
        private Toggle m_MaleToggle = null;

        /// <summary>
        /// 女性选项按钮.
        /// </summary>
        [SerializeField]
        private Toggle m_FemaleToggle = null;

        /// <summary>
        /// 界面打开时初始化信息.
        /// </summary>
        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            // The cast gives null for any non-Sprite userData. This sprite is shown first and is
            // also the fallback when no preset toggle is on.
            m_UserIconSprite = userData as Sprite;

            // Reads the stored user details, resets both sub-panels, rebinds every button, and
            // sends the OSS credentials request whose answer arrives later through
            // OnGetOssRelatedInfoResponse.
            InitUserInfoForm();

            //注册事件
            //修改用户信息
            GameEntry.Event.Subscribe(ModifyUserInfoResponse.EventId, OnModifyUserInfoResponse);
            //阿里云OSS对象存储相关数据响应事件
            GameEntry.Event.Subscribe(GetOssRelatedInfoResponse.EventId, OnGetOssRelatedInfoResponse);
            //获取个人头像回调
            GameEntry.Event.Subscribe(GetPersonalAvatarCallbackResponse.EventId, OnGetPersonalAvatarCallbackResponse);
            //获取用户详细信息
            GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, OnGetUserDetailInfoResponse);
        }

        /// <summary>
        /// 界面关闭时执行一系列方法.
        /// </summary>
        /// <param name="isShutdown">是否是关闭游戏框架触发.</param>
        /// <param name="userData">用户自定义数据.</param>
        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            //取消订阅
            //修改用户信息
            GameEntry.Event.Unsubscribe(ModifyUserInfoResponse.EventId, OnModifyUserInfoResponse);
            //阿里云OSS对象存储相关数据响应事件
            GameEntry.Event.Unsubscribe(GetOssRelatedInfoResponse.EventId, OnGetOssRelatedInfoResponse);
            //获取个人头像回调
            GameEntry.Event.Unsubscribe(GetPersonalAvatarCallbackResponse.EventId, OnGetPersonalAvatarCallbackResponse);
            //获取用户详细信息
            GameEntry.Event.Unsubscribe(GetUserDetailInfoResponse.EventId, OnGetUserDetailInfoResponse);

            // Clears everything gathered during this session so the next OnOpen starts fresh.
            // Killing the tween stops a prompt fade from still running on a closed form.
            m_LocalUserDetailInfo = default(UserDetailInfo);
            m_OssRelatedInfo = default(OssRelatedInfo);
            m_UserIconSprite = null;
            m_ModifyUserIcon = false;
            m_PhotoName = m_Nickname = null;
            m_PhotoBytes = null;
            m_TextTween?.Kill();
            m_TextTween = null;
        }

        /// <summary>
        /// 修改用户信息的网络反馈.
        /// </summary>
        private void OnModifyUserInfoResponse(object sender, GameEventArgs e)
        {
            ModifyUserInfoResponse response = e as ModifyUserInfoResponse;
            if (null == response)
            {
                return;
            }

            Debug.Log(string.Format("修改用户信息的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}. {4:HH:mm:ss}", response.status, response.tips, response.data, response.uploadTimes, DateTime.Now));

            // Status 1 is treated as success.
            if (response.status == 1)
            {
                // If the avatar was uploaded and its callback succeeded, the server details are
                // fetched before closing. Otherwise the local copy is written back and the form
                // closes at once.
                if (m_ModifyUserIcon)
                {
                    // The answer is handled by OnGetUserDetailInfoResponse, which does the final
                    // overwrite and close.
                    GetUserDetailInfoRequest request = GetUserDetailInfoRequest.Create();
                    GameEntry.Http.AddWebRequest(request);
                }
                else
                {
                    Debug.Log("在线状态下未修改用户头像时, 覆写本地用户详细信息! uid=" + m_LocalUserDetailInfo.uid + ", photoName=" + m_LocalUserDetailInfo.photoName);
                    GameEntry.ExternalData.OverWriteUserDetailInfo(m_LocalUserDetailInfo);

                    Close(true, 0.3f);
                }
            }
            else
            {
                // Kills any running fade first so two prompts do not animate the same text. Then
                // it shows the server's tips message with 2f.
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, response.tips, 2f);
            }
        }

        private void OnGetOssRelatedInfoResponse(object sender, GameEventArgs e)
        {
            GetOssRelatedInfoResponse response = e as GetOssRelatedInfoResponse;
            if (null == response)
            {
                return;
            }

            OssRelatedInfo ossRelatedInfo = response.data;
            Debug.Log(string.Format("获取用于上传到OSS的相关数据的网络反馈! status: {0}, tips: {1}, uploadTimes: {2}. {3:HH:mm:ss}", response.status, response.tips, response.uploadTimes, DateTime.Now));
            Debug.Log("kid: " + ossRelatedInfo.kid +
                ", expire: " + ossRelatedInfo.expire + ", bname: " + ossRelatedInfo.bname + ", oname: " + ossRelatedInfo.oname +
                ", epoint: " + ossRelatedInfo.epoint + ", callback: " + ossRelatedInfo.callback);
            // PutObjectToAliyun skips uploading while epoint, kid or ksecret is empty, so avatar
            // uploads only work after this response has been stored.
            m_OssRelatedInfo = ossRelatedInfo;
        }

        private void OnGetPersonalAvatarCallbackResponse(object sender, GameEventArgs e)
        {
            GetPersonalAvatarCallbackResponse response = e as GetPersonalAvatarCallbackResponse;
            if (null == response)
            {
                return;
            }

            Debug.Log(string.Format("获取个人头像回调的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}. {4:HH:mm:ss}", response.status, response.tips, response.data, response.uploadTimes, DateTime.Now));

            // The avatar flag now follows the callback status. The modify-info request is sent in
            // either case, so the nickname and sex are still submitted when the callback fails.
            m_ModifyUserIcon = response.status == 1;
            AddModifyUserInfoWebRequest();
        }

        private void OnGetUserDetailInfoResponse(object sender, GameEventArgs e)
        {
            GetUserDetailInfoResponse response = e as GetUserDetailInfoResponse;

            Debug.Log(string.Format("获取用户详细信息的网络反馈状态: {0}, 提示信息: {1}, 上传时间: {2}", response.status, response.tips, response.uploadTimes));

            // Both branches write m_LocalUserDetailInfo back through OverWriteUserDetailInfo and
            // close. The status only changes what is logged, so the local edits stand even when
            // the server lookup fails.
            if (response.status == 1)
            {
                Debug.Log("在线状态下修改用户头像后, 覆写本地用户详细信息! uid=" + m_LocalUserDetailInfo.uid + ", photoName=" + m_LocalUserDetailInfo.photoName);

                GameEntry.ExternalData.OverWriteUserDetailInfo(m_LocalUserDetailInfo);

                Close(true, 0.3f);
            }
            else
            {
                //未从服务端请求到用户详细信息时, 就用离线状态下更新的昵称和性别填充! 这样能保证用户看起来好像修改成功了一样~
                GameEntry.ExternalData.OverWriteUserDetailInfo(m_LocalUserDetailInfo);

                Close(true, 0.3f);
            }
        }

        /// <summary>
        /// 初始化用户信息界面.
        /// </summary>
        private void InitUserInfoForm()
        {
            // All edits go to this field, and they reach storage only through
            // OverWriteUserDetailInfo.
            m_LocalUserDetailInfo = GameEntry.ExternalData.UserDetailInfo;

            InitModifyUserIconPanel();
            // Must run after m_LocalUserDetailInfo is loaded, because it fills the nickname field
            // and sex toggles from it.
            InitModifyUserSexPanel();

            // Each binding removes old listeners first so that reopening the form never stacks
            // duplicate handlers on the same button.
            m_CloseButton.onClick.RemoveAllListeners();
            m_CloseButton.onClick.AddListener(OnCloseButtonClickEvent);

            m_ModifyUserIconButton.onClick.RemoveAllListeners();
            m_ModifyUserIconButton.onClick.AddListener(OnModifyUserIconButtonClickEvent);

            // Called for every typed character. Returning '\0' drops that character.
            m_NicknameInputField.onValidateInput = OnNickNameInputFieldValidateInput;
            //监听输入框文本更改事件.
            m_NicknameInputField.onEndEdit.RemoveAllListeners();
            m_NicknameInputField.onEndEdit.AddListener(OnNickNameInputFieldEndEdit);

            m_ModifyUserSexButton.onClick.RemoveAllListeners();
            m_ModifyUserSexButton.onClick.AddListener(OnSexButtonClickEvent);

            m_CancelButton.onClick.RemoveAllListeners();
            m_CancelButton.onClick.AddListener(OnCancelButtonClickEvent);

            m_ConfirmButton.onClick.RemoveAllListeners();
            m_ConfirmButton.onClick.AddListener(OnConfirmButtonClickEvent);

            // Hides any prompt left from a previous session.
            m_TextTween?.Kill();
            m_TextTween = null;
            m_PromptImage.gameObject.SetActive(false);
            m_TipsText.text = null;
        }

        /// <summary>
        /// 初始化修改用户头像面板.
        /// </summary>
        private void InitModifyUserIconPanel()
        {
            // Starts with no pending avatar change. Resetting m_PhotoName to null makes the first
            // chosen sprite always differ from it in PutObjectToAliyun.
            m_ModifyUserIcon = false;
            m_ModifyUserIconPanel.gameObject.SetActive(false);

            m_UserIconImage.overrideSprite = m_UserIconSprite;
            m_PhotoName = null;

            m_Toggles = m_UserIconToggleGroup.GetComponentsInChildren<Toggle>();
            // Preselects the first preset. This needs at least one Toggle under the group,
            // otherwise index 0 throws.
            m_Toggles[0].isOn = true;

            m_CloseModifyUserIconPanelButton.onClick.RemoveAllListeners();
            m_CloseModifyUserIconPanelButton.onClick.AddListener(OnCloseModifyUserIconPanelButtonClickEvent);

            m_ConfirmModifyUserIconButton.onClick.RemoveAllListeners();
            m_ConfirmModifyUserIconButton.onClick.AddListener(OnConfirmModifyUserIconButtonClickEvent);

            // Fresh credentials are requested on every open. They are stored by
            // OnGetOssRelatedInfoResponse.
            GetOssRelatedInfoRequest request = GetOssRelatedInfoRequest.Create();
            GameEntry.Http.AddWebRequest(request);
        }

        /// <summary>
        /// 让Toggle组件的精灵图在用户选中时被获取到.
        /// </summary>
        private bool ToggleOnSprite(out Sprite sprite)
        {
            sprite = null;
            // Returns the first toggle that is on, taking the sprite from its target graphic,
            // which must be an Image. If none is on, it returns false and sprite stays null.
            for (int i = 0; i < m_Toggles.Length; i++)
            {
                if (m_Toggles[i].isOn)
                {
                    Image co_Image = m_Toggles[i].targetGraphic as Image;
                    sprite = co_Image.sprite;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 上传文件到阿里云OSS（对象存储）.
        /// </summary>
        private void PutObjectToAliyun()
        {
            // Uploads whatever the avatar image currently shows. Every early return leaves
            // m_ModifyUserIcon unchanged.
            Sprite sprite = m_UserIconImage.overrideSprite;
            if (sprite == null)
            {
                Debug.LogWarning(string.Format("头像文件为空值! {0:HH:mm:ss}", DateTime.Now));
                return;
            }
            else if (sprite.name == m_PhotoName)
            {
                Debug.Log(string.Format("头像保持原状, 不需要上传到阿里云! {0:HH:mm:ss}", DateTime.Now));
                return;
            }
            else if (string.IsNullOrEmpty(m_OssRelatedInfo.epoint) ||
                string.IsNullOrEmpty(m_OssRelatedInfo.kid) ||
                string.IsNullOrEmpty(m_OssRelatedInfo.ksecret))
            {
                Debug.LogWarning(string.Format("用于上传到OSS的相关数据不存在! {0:HH:mm:ss}", DateTime.Now));
                return;
            }

            // The name is recorded before the upload, so confirming the same sprite again is
            // skipped even if this upload fails.
            m_PhotoName = sprite.name;

            m_PhotoBytes = GetTextureBytes(sprite.texture);

            // For example, an oname of "a" and a sprite named "b" give the key "a/b.png".
            string key = m_OssRelatedInfo.oname + "/" + m_PhotoName + ".png";

            // ktoken is passed as the security token together with the key id and secret.
            OssClient client = new OssClient(m_OssRelatedInfo.epoint, m_OssRelatedInfo.kid, m_OssRelatedInfo.ksecret, m_OssRelatedInfo.ktoken);
            // The signed PUT URL expires 15 minutes after the local clock time.
            var generatePresignedUriRequest = new GeneratePresignedUriRequest(m_OssRelatedInfo.bname, key, SignHttpMethod.Put)
            {
                Expiration = DateTime.Now.AddMinutes(15)
            };

            var url = client.GeneratePresignedUri(generatePresignedUriRequest);

            PutObjectResult result = null;
            try
            {
                using (var requestContent = new MemoryStream(m_PhotoBytes))
                {
                    // PutObject with a URL and a stream uploads synchronously, so the calling
                    // frame waits until the upload ends.
                    result = client.PutObject(url, requestContent);
                }

                Debug.Log("Put object " + key + " succeeded.");
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("Put object {0} failed. \n{1}", key, ex));
            }

            Debug.Log(string.Format("Put object result {0}.", result?.HttpStatusCode));
            // An exception leaves result null, so the flag becomes false. Only an exact status of
            // 200 counts as success.
            if (result == null || (int)result.HttpStatusCode != 200)
            {
                m_ModifyUserIcon = false;
            }
            else
            {
                m_ModifyUserIcon = true;
            }
        }

        /// <summary>
        /// 获取资源的字节数组.
        /// </summary>
        /// <returns></returns>
        private byte[] GetTextureBytes(Texture2D texture2D)
        {
            // Copies the pixels into a new RGBA32 texture so EncodeToPNG works whatever the source
            // format is. GetPixels32 requires the source texture to be readable.
            Texture2D tempTexture2D = new Texture2D(texture2D.width, texture2D.height, TextureFormat.RGBA32, false);
            Color32[] pixels = texture2D.GetPixels32();
            tempTexture2D.SetPixels32(pixels);

            return tempTexture2D.EncodeToPNG();
        }

        /// <summary>
        /// 初始化修改用户性别面板.
        /// </summary>
        private void InitModifyUserSexPanel()
        {
            // With no stored nickname, the field is emptied and the placeholder shows a localized
            // hint. Confirm then refuses to save until a nickname is entered.
            if (string.IsNullOrEmpty(m_LocalUserDetailInfo.nname))
            {
                m_NicknameInputField.text = m_Nickname = null;
                if (m_NicknameInputField.placeholder != null)
                {
                    m_NicknameInputField.placeholder.GetComponent<Text>().text = GameEntry.Localization.GetString("11020");
                }
            }
            else
            {
                m_NicknameInputField.text = m_Nickname = m_LocalUserDetailInfo.nname;
            }

            // Only sex value 2 selects female. Any other value, including 0, shows male. On save,
            // 641 writes 1 for male and 2 for female.
            m_MaleToggle.isOn = m_LocalUserDetailInfo.sex == 2 ? false : true;
            m_FemaleToggle.isOn = !m_MaleToggle.isOn;
            m_SexText.text = m_MaleToggle.isOn ? GameEntry.Localization.GetString("11008") : GameEntry.Localization.GetString("11009");

            // The panel starts hidden, and its toggles are rebound so that switching one on
            // updates m_SexText.
            m_ModifyUserSexPanel.gameObject.SetActive(false);
            m_CloseModifyUserSexPanelButton.onClick.RemoveAllListeners();
            m_CloseModifyUserSexPanelButton.onClick.AddListener(OnCloseModifyUserSexPanelButtonClickEvent);

            m_MaleToggle.onValueChanged.RemoveAllListeners();
            m_MaleToggle.onValueChanged.AddListener(OnMaleToggleValueChanged);
            m_FemaleToggle.onValueChanged.RemoveAllListeners();
            m_FemaleToggle.onValueChanged.AddListener(OnFemaleToggleValueChanged);
        }

        /// <summary>
        /// 按下关闭界面按钮时.
        /// </summary>
        private void OnCloseButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// 按下修改用户头像按钮时.
        /// </summary>
        private void OnModifyUserIconButtonClickEvent()
        {
            m_ModifyUserIconPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// 按下关闭修改用户头像面板按钮时.
        /// </summary>
        private void OnCloseModifyUserIconPanelButtonClickEvent()
        {
            // Cancelling the picker resets it to the first preset, so the next opening starts from
            // there.
            m_Toggles[0].isOn = true;
            m_ModifyUserIconPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// 按下确认修改用户头像按钮时.
        /// </summary>
        private void OnConfirmModifyUserIconButtonClickEvent()
        {
            // If no toggle is on, the avatar falls back to the sprite passed in on open.
            m_UserIconImage.overrideSprite = ToggleOnSprite(out Sprite sprite) ? sprite : m_UserIconSprite;

            m_Toggles[0].isOn = true;
            m_ModifyUserIconPanel.gameObject.SetActive(false);
            // Offline, the chosen avatar is still shown and is saved to disk on Confirm, but it is
            // not uploaded.
            if (GameEntry.Http.NetworkReachable)
            {
                PutObjectToAliyun();
            }
        }

        /// <summary>
        /// 限制选取到用户昵称.
        /// 用户昵称支持数字、字母、下划线.
        /// 简体中文和繁体中文版本的最多6个字符, 其他版本的最多12个字符.
        /// </summary>
        /// <param name="text">文本字符串.</param>
        /// <param name="charIndex">字符索引.</param>
        /// <param name="addedChar">增加的字符.</param>
        /// <returns></returns>
        private char OnNickNameInputFieldValidateInput(string text, int charIndex, char addedChar)
        {
            bool isLetterOrDigit = char.IsLetterOrDigit(addedChar);
            bool isUnderscore = addedChar == '_';

            // The length check uses the text before the new character. For example, in Chinese
            // with "abcdef" (6 characters), adding 'g' gives 6 >= 6, so '\0' is returned and the
            // character is rejected. In other languages a 13th character is refused.
            // char.IsLetterOrDigit also accepts non-Latin letters such as CJK characters.
            int textLength = GameEntry.Localization.Language == Language.ChineseSimplified
                || GameEntry.Localization.Language == Language.ChineseTraditional ? 6 : 12;
            if (text.Length >= textLength)
            {
                return '\0';
            }

            if (!isLetterOrDigit && !isUnderscore)
            {
                return '\0';
            }

            return addedChar;
        }

        /// <summary>
        /// 在文本框输入用户昵称时.
        /// </summary>
        private void OnNickNameInputFieldEndEdit(string value)
        {
            // m_Nickname changes only when editing ends, and Confirm reads this value, not the
            // live field text.
            m_Nickname = value;
        }

        /// <summary>
        /// 按下修改用户性别按钮时.
        /// </summary>
        private void OnSexButtonClickEvent()
        {
            m_ModifyUserSexPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// 按下关闭修改用户性别面板按钮时.
        /// </summary>
        private void OnCloseModifyUserSexPanelButtonClickEvent()
        {
            m_ModifyUserSexPanel.gameObject.SetActive(false);
        }
        private void OnMaleToggleValueChanged(bool isOn)
        {
            // Only the toggle being switched on updates the text, so the matching off event from
            // the other toggle changes nothing.
            if (isOn)
            {
                m_SexText.text = GameEntry.Localization.GetString("11008");
            }
        }
        private void OnFemaleToggleValueChanged(bool isOn)
        {
            if (isOn)
            {
                m_SexText.text = GameEntry.Localization.GetString("11009");
            }
        }

        /// <summary>
        /// 按下取消按钮时.
        /// </summary>
        private void OnCancelButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        /// <summary>
        /// 按下确定按钮时.
        /// </summary>
        private void OnConfirmButtonClickEvent()
        {
            // An empty nickname blocks saving and shows the same localized hint as the
            // placeholder.
            if (string.IsNullOrEmpty(m_Nickname))
            {
                m_TextTween?.Kill();
                m_TextTween = DOTweenUtility.TextFadeOutDOTweenTo(m_TipsText, m_PromptImage, GameEntry.Localization.GetString("11020"), 2f);
                return;
            }

            Sprite sprite = m_UserIconImage.overrideSprite;

            //离线状态下保存到本地目录
            m_LocalUserDetailInfo.nname = m_Nickname;
            m_LocalUserDetailInfo.sex = m_MaleToggle.isOn ? 1 : 2;
            // Writes the avatar PNG to persistentDataPath/uid/name.png. File.WriteAllBytes throws
            // if that uid directory does not exist.
            if (!string.IsNullOrEmpty(sprite.name))
            {
                byte[] bytes = GetTextureBytes(sprite.texture);
                File.WriteAllBytes(string.Format("{0}/{1}/{2}", Application.persistentDataPath, m_LocalUserDetailInfo.uid, sprite.name + ".png"), bytes);
                m_PhotoName = sprite.name;
                m_LocalUserDetailInfo.photoName = m_PhotoName;
            }

            // Analytics run before any network or overwrite step. Its exceptions are caught inside
            // the method, so a failure there does not stop the save.
            TalkingDataUpdateProfile();

            if (GameEntry.Http.NetworkReachable)
            {
                // m_ModifyUserIcon is true only after a successful upload. In that case the avatar
                // callback goes first, and its handler then sends the modify-info request.
                if (m_ModifyUserIcon)
                {
                    AddGetGetPersonalAvatarCallbackWebRequest();
                }
                else
                {
                    AddModifyUserInfoWebRequest();
                }
            }
            else
            {
                Debug.Log("离线状态下覆写本地用户详细信息!uid=" + m_LocalUserDetailInfo.uid + ", photoName=" + m_LocalUserDetailInfo.photoName);

                GameEntry.ExternalData.OverWriteUserDetailInfo(m_LocalUserDetailInfo);

                Close(true, 0.3f);
            }
        }

        private void AddGetGetPersonalAvatarCallbackWebRequest()
        {
            GetPersonalAvatarCallbackRequest request = GetPersonalAvatarCallbackRequest.Create(
                m_LocalUserDetailInfo.uid, 1, m_PhotoName, "png", m_PhotoBytes.Length);
            GameEntry.Http.AddWebRequest(request);
        }

        private void AddModifyUserInfoWebRequest()
        {
            // Reapplies the current nickname and sex, then sends them along with the unchanged uid
            // and address.
            m_LocalUserDetailInfo.nname = m_Nickname;
            m_LocalUserDetailInfo.sex = m_MaleToggle.isOn ? 1 : 2;

            ModifyUserInfoRequest request = ModifyUserInfoRequest.Create(m_LocalUserDetailInfo.uid, m_LocalUserDetailInfo.nname, m_LocalUserDetailInfo.sex, m_LocalUserDetailInfo.address);
            GameEntry.Http.AddWebRequest(request);
        }

        /// <summary>
        /// 更新用户账号信息的行为.
        /// </summary>
        private void TalkingDataUpdateProfile()
        {
            // Any exception from the analytics SDK is logged rather than thrown.
            try
            {
                //更新账户个人资料
                TalkingDataProfile talkingDataProfile = TalkingDataProfile.CreateProfile();
                talkingDataProfile.SetName(m_Nickname);
                TalkingDataGender gender = m_MaleToggle.isOn ? TalkingDataGender.MALE : TalkingDataGender.FEMALE;
                talkingDataProfile.SetGender(gender);
                TalkingDataSDK.OnProfileUpdate(talkingDataProfile);

                Debug.Log(string.Format("TalkingData SDK记录更新账户属性行为完成! {0:HH:mm:ss:fff}", DateTime.Now));
            }
            catch (Exception ex) //发生异常
            {
                Debug.LogError(string.Format("TalkingData SDK记录更新账户属性行为失败!{0}", ex));
            }
        }
    }
}
