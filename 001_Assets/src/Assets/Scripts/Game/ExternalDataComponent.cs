/*
 * Keeps per-user and device data as files under Application.persistentDataPath and syncs the user
 * profile with a server. SyncUserDetailInfo loads the local profile, sets HTTP headers and queues
 * requests for upload credentials and the server profile. The two event handlers take those
 * responses: the first stores the credentials, the second either pushes the newer local profile
 * and avatar or overwrites the local file with the server copy. Other members load and save the
 * control layout, firmware info, dance-step lists and binary dance-step files, and copy AI model
 * files out of streaming assets before native init. A three-second poll of network reachability
 * refreshes the device location, and most loaders log and fall back to defaults or null on missing
 * or malformed files.
 */
using Aliyun.OSS;
using Aliyun.OSS.Model;
using GameFramework;
using GameFramework.Event;
using GameFramework.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityGameFramework.Runtime;
using LitJson;
using Random = UnityEngine.Random;
using Application = UnityEngine.Application;
using com.zalbevia.f09.ai;

namespace GameMain
{
    /// <summary>
    /// Initialize has to run before SyncUserDetailInfo, because the responses that sync triggers
    /// reach this component only through the handlers it subscribes.
    /// </summary>
    public class ExternalDataComponent : GameFrameworkComponent
    {
        /// <summary>
        /// Endpoint, key and bucket fields from the last OSS info response; PutObjectToAliyun reads
        /// them and refuses to upload while endpoint, key id or secret is empty.
        /// </summary>
        private OssRelatedInfo m_OssRelatedInfo;
        /// <summary>
        /// Result of the latest PutObjectToAliyun call; it is reset to false at the start of each
        /// call and read right after the call returns.
        /// </summary>
        private bool m_PutObjectSucceeded;
        /// <summary>
        /// Set by the first OverWriteAIModuleMNNFiles call, so model copying and native init run
        /// once for this component.
        /// </summary>
        private bool m_InitAIModule;
        /// <summary>
        /// Last seen network reachability; it starts false, so a location fetch fires on the first
        /// poll that sees the network up and again after each offline-to-online change.
        /// </summary>
        private bool m_Online;
        /// <summary>
        /// Handle of the running location coroutine, kept so that a new fetch can stop the previous
        /// one first.
        /// </summary>
        private Coroutine m_GetDeviceLocationCoroutine;

        public void Initialize()
        {
            GameEntry.Event.Subscribe(GetOssRelatedInfoResponse.EventId, OnGetOssRelatedInfoResponse);
            GameEntry.Event.Subscribe(GetUserDetailInfoResponse.EventId, OnGetUserDetailInfoResponse);

            // Polls every 3 seconds, starting at once; GetDeviceLongitudeAndLatitude itself acts
            // only when reachability changes.
            InvokeRepeating(nameof(GetDeviceLongitudeAndLatitude), 0, 3);
        }

        public void Shutdown()
        {
            GameEntry.Event.Unsubscribe(GetOssRelatedInfoResponse.EventId, OnGetOssRelatedInfoResponse);
            GameEntry.Event.Unsubscribe(GetUserDetailInfoResponse.EventId, OnGetUserDetailInfoResponse);
        }

        /// <summary>
        /// Profile read from disk by LoadUserDetailInfo or set by OverWriteUserDetailInfo; its uid
        /// picks the per-user folder that settings and dance-step files are read from and written
        /// to.
        /// </summary>
        public UserDetailInfo UserDetailInfo { get; private set; }

        /// <summary>
        /// Decides which side of a profile sync wins: after the guards, a local file written later
        /// than the server's modifiedTime sends local data up, and otherwise the server data
        /// replaces the local profile. The local profile compared here is the one
        /// LoadUserDetailInfo loaded during SyncUserDetailInfo.
        /// </summary>
        private void OnGetUserDetailInfoResponse(object sender, GameEventArgs e)
        {
            // Responses are dropped while a login, menu or user-info form is loaded (see
            // ValidUIForm).
            if (!ValidUIForm())
            {
                return;
            }
            GetUserDetailInfoResponse response = e as GetUserDetailInfoResponse;
            UserDetailInfo serverUserDetailInfo = response.data;

            Debug.Log($"用户信息: 获取用户详细信息的网络反馈! status: {response.status}, tips: {response.tips}, modifiedTime: {response.data.modifiedTime}");
            Debug.Log($"用户信息: userId: {serverUserDetailInfo.uid}, nickName: {serverUserDetailInfo.nname}, " +
                $"photoFullName: {serverUserDetailInfo.photoFullName}, avatar: {serverUserDetailInfo.avatar}");
            

            // Only status 1 is handled; any other status leaves local data unchanged.
            if (response.status != 1)
            {
                return;
            }
            // uid, photo path and nickname must all be present; a server record without one of
            // them is never written over local data.
            if (string.IsNullOrEmpty(serverUserDetailInfo.uid) || string.IsNullOrEmpty(serverUserDetailInfo.photoFullName) || string.IsNullOrEmpty(serverUserDetailInfo.nname))
            {
                return;
            }

            // The folder is named by the server uid, so without a local file for that user no sync
            // happens in either direction.
            FileInfo myUserDetailInfoFile = new FileInfo($"{Application.persistentDataPath}/{serverUserDetailInfo.uid}/UserDetailInfo.json");
            if (!myUserDetailInfoFile.Exists)
            {
                Debug.LogWarning("用户信息: 找不到用户文件夹，不能进行数据同步!");
                return;
            }
            // "NullValue" is the placeholder that the settings store returns or holds when there
            // is no session.
            string localSessid = GameEntry.Setting.GetString("LoginSessid");
            if (string.IsNullOrEmpty(localSessid) || localSessid.Equals("NullValue"))
            {
                Debug.LogWarning("用户信息: 无法获取到本地保存的登录信息!");
                return;
            }
            string[] photoPathSplits = serverUserDetailInfo.photoFullName.Split("/".ToCharArray());
            int lastIndex = photoPathSplits.Length - 1;
            string photoFileFullName = photoPathSplits[lastIndex] ?? "";
            // The photo name is the last path segment with every ".png" removed, e.g.
            // "img/u1/abc.png" gives "abc", which makes it comparable with the local photoName.
            serverUserDetailInfo.photoName = photoFileFullName.Replace(".png", null);

            UserDetailInfo myUserDetailInfo = this.UserDetailInfo;
            // When uid, nickname, sex and photo name all match, there is nothing to sync; address
            // is not part of this comparison.
            if (myUserDetailInfo.uid == serverUserDetailInfo.uid &&
                myUserDetailInfo.nname == serverUserDetailInfo.nname &&
                myUserDetailInfo.sex == serverUserDetailInfo.sex &&
                myUserDetailInfo.photoName == serverUserDetailInfo.photoName)
            {
                return;
            }
            long serverModifiedTime = serverUserDetailInfo.modifiedTime;
            // The local time is the file's last write time in Unix milliseconds; e.g. a file
            // written at 1,000,500 ms against a server value of 1,000,000 ms takes the local
            // branch, while a tie takes the server branch.
            long myModifiedTime = new DateTimeOffset(myUserDetailInfoFile.LastWriteTime).ToUnixTimeMilliseconds();
            if (myModifiedTime > serverModifiedTime)
            {
                // Local data is newer, so name, sex and address are pushed to the server.
                ModifyUserInfoRequest modifyUserInfoRequest = ModifyUserInfoRequest.Create(myUserDetailInfo.uid, myUserDetailInfo.nname, myUserDetailInfo.sex, myUserDetailInfo.address);
                GameEntry.Http.AddWebRequest(modifyUserInfoRequest);
                Debug.Log($"用户信息: 本地用户详细信息是最新数据时, 本地头像名称: {myUserDetailInfo.photoName}, 服务器的头像名称: {serverUserDetailInfo.photoName}");
                // The avatar goes up only when the photo names differ and the png for the local
                // photoName exists in the uid folder.
                if (myUserDetailInfo.photoName != serverUserDetailInfo.photoName)
                {
                    string takePhotoFullFileName = $"{Application.persistentDataPath}/{myUserDetailInfo.uid}/{myUserDetailInfo.photoName}.png";
                    if (File.Exists(takePhotoFullFileName))
                    {
                        Debug.Log("用户信息: 本地是最新数据是最新数据时, 上传本地头像数据到服务器!");
                        byte[] bytes;
                        using (FileStream fs = new FileStream(takePhotoFullFileName, FileMode.Open, FileAccess.Read))
                        {
                            bytes = new byte[fs.Length];
                            // The whole file is read into a buffer sized from the stream length.
                            fs.Read(bytes, 0, bytes.Length);
                        }
                        // The upload blocks until it finishes and sets m_PutObjectSucceeded, so
                        // the flag read next belongs to this upload; the avatar callback is sent
                        // only after a successful upload.
                        PutObjectToAliyun(myUserDetailInfo.photoName, bytes);
                        if (m_PutObjectSucceeded)
                        {
                            AddGetGetPersonalAvatarCallbackWebRequest(myUserDetailInfo, bytes);
                        }
                    }
                }
            }
            else
            {
                // The server copy is the same age or newer, so it replaces both the in-memory
                // profile and the local json.
                OverWriteUserDetailInfo(serverUserDetailInfo);
                Debug.Log("用户信息: 服务器用户详细信息是最新数据，使用服务器数据覆盖本地数据!");
            }
        }

        /// <summary>
        /// Stores the upload credentials used by later avatar uploads; like the profile handler, it
        /// ignores responses while a login, menu or user-info form is loaded.
        /// </summary>
        private void OnGetOssRelatedInfoResponse(object sender, GameEventArgs e)
        {
            if (!ValidUIForm())
            {
                return;
            }
            GetOssRelatedInfoResponse response = e as GetOssRelatedInfoResponse;

            OssRelatedInfo data = response.data;
            m_OssRelatedInfo = data;
        }

        /// <summary>
        /// Returns false as soon as any loaded form's logic is a LoginForm, MenuForm or
        /// UserInfoForm, and true otherwise, including when no forms are loaded or the list is
        /// null.
        /// </summary>
        private bool ValidUIForm()
        {
            UIForm[] uiForms = GameEntry.UI.GetAllLoadedUIForms();
            for (int i = 0; uiForms != null && i < uiForms.Length; i++)
            {
                if (uiForms[i].Logic is LoginForm || uiForms[i].Logic is MenuForm || uiForms[i].Logic is UserInfoForm)
                {
                    return false;
                }
            }
            return true;
        }

        private void AddGetGetPersonalAvatarCallbackWebRequest(UserDetailInfo userDetailInfo, byte[] photoBytes)
        {
            // Reports the finished upload with the uid, the literal 1, the photo name, the "png"
            // type and the byte count of the uploaded data.
            GetPersonalAvatarCallbackRequest getPersonalAvatarCallbackRequest = GetPersonalAvatarCallbackRequest.Create(userDetailInfo.uid, 1, userDetailInfo.photoName, "png", photoBytes.Length);
            GameEntry.Http.AddWebRequest(getPersonalAvatarCallbackRequest);
        }

        /// <summary>
        /// Uploads photoBytes as object "&lt;oname&gt;/&lt;photoName&gt;" into bucket bname, using
        /// the stored endpoint, key id, secret and ktoken. The call is synchronous on the caller's
        /// thread; any exception is logged and leaves m_PutObjectSucceeded false.
        /// </summary>
        private void PutObjectToAliyun(string photoName, byte[] photoBytes)
        {
            m_PutObjectSucceeded = false;
            if (string.IsNullOrEmpty(m_OssRelatedInfo.epoint) || string.IsNullOrEmpty(m_OssRelatedInfo.kid) || string.IsNullOrEmpty(m_OssRelatedInfo.ksecret))
            {
                Debug.LogWarning($"用户信息: 用于上传到OSS的相关数据不存在! {DateTime.Now:HH:mm:ss}");
                return;
            }

            var client = new OssClient(m_OssRelatedInfo.epoint, m_OssRelatedInfo.kid, m_OssRelatedInfo.ksecret, m_OssRelatedInfo.ktoken);
            // e.g. oname "avatars" and photoName "abc" give the object key "avatars/abc".
            string objectName = $"{m_OssRelatedInfo.oname}/{photoName}";
            PutObjectResult result = null;
            try
            {
                using (var requestContent = new MemoryStream(photoBytes))
                {
                    result =  client.PutObject(m_OssRelatedInfo.bname, objectName, requestContent);
                }
                // The flag is set only after PutObject returns without throwing.
                m_PutObjectSucceeded = true;
                Debug.Log($"User Info: Put object {objectName} succeeded.");
            }
            catch (Exception ex)
            {
                Debug.LogError($"Put object {objectName} failed. \n{ex}");
            }
            // result stays null when the upload threw or was never attempted, so the status code
            // is logged as empty.
            Debug.Log($"User Info: Put object result {result?.HttpStatusCode}.");
        }

        /// <summary>
        /// Reads the profile of the user whose id is saved under the UserId setting. A missing id
        /// gives the default profile, and a missing or unparsable file is logged and also gives the
        /// default.
        /// </summary>
        private void LoadUserDetailInfo()
        {
            string id = GameEntry.Setting.GetString("UserId", "NullValue");
            if (string.IsNullOrEmpty(id) || id == "NullValue")
            {
                UserDetailInfo = default;
                return;
            }
            string oldFullFileName = Application.persistentDataPath + "/" + id + "/UserDetailInfo.txt";
            string fullFileName = $"{Application.persistentDataPath}/{id}/UserDetailInfo.json";
            try
            {
                string content;
                // A legacy UserDetailInfo.txt is migrated first: its text is copied to
                // UserDetailInfo.json and the txt is deleted, so later loads read only the json.
                if (File.Exists(oldFullFileName))
                {
                    content = File.ReadAllText(oldFullFileName, Encoding.UTF8);
                    // Written without a byte order mark, as every json writer in this component
                    // does.
                    File.WriteAllText(fullFileName, content, new UTF8Encoding(false));
                    File.Delete(oldFullFileName);
                }
                else
                {
                    content = File.ReadAllText(fullFileName, Encoding.UTF8);
                }
                UserDetailInfo = JsonMapper.ToObject<UserDetailInfo>(content);
            }
            catch (Exception exception)
            {
                Debug.LogError($"用户信息: 解析用户信息失败, errorMessage={exception}");
                UserDetailInfo = default;
            }
        }

        /// <summary>
        /// Replaces the in-memory profile first, even when uid is empty; the file is written only
        /// when there is a uid, into that uid's folder, which is created if absent.
        /// </summary>
        public void OverWriteUserDetailInfo(UserDetailInfo userDetailInfo)
        {
            UserDetailInfo = userDetailInfo;
            if (string.IsNullOrEmpty(userDetailInfo.uid))
            {
                return;
            }
            string folderName = Application.persistentDataPath + "/" + userDetailInfo.uid + "/";
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            string fullFileName = $"{Application.persistentDataPath}/{userDetailInfo.uid}/UserDetailInfo.json";
            // LitJson serializes the whole profile, so the saved file holds every field of the
            // passed object, including the photoName derived by the response handler.
            string content = JsonMapper.ToJson(userDetailInfo);
            File.WriteAllText(fullFileName, content, new UTF8Encoding(false));
        }

        /// <summary>
        /// Starts a profile sync: it reloads the local profile, then needs both a local uid and a
        /// saved session id before it sets the session header and, when the network is reachable,
        /// queues the OSS info request followed by the profile request. The responses come back
        /// through the two handlers that Initialize subscribed.
        /// </summary>
        public void SyncUserDetailInfo()
        {
            LoadUserDetailInfo();
            UserDetailInfo userDetailInfo = this.UserDetailInfo;

            // Set before the early returns, so the V header is present even when no sync requests
            // are queued.
            GameEntry.Http.AddRequestHeader("V", WebUtility.GetVParameter());
            string sessid = GameEntry.Setting.GetString("LoginSessid");
            if (string.IsNullOrEmpty(userDetailInfo.uid) || string.IsNullOrEmpty(sessid) || sessid == "NullValue")
            {
                return;
            }
            GameEntry.Http.AddRequestHeader("sendsessid", sessid);
            // Without a network the headers are still set, but nothing is queued and local data
            // stays as loaded.
            if (!GameEntry.Http.NetworkReachable)
            {
                //无网络时
                return;
            }

            GetOssRelatedInfoRequest getOssRelatedInfoRequest = GetOssRelatedInfoRequest.Create();
            GameEntry.Http.AddWebRequest(getOssRelatedInfoRequest);
            GetUserDetailInfoRequest getUserDetailInfoRequest = GetUserDetailInfoRequest.Create();
            GameEntry.Http.AddWebRequest(getUserDetailInfoRequest);
        }

        /// <summary>
        /// Runs once: it starts the model copy coroutine, which does work only on Android and
        /// initializes the native module itself after copying. Windows player or editor and iPhone
        /// initialize at once from streaming assets; other platforms get no init from this method.
        /// </summary>
        public void OverWriteAIModuleMNNFiles()
        {
            if (m_InitAIModule)
            {
                return;
            }
            m_InitAIModule = true;

            StartCoroutine(OverWriteMNNFiles());
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    InitAIModuleOnWindows();
                    break;
                case RuntimePlatform.IPhonePlayer:
                    InitAIModuleOnIOS();
                    break;
            }
            
        }

        /// <summary>
        /// On Android, copies five model files from streaming assets into
        /// persistentDataPath/CustomFolder one at a time, deleting each old copy first so the
        /// freshly read bytes replace it, then calls InitAIModuleOnAndroid. Each yield waits for
        /// the nested copy coroutine to finish before the next file starts.
        /// </summary>
        IEnumerator OverWriteMNNFiles()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                yield break;
            }

            //需要在Android下创建文件夹，否则安卓直接移动文件夹会有问题导致无法直接在文件夹下找到文件
            string fullCustomFolderPath = Path.Combine(Application.persistentDataPath, "CustomFolder");
            if (!Directory.Exists(fullCustomFolderPath))
            {
                Directory.CreateDirectory(fullCustomFolderPath);
            }
            string f09MNNFileFullName = "f09_model_5n.mnn";
            string oldF09MNNFile = Path.Combine(Application.persistentDataPath, "CustomFolder", f09MNNFileFullName);
            if (File.Exists(oldF09MNNFile))
            {
                File.Delete(oldF09MNNFile);
            }
            // The old copy is already deleted at this point, so if this read fails the file stays
            // absent.
            yield return OverWriteMNNFile(Application.streamingAssetsPath, "CustomFolder", f09MNNFileFullName);

            string f09ParamFileFullName = "thunder.param";
            string oldF09ParamFile = Path.Combine(Application.persistentDataPath, "CustomFolder", f09ParamFileFullName);
            if (File.Exists(oldF09ParamFile))
            {
                File.Delete(oldF09ParamFile);
            }
            yield return OverWriteMNNFile(Application.streamingAssetsPath, "CustomFolder", f09ParamFileFullName);

            string f09BinFileFullName = "thunder.bin";
            string oldF09BinFile = Path.Combine(Application.persistentDataPath, "CustomFolder", f09BinFileFullName);
            if (File.Exists(oldF09BinFile))
            {
                File.Delete(oldF09BinFile);
            }
            yield return OverWriteMNNFile(Application.streamingAssetsPath, "CustomFolder", f09BinFileFullName);

            string aiTrackMNNFileFullName = "track_track.mnn";
            string oldAITrackMNNFile = Path.Combine(Application.persistentDataPath, "CustomFolder", aiTrackMNNFileFullName);
            if (File.Exists(oldAITrackMNNFile))
            {
                File.Delete(oldAITrackMNNFile);
            }
            yield return OverWriteMNNFile(Application.streamingAssetsPath, "CustomFolder", aiTrackMNNFileFullName);

            string aiTrackInitialMNNFileFullName = "track_init.mnn";
            string oldAITrackInitialMNNFile = Path.Combine(Application.persistentDataPath, "CustomFolder", aiTrackInitialMNNFileFullName);
            if (File.Exists(oldAITrackInitialMNNFile))
            {
                File.Delete(oldAITrackInitialMNNFile);
            }
            yield return OverWriteMNNFile(Application.streamingAssetsPath, "CustomFolder", aiTrackInitialMNNFileFullName);

            // Runs only after all five copies have finished, so the native code finds the copied
            // files in place.
            InitAIModuleOnAndroid();
        }

        /// <summary>
        /// Reads targetPath/mnnPath/mnnFile through UnityWebRequest, which can read streaming
        /// assets on Android, and checks once per frame until done. The bytes are written to
        /// persistentDataPath/mnnPath/mnnFile only on success with a non-empty body; a failure
        /// writes and logs nothing.
        /// </summary>
        IEnumerator OverWriteMNNFile(string targetPath, string mnnPath, string mnnFile)
        {
            var path = targetPath + "/" + mnnPath + "/" + mnnFile;
            var request = UnityWebRequest.Get(path);
            var operation = request.SendWebRequest();
            var waitForEndOfFrame = new WaitForEndOfFrame();
            while (!operation.isDone)
            {
                yield return waitForEndOfFrame;
            }
            if (request.result == UnityWebRequest.Result.Success)
            {
                var bytes = request.downloadHandler.data;
                if (bytes != null && bytes.Length > 0)
                {
                    File.WriteAllBytes(Path.Combine(Application.persistentDataPath, mnnPath, mnnFile), bytes);
                }
            }
        }

        /// <summary>
        /// iPhone initializes pose first and then detection, both from the streaming assets folder
        /// chosen by TransNativePath.
        /// </summary>
        private void InitAIModuleOnIOS()
        {
            AINativeHelper.pose_init(TransNativePath("movenet.mnn"));
            AINativeHelper.detect_init(TransNativePath("f09_model_5n.mnn"));
            Debug.Log($"iOS系统下初始化AI模块! {DateTime.Now:HH:mm:ss:fff}");
        }

        /// <summary>
        /// Android loads detection from the copied model and passes pose only the base name
        /// "thunder" without an extension; the copied thunder.param and thunder.bin sit in that
        /// same folder.
        /// </summary>
        private void InitAIModuleOnAndroid()
        {
            AINativeHelper.detect_init(TransNativePath("f09_model_5n.mnn"));
            AINativeHelper.pose_init(TransNativePath("thunder"));
            Debug.Log($"Android系统下初始化AI模块! {DateTime.Now:HH:mm:ss:fff}");
        }

        private void InitAIModuleOnWindows()
        {
            // Windows passes the helper's default confidence and NMS thresholds explicitly to the
            // detection init.
            AINativeHelper.detect_init(TransNativePath("f09_model_5n.mnn"), AINativeHelper.DEFAULT_CONFTHRESHOLD, AINativeHelper.DEFAULT_NMSTHRESHOLD);
            AINativeHelper.pose_init(TransNativePath("movenet.mnn"));
            Debug.Log($"Windows系统下初始化AI模块! {DateTime.Now:HH:mm:ss:fff}");
        }

        /// <summary>
        /// Builds "&lt;root&gt;/CustomFolder/&lt;fileName&gt;", where root is persistentDataPath on
        /// Android, the folder OverWriteMNNFiles copies into, and streamingAssetsPath elsewhere. It
        /// returns that path as an ANSI string in unmanaged memory from Marshal.StringToHGlobalAnsi
        /// for the native init calls.
        /// </summary>
        IntPtr TransNativePath(string fileName)
        {
            string persistentDataPath;
            if (Application.platform == RuntimePlatform.Android)
            {
                persistentDataPath = Application.persistentDataPath;
            }
            else
            {
                persistentDataPath = Application.streamingAssetsPath;
            }

            string modelPath = persistentDataPath + "/CustomFolder/" + fileName;
            return Marshal.StringToHGlobalAnsi(modelPath);
        }

        /// <summary>
        /// Anchored positions of the on-screen controls, each coordinate stored as a short.
        /// </summary>
        public CustomSettings CustomSettings { get; private set; }

        /// <summary>
        /// Loads the control layout from CustomSettings.json in the current uid folder, or in the
        /// NullValue folder when no uid is loaded, so UserDetailInfo should be loaded first. A
        /// missing file or a parse failure both give the built-in defaults.
        /// </summary>
        public void LoadCustomSettings()
        {
            // Defaults mirror left and right by negating x: look (±497, 200), fire (±390, 490),
            // stick (±260, 260), with the positive x on the left control.
            Vector2 defaultControlLookTransformPosL = new Vector2(497f, 200f);
            Vector2 defaultControlLookTransformPosR = new Vector2(-497f, 200f);
            Vector2 defaultControlFireTransformPosL = new Vector2(390f, 490f);
            Vector2 defaultControlFireTransformPosR = new Vector2(-390f, 490f);
            Vector2 defaultStickTransformPosL = new Vector2(260f, 260f);
            Vector2 defaultStickTransformPosR = new Vector2(-260f, 260f);

            string id = string.IsNullOrEmpty(this.UserDetailInfo.uid) ? "NullValue" : this.UserDetailInfo.uid;
            string fullFileName = $"{Application.persistentDataPath}/{id}/CustomSettings.json";

            // 统一为json文件
            string oldFileFullName = Application.persistentDataPath + "/" + id + "/CustomSettings.txt";
            // The legacy txt layout is deleted, not migrated, so a user who has only the txt file
            // gets the defaults.
            if (File.Exists(oldFileFullName))
            {
                File.Delete(oldFileFullName);
            }

            if (!File.Exists(fullFileName))
            {
                CustomSettings = new CustomSettings()
                {
                    LeftLookAnchoredPositionX = (short)defaultControlLookTransformPosL.x,
                    LeftLookAnchoredPositionY = (short)defaultControlLookTransformPosL.y,

                    RightLookAnchoredPositionX = (short)defaultControlLookTransformPosR.x,
                    RightLookAnchoredPositionY = (short)defaultControlLookTransformPosR.y,

                    LeftFireAnchoredPositionX = (short)defaultControlFireTransformPosL.x,
                    LeftFireAnchoredPositionY = (short)defaultControlFireTransformPosL.y,

                    RightFireAnchoredPositionX = (short)defaultControlFireTransformPosR.x,
                    RightFireAnchoredPositionY = (short)defaultControlFireTransformPosR.y,

                    LeftStickAnchoredPositionX = (short)defaultStickTransformPosL.x,
                    LeftStickAnchoredPositionY = (short)defaultStickTransformPosL.y,

                    RightStickAnchoredPositionX = (short)defaultStickTransformPosR.x,
                    RightStickAnchoredPositionY = (short)defaultStickTransformPosR.y,
                };
                return;
            }
            try
            {
                string content = File.ReadAllText(fullFileName, Encoding.UTF8);
                CustomSettings = JsonMapper.ToObject<CustomSettings>(content);
            }
            catch (Exception exception)
            {
                Debug.LogError($"读取本地存储的用户自定义设置信息失败,{exception}! {DateTime.Now:HH:mm:ss:fff}");
                CustomSettings = new CustomSettings()
                {
                    LeftLookAnchoredPositionX = (short)defaultControlLookTransformPosL.x,
                    LeftLookAnchoredPositionY = (short)defaultControlLookTransformPosL.y,

                    RightLookAnchoredPositionX = (short)defaultControlLookTransformPosR.x,
                    RightLookAnchoredPositionY = (short)defaultControlLookTransformPosR.y,

                    LeftFireAnchoredPositionX = (short)defaultControlFireTransformPosL.x,
                    LeftFireAnchoredPositionY = (short)defaultControlFireTransformPosL.y,

                    RightFireAnchoredPositionX = (short)defaultControlFireTransformPosR.x,
                    RightFireAnchoredPositionY = (short)defaultControlFireTransformPosR.y,

                    LeftStickAnchoredPositionX = (short)defaultStickTransformPosL.x,
                    LeftStickAnchoredPositionY = (short)defaultStickTransformPosL.y,

                    RightStickAnchoredPositionX = (short)defaultStickTransformPosR.x,
                    RightStickAnchoredPositionY = (short)defaultStickTransformPosR.y,
                };
            }
        }

        /// <summary>
        /// Saves the six anchored positions, truncating each coordinate toward zero into a short,
        /// e.g. 390.7 becomes 390 and -497.9 becomes -497. The in-memory settings change before the
        /// write, and the target folder is created if it is absent.
        /// </summary>
        public void OverWriteCustomSettings(Vector2 leftLookOrDownBg, Vector2 rightLookUpOrDownBg, 
            Vector2 leftFireButton, Vector2 rightFireButton, 
            Vector2 leftStick, Vector2 rightStick)
        {
            CustomSettings = new CustomSettings()
            {
                LeftLookAnchoredPositionX = (short)leftLookOrDownBg.x,
                LeftLookAnchoredPositionY = (short)leftLookOrDownBg.y,

                RightLookAnchoredPositionX = (short)rightLookUpOrDownBg.x,
                RightLookAnchoredPositionY = (short)rightLookUpOrDownBg.y,

                LeftFireAnchoredPositionX = (short)leftFireButton.x,
                LeftFireAnchoredPositionY = (short)leftFireButton.y,

                RightFireAnchoredPositionX = (short)rightFireButton.x,
                RightFireAnchoredPositionY = (short)rightFireButton.y,

                LeftStickAnchoredPositionX = (short)leftStick.x,
                LeftStickAnchoredPositionY = (short)leftStick.y,

                RightStickAnchoredPositionX = (short)rightStick.x,
                RightStickAnchoredPositionY = (short)rightStick.y,
            };

            string jsonStr = JsonMapper.ToJson(this.CustomSettings);
            // The same uid-or-NullValue folder rule as LoadCustomSettings, so a layout saved
            // before login is read back from the NullValue folder.
            string id = string.IsNullOrEmpty(this.UserDetailInfo.uid) ? "NullValue" : this.UserDetailInfo.uid;
            string fullFileName = $"{Application.persistentDataPath}/{id}/CustomSettings.json";
            Directory.CreateDirectory(Path.GetDirectoryName(fullFileName));
            File.WriteAllText(fullFileName, jsonStr, new UTF8Encoding(false));
        }

        /// <summary>
        /// Firmware info for the main image and for the UWB image, each read from and written to
        /// its own json in the Firmware folder.
        /// </summary>
        public LocalFirmwareInfo LocalFirmwareInfo { get; private set; }
        public LocalFirmwareInfo LocalUWBFirmwareInfo { get; private set; }

        /// <summary>
        /// Loads only the main firmware info; the UWB info has its own loader.
        /// </summary>
        public void LoadLocalFirmwareInfo()
        {
            LoadLocalPliotFirmwareInfo();
        }

        /// <summary>
        /// Reads FirmwareInfo.json and copies its fields into a new LocalFirmwareInfo. If the json
        /// is missing or fails to parse, Firmware.img is deleted as well and the info is reset to
        /// default, so no image is kept here without matching info.
        /// </summary>
        public void LoadLocalPliotFirmwareInfo()
        {
            string folderPath = $"{Application.persistentDataPath}/Firmware/";
            string firmwareFullFileName = folderPath + "Firmware.img";
            string firmwareInfoFullFileName = folderPath + "/FirmwareInfo.json";
            try
            {
                LocalFirmwareInfo localFirmwareInfo = JsonMapper.ToObject<LocalFirmwareInfo>(File.ReadAllText(firmwareInfoFullFileName, Encoding.UTF8));
                this.LocalFirmwareInfo = new LocalFirmwareInfo()
                {
                    FirmwareVersion = localFirmwareInfo.FirmwareVersion,
                    FirmwareFileName = localFirmwareInfo.FirmwareFileName,
                    FirmwareMD5Info = localFirmwareInfo.FirmwareMD5Info,
                    FirmwareRecords = localFirmwareInfo.FirmwareRecords,
                    FirmwareFullSize = localFirmwareInfo.FirmwareFullSize,
                    Force = localFirmwareInfo.Force,
                    ForceVersion = localFirmwareInfo.ForceVersion,
                };
            }
            catch
            {
                if (File.Exists(firmwareFullFileName))
                {
                    File.Delete(firmwareFullFileName);
                }
                this.LocalFirmwareInfo = default;
            }
        }

        /// <summary>
        /// Null input is logged and ignored. Every "/" in the version becomes ".", e.g. "1/2/3"
        /// becomes "1.2.3", and the md5 is lowercased; these normalized values go into both the
        /// in-memory info and FirmwareInfo.json.
        /// </summary>
        public void OverWriteLocalPilotFirmwareInfo(FirmwareInfo firmwareInfo)
        {
            if (firmwareInfo == null)
            {
                Debug.LogError("飞控固件信息为空，不能覆写本地飞控固件信息");
                return;
            }
            string folderPath = $"{Application.persistentDataPath}/Firmware/";
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            string firmwareInfoFullFileName = folderPath + "/FirmwareInfo.json";
            string firmwareVersion = firmwareInfo.version.Replace("/", ".");
            string firmwareMD5Info = firmwareInfo.md5.ToLower();

            // The property is set before the write, so a failed write leaves memory updated while
            // the file keeps its old content.
            this.LocalFirmwareInfo = new LocalFirmwareInfo()
            {
                FirmwareVersion = firmwareVersion,
                FirmwareFileName = firmwareInfo.filename,
                FirmwareMD5Info = firmwareMD5Info,
                FirmwareRecords = firmwareInfo.records,
                FirmwareFullSize = firmwareInfo.fullsize,
                Force = firmwareInfo.force,
                ForceVersion = firmwareInfo.forceVname,
            };
            try
            {
                string content = JsonMapper.ToJson(this.LocalFirmwareInfo);
                File.WriteAllText(firmwareInfoFullFileName, content, new UTF8Encoding(false));
                Debug.Log($"覆写本地飞控固件信息,version={firmwareVersion},fileName={firmwareInfo.filename},md5={firmwareMD5Info},fullSize={firmwareInfo.fullsize},force={firmwareInfo.force},forceVname={firmwareInfo.forceVname}");
            }
            catch (Exception exception)
            {
                Debug.LogError($"覆写本地飞控固件信息时失败,{exception}");
            }
        }

        /// <summary>
        /// Works like the main loader but reads UWBFirmwareInfo.json and deletes HG_UWB.bin when
        /// that info cannot be read.
        /// </summary>
        public void LoadLocalUWBFirmwareInfo()
        {
            string folderPath = $"{Application.persistentDataPath}/Firmware/";
            string firmwareFullFileName = folderPath + "HG_UWB.bin";
            string firmwareInfoFullFileName = folderPath + "/UWBFirmwareInfo.json";
            try
            {
                LocalFirmwareInfo localFirmwareInfo = JsonMapper.ToObject<LocalFirmwareInfo>(File.ReadAllText(firmwareInfoFullFileName, Encoding.UTF8));
                LocalUWBFirmwareInfo = new LocalFirmwareInfo()
                {
                    FirmwareVersion = localFirmwareInfo.FirmwareVersion,
                    FirmwareFileName = localFirmwareInfo.FirmwareFileName,
                    FirmwareMD5Info = localFirmwareInfo.FirmwareMD5Info,
                    FirmwareRecords = localFirmwareInfo.FirmwareRecords,
                    FirmwareFullSize = localFirmwareInfo.FirmwareFullSize,
                    Force = localFirmwareInfo.Force,
                    ForceVersion = localFirmwareInfo.ForceVersion,
                };
            }
            catch
            {
                if (File.Exists(firmwareFullFileName))
                {
                    File.Delete(firmwareFullFileName);
                }
                LocalUWBFirmwareInfo = default;
            }
        }

        /// <summary>
        /// Uses the same normalization and write order as OverWriteLocalPilotFirmwareInfo, writing
        /// to UWBFirmwareInfo.json instead.
        /// </summary>
        public void OverWriteLocalUWBFirmwareInfo(UWBFirmwareInfo uwbFirmwareInfo)
        {
            if (uwbFirmwareInfo == null)
            {
                Debug.LogError("基站固件信息为空，不能覆写本地基站固件信息");
                return;
            }
            string folderPath = $"{Application.persistentDataPath}/Firmware/";
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            string firmwareInfoFullFileName = folderPath + "/UWBFirmwareInfo.json";
            string firmwareVersion = uwbFirmwareInfo.version.Replace("/", ".");
            string firmwareMD5Info = uwbFirmwareInfo.md5.ToLower();

            LocalUWBFirmwareInfo = new LocalFirmwareInfo()
            {
                FirmwareVersion = firmwareVersion,
                FirmwareFileName = uwbFirmwareInfo.filename,
                FirmwareMD5Info = firmwareMD5Info,
                FirmwareRecords = uwbFirmwareInfo.records,
                FirmwareFullSize = uwbFirmwareInfo.fullsize,
                Force = uwbFirmwareInfo.force,
                ForceVersion = uwbFirmwareInfo.forceVname,
            };
            try
            {
                string content = JsonMapper.ToJson(LocalUWBFirmwareInfo);
                File.WriteAllText(firmwareInfoFullFileName, content, new UTF8Encoding(false));
                Debug.Log($"覆写本地基站固件信息,version={firmwareVersion},fileName={uwbFirmwareInfo.filename},md5={firmwareMD5Info},fullSize={uwbFirmwareInfo.fullsize},force={uwbFirmwareInfo.force},forceVname={uwbFirmwareInfo.forceVname}");
            }
            catch (Exception exception)
            {
                Debug.LogError($"覆写本地基站固件信息时失败,{exception}");
            }
        }

        /// <summary>
        /// Last coordinates read by GetDeviceLocation; they keep their previous values, zero at
        /// start, whenever a fetch fails.
        /// </summary>
        public double Longitude { get; private set; }
        public double Latitude { get; private set; }

        /// <summary>
        /// Called by InvokeRepeating, and it acts only when reachability changes. Going offline
        /// just records the state; going online on Android or iPhone stops any running location
        /// coroutine and starts a new one, while other platforms record the state and fetch
        /// nothing.
        /// </summary>
        private void GetDeviceLongitudeAndLatitude()
        {
            bool online = GameEntry.Http.NetworkReachable;
            if (m_Online == online)
            {
                return;
            }
            m_Online = online;
            if (!m_Online)
            {
                return;
            }
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return;
            }

            if (m_GetDeviceLocationCoroutine != null)
            {
                StopCoroutine(m_GetDeviceLocationCoroutine);
            }
            m_GetDeviceLocationCoroutine = StartCoroutine(GetDeviceLocation());
        }

        /// <summary>
        /// Stops the service first so each fetch starts it fresh, then waits in up to 20 one-second
        /// steps while it is initializing. Longitude and latitude are stored only when the status
        /// is Running, and the service is stopped again when done.
        /// </summary>
        IEnumerator GetDeviceLocation()
        {
            UnityEngine.Input.location.Stop();
            if (Input.location.isEnabledByUser)
            {
                Input.location.Start();
                int maxWaitTime = 20;
                WaitForSeconds waitForSeconds = new WaitForSeconds(1);
                while (Input.location.status == LocationServiceStatus.Initializing && maxWaitTime > 0)
                {
                    yield return waitForSeconds;
                    maxWaitTime--;
                }
                if (Input.location.status == LocationServiceStatus.Running)
                {
                    Longitude = Input.location.lastData.longitude;
                    Latitude = Input.location.lastData.latitude;
                    Debug.Log($"获取设备的经纬度信息,经度:{Longitude},纬度:{Latitude}");
                }
                else
                {
                    Debug.LogError($"Location service initialization failed: {Input.location.status}");
                }
            }
            else
            {
                Debug.LogError($"Location service is not enabled");
            }
            Input.location.Stop();
        }

        /// <summary>
        /// Set by the dance-step loaders and by OverWriteDanceStepInfos; it is null after a failed
        /// load.
        /// </summary>
        public DanceStepInfo[] FullDanceStepInfos { get; private set; }

        /// <summary>
        /// Chooses the loader by store mode, with unknown modes using Universal, for the current
        /// uid or the NullValue folder when no uid is loaded. Returns null when the list file is
        /// missing or unreadable.
        /// </summary>
        public DanceStepInfo[] LoadDanceStepInfos(StoreMode storeMode, LocationMode locationMode)
        {
            string id = string.IsNullOrEmpty(this.UserDetailInfo.uid) ? "NullValue" : this.UserDetailInfo.uid;
            switch (storeMode)
            {
                case StoreMode.Universal:
                    return LoadUniversalDanceStepInfos(id, locationMode);
                case StoreMode.Authorize:
                    return LoadAuthorizeDanceStepInfos(id, locationMode);
                case StoreMode.Program:
                    return LoadProgramDanceStepInfos(id, locationMode);
                default:
                    return LoadUniversalDanceStepInfos(id, locationMode);
            }
        }

        /// <summary>
        /// Reads Universal&lt;UWB|QR&gt;DanceStepInfos.json, with unknown location modes using UWB.
        /// FullDanceStepInfos keeps every parsed entry, while the returned array keeps only entries
        /// that have fileFullPath and fileId and whose zip exists in DanceStepZip; e.g.
        /// fileFullPath "a/b/step1.zip" is kept only if DanceStepZip/step1.zip exists.
        /// </summary>
        private DanceStepInfo[] LoadUniversalDanceStepInfos(string uid, LocationMode locationMode)
        {
            string fileFullPath = locationMode switch
            {
                LocationMode.UWB => $"{Application.persistentDataPath}/{uid}/UniversalUWBDanceStepInfos.json",
                LocationMode.QR => $"{Application.persistentDataPath}/{uid}/UniversalQRDanceStepInfos.json",
                _ => $"{Application.persistentDataPath}/{uid}/UniversalUWBDanceStepInfos.json",
            };
            if (!File.Exists(fileFullPath))
            {
                Debug.LogWarning($"加载通用舞步信息失败,文件不存在,文件路径:{fileFullPath}");
                FullDanceStepInfos = null;
                return null;
            }
            try
            {
                string content = File.ReadAllText(fileFullPath, Encoding.UTF8);
                FullDanceStepInfos = JsonMapper.ToObject<DanceStepInfo[]>(content);
                List<DanceStepInfo> danceStepInfos = new List<DanceStepInfo>(FullDanceStepInfos);
                string folderPath = $"{Application.persistentDataPath}/{uid}/DanceStepZip/";
                // Walks backwards so each RemoveAt shifts only entries that have already been
                // checked.
                for (int i = danceStepInfos.Count - 1; i >= 0; i--)
                {
                    //FileId为空说明舞步没有下载质量信息或舞步文件名为空
                    if (string.IsNullOrEmpty(danceStepInfos[i].fileFullPath) || string.IsNullOrEmpty(danceStepInfos[i].fileId))
                    {
                        danceStepInfos.RemoveAt(i);
                        continue;
                    }
                    //是否存在该舞步的舞步文件夹,如果不存在则无质量检测信息
                    string zipFileName = Path.GetFileName(danceStepInfos[i].fileFullPath);
                    string fullFolderPath = folderPath + "/" + zipFileName;
                    bool exist = File.Exists(fullFolderPath);
                    if (!exist)
                    {
                        danceStepInfos.RemoveAt(i);
                        continue;
                    }
                }
                return danceStepInfos.ToArray();
            }
            catch (Exception exception)
            {
                Debug.LogError($"加载通用舞步信息失败,文件路径:{fileFullPath}!{exception}");
                FullDanceStepInfos = null;
                return null;
            }
        }

        /// <summary>
        /// Applies the same filtering as the universal loader to
        /// Authorize&lt;UWB|QR&gt;DanceStepInfos.json; FullDanceStepInfos again keeps the
        /// unfiltered list.
        /// </summary>
        private DanceStepInfo[] LoadAuthorizeDanceStepInfos(string uid, LocationMode locationMode)
        {
            string fileFullPath = locationMode switch
            {
                LocationMode.UWB => $"{Application.persistentDataPath}/{uid}/AuthorizeUWBDanceStepInfos.json",
                LocationMode.QR => $"{Application.persistentDataPath}/{uid}/AuthorizeQRDanceStepInfos.json",
                _ => $"{Application.persistentDataPath}/{uid}/AuthorizeUWBDanceStepInfos.json",
            };
            if (!File.Exists(fileFullPath))
            {
                Debug.LogWarning($"加载定制舞步信息失败,文件不存在,文件路径:{fileFullPath}");
                FullDanceStepInfos = null;
                return null;
            }
            try
            {
                string content = File.ReadAllText(fileFullPath, Encoding.UTF8);
                FullDanceStepInfos = JsonMapper.ToObject<DanceStepInfo[]>(content);
                List<DanceStepInfo> danceStepInfos = new List<DanceStepInfo>(FullDanceStepInfos);
                string folderPath = $"{Application.persistentDataPath}/{uid}/DanceStepZip/";
                for (int i = danceStepInfos.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrEmpty(danceStepInfos[i].fileFullPath) || string.IsNullOrEmpty(danceStepInfos[i].fileId))
                    {
                        danceStepInfos.RemoveAt(i);
                        continue;
                    }
                    string zipFileName = Path.GetFileName(danceStepInfos[i].fileFullPath);
                    string fullFolderPath = folderPath + "/" + zipFileName;
                    bool exist = File.Exists(fullFolderPath);
                    if (!exist)
                    {
                        danceStepInfos.RemoveAt(i);
                        continue;
                    }
                }
                return danceStepInfos.ToArray();
            }
            catch (Exception exception)
            {
                Debug.LogError($"加载定制舞步信息失败,文件路径:{fileFullPath}!{exception}");
                FullDanceStepInfos = null;
                return null;
            }
        }

        /// <summary>
        /// Reads Scratch&lt;UWB|QR&gt;DanceStepInfos.json. Unlike the other two loaders,
        /// fileFullPath names a folder under ScratchDanceSteps, entries without that folder are
        /// dropped, and FullDanceStepInfos is set to the filtered list rather than the full one.
        /// </summary>
        private DanceStepInfo[] LoadProgramDanceStepInfos(string uid, LocationMode locationMode)
        {
            string fileFullPath = locationMode switch
            {
                LocationMode.UWB => $"{Application.persistentDataPath}/{uid}/ScratchUWBDanceStepInfos.json",
                LocationMode.QR => $"{Application.persistentDataPath}/{uid}/ScratchQRDanceStepInfos.json",
                _ => $"{Application.persistentDataPath}/{uid}/ScratchUWBDanceStepInfos.json",
            };
            if (!File.Exists(fileFullPath))
            {
                Debug.LogWarning($"加载编程舞步信息失败,文件不存在,文件路径:{fileFullPath}");
                FullDanceStepInfos = null;
                return null;
            }
            try
            {
                string content = File.ReadAllText(fileFullPath, Encoding.UTF8);
                DanceStepInfo[] danceStepInfos = JsonMapper.ToObject<DanceStepInfo[]>(content);
                List<DanceStepInfo> userScratchDanceStepInfos = new List<DanceStepInfo>(danceStepInfos);
                string folderPath = $"{Application.persistentDataPath}/{uid}/ScratchDanceSteps/";
                for (int i = userScratchDanceStepInfos.Count - 1; i >= 0; i--)
                {
                    //FileId为空说明程序飞跃舞步没有上传质量信息
                    if (string.IsNullOrEmpty(userScratchDanceStepInfos[i].fileFullPath) || string.IsNullOrEmpty(userScratchDanceStepInfos[i].fileId))
                    {
                        userScratchDanceStepInfos.RemoveAt(i);
                        continue;
                    }
                    // 判断存在与否
                    string fileScratchUWBFolderFullPath = folderPath + "/" + userScratchDanceStepInfos[i].fileFullPath + "/";
                    if (!Directory.Exists(fileScratchUWBFolderFullPath))
                    {
                        userScratchDanceStepInfos.RemoveAt(i);
                        continue;
                    }
                }
                FullDanceStepInfos = userScratchDanceStepInfos.ToArray();
                return FullDanceStepInfos;
            }
            catch (Exception exception)
            {
                Debug.LogError($"加载编程舞步失败,文件路径:{fileFullPath}!{exception}");
                FullDanceStepInfos = null;
                return null;
            }
        }

        /// <summary>
        /// FullDanceStepInfos takes the given array before the write, whatever the write's outcome;
        /// the file chosen by store and location mode is the same one the matching loader reads.
        /// </summary>
        public void OverWriteDanceStepInfos(DanceStepInfo[] danceStepInfos, StoreMode storeMode, LocationMode locationMode)
        {
            string id = string.IsNullOrEmpty(this.UserDetailInfo.uid) ? "NullValue" : this.UserDetailInfo.uid;
            FullDanceStepInfos = danceStepInfos;
            switch (storeMode)
            {
                case StoreMode.Universal:
                    OverWriteUniversalDanceStepInfos(danceStepInfos, id, locationMode);
                    break;
                case StoreMode.Authorize:
                    OverWriteAuthorizeDanceStepInfos(danceStepInfos, id, locationMode);
                    break;
                case StoreMode.Program:
                    OverWriteProgramDanceStepInfos(danceStepInfos, id, locationMode);
                    break;
                default:
                    OverWriteUniversalDanceStepInfos(danceStepInfos, id, locationMode);
                    break;
            }
        }

        /// <summary>
        /// A null or empty array passes null content to File.WriteAllText instead of JSON. Write
        /// failures, including a missing uid folder, which is not created here, are logged and not
        /// thrown.
        /// </summary>
        private void OverWriteUniversalDanceStepInfos(DanceStepInfo[] danceStepInfos, string uid, LocationMode locationMode)
        {
            string fileFullPath = locationMode switch
            {
                LocationMode.UWB => $"{Application.persistentDataPath}/{uid}/UniversalUWBDanceStepInfos.json",
                LocationMode.QR => $"{Application.persistentDataPath}/{uid}/UniversalQRDanceStepInfos.json",
                _ => $"{Application.persistentDataPath}/{uid}/UniversalUWBDanceStepInfos.json",
            };
            try
            {
                string content = danceStepInfos != null && danceStepInfos.Length > 0 ? JsonMapper.ToJson(danceStepInfos) : null;
                File.WriteAllText(fileFullPath, content, new UTF8Encoding(false));
            }
            catch (Exception exception)
            {
                Debug.LogError($"覆写通用舞步信息失败!{exception}");
            }
        }

        /// <summary>
        /// Works like the universal writer but targets the Authorize files.
        /// </summary>
        private void OverWriteAuthorizeDanceStepInfos(DanceStepInfo[] danceStepInfos, string uid, LocationMode locationMode)
        {
            string fileFullPath = locationMode switch
            {
                LocationMode.UWB => $"{Application.persistentDataPath}/{uid}/AuthorizeUWBDanceStepInfos.json",
                LocationMode.QR => $"{Application.persistentDataPath}/{uid}/AuthorizeQRDanceStepInfos.json",
                _ => $"{Application.persistentDataPath}/{uid}/AuthorizeUWBDanceStepInfos.json",
            };
            try
            {
                string content = danceStepInfos != null && danceStepInfos.Length > 0 ? JsonMapper.ToJson(danceStepInfos) : null;
                File.WriteAllText(fileFullPath, content, new UTF8Encoding(false));
            }
            catch (Exception exception)
            {
                Debug.LogError($"覆写通用舞步信息失败!{exception}");
            }
        }

        /// <summary>
        /// Works like the universal writer but targets the Scratch files.
        /// </summary>
        private void OverWriteProgramDanceStepInfos(DanceStepInfo[] danceStepInfos, string uid, LocationMode locationMode)
        {
            string fileFullPath = locationMode switch
            {
                LocationMode.UWB => $"{Application.persistentDataPath}/{uid}/ScratchUWBDanceStepInfos.json",
                LocationMode.QR => $"{Application.persistentDataPath}/{uid}/ScratchQRDanceStepInfos.json",
                _ => $"{Application.persistentDataPath}/{uid}/ScratchUWBDanceStepInfos.json",
            };
            try
            {
                string content = danceStepInfos != null && danceStepInfos.Length > 0 ? JsonMapper.ToJson(danceStepInfos) : null;
                File.WriteAllText(fileFullPath, content, new UTF8Encoding(false));
            }
            catch (Exception exception)
            {
                Debug.LogError($"覆写编程舞步信息失败!{exception}");
            }
        }

        /// <summary>
        /// Returns the numbers taken from the names of top-level .dac files that
        /// RegexUtility.ValidDanceStepFile accepts, sorted ascending. LoadDanceStepFile relies on
        /// this order to fill DanceStepId by position.
        /// </summary>
        public List<uint> GetDanceStepIds(string folderPath)
        {
            List<uint> stepIds = new List<uint>();
            DirectoryInfo directory = new DirectoryInfo(folderPath);
            FileInfo[] files = directory.GetFiles("*.dac", SearchOption.TopDirectoryOnly);
            for (int i = 0; files != null && i < files.Length; i++)
            {
                FileInfo file = files[i];
                if (!RegexUtility.ValidDanceStepFile(file.Name))
                {
                    continue;
                }
                uint index = RegexUtility.GetUintValue(file.Name);
                if (index == uint.MaxValue)
                {
                    Debug.LogError($"将{file.Name}内的非负整数提取失败!");
                }
                stepIds.Add(index);
            }
            stepIds.Sort();
            return stepIds;
        }

        /// <summary>
        /// Parses the second line of dancestep_header.dac as space-separated tokens, then decodes
        /// each numbered dancestepN.dac file into one DanceStep. One bad step file is logged and
        /// skipped, and the rest are still read.
        /// </summary>
        public DanceStep LoadDanceStepFile(string folderPath, StoreMode storeMode, Vector3 danceStepOffset)
        {
            string fileContent = File.ReadAllLines(folderPath + "/dancestep_header.dac")[1];
            char[] splitChars = { ' ' };
            // Token 2 is the max index; when it does not parse, TryParse leaves it 0.
            _ = int.TryParse(fileContent.Split(splitChars)[2], out int maxDanceStepIndex);
            // Token 0 times 30, rounded up, gives sceneNumber, e.g. "12.5 30 99" gives 375 and a
            // max index of 99.
            int sceneNumber = (int)Math.Ceiling(ParseUtility.TryParseFloat(fileContent.Split(splitChars)[0]) * 30);
            DanceStep danceStep = new DanceStep(maxDanceStepIndex, sceneNumber);

            List<uint> danceStepIds = GetDanceStepIds(folderPath);
            for (int i = 0; i < danceStepIds.Count; i++)
            {
                uint danceStepId = danceStepIds[i];
                try
                {
                    // DanceStepId is filled by sorted position i, while the drone slot in the
                    // arrays comes from byte 3 of each file.
                    danceStep.DanceStepId[i] = (int)danceStepId;
                    string danceStepName = "dancestep" + danceStepId + ".dac";
                    byte[] danceStepFileBytes = File.ReadAllBytes(folderPath + "/" + danceStepName);
                    AnalyzeDanceStepFileBytes(ref danceStep, danceStepFileBytes, storeMode, danceStepOffset);
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception);
                }
            }
            return danceStep;
        }

        /// <summary>
        /// Decodes one drone's track into the DanceStep arrays, using byte 3 of the file as the
        /// drone index for the first array dimension.
        /// </summary>
        private void AnalyzeDanceStepFileBytes(ref DanceStep danceStep, byte[] bytes, StoreMode storeMode, Vector3 danceStepOffset)
        {
            // Program steps ignore the caller's offset; the other modes add it to every position.
            Vector3 offset = storeMode switch
            {
                StoreMode.Universal => danceStepOffset,
                StoreMode.Authorize => danceStepOffset,
                StoreMode.Program => Vector3.zero,
                _ => danceStepOffset,
            };
            byte droneId = bytes[0 + 3];
            // Records start at byte 44 and each is 12 bytes: x, y and z as int16 values in
            // hundredths, then r, g, b and ctr bytes, then yaw as an int16; e.g. raw x 250 with
            // offset.x 1 gives 3.5.
            int offsetBytesIndex = 44;
            // The second array dimension is the number of frames the arrays hold, so extra records
            // in the file are ignored.
            int space = danceStep.x.GetLength(1);
            // The bounds check runs only at the start of each record, and the final += 2 skips the
            // yaw bytes to reach the next record.
            for (int k = 0; k < space && offsetBytesIndex < bytes.Length; offsetBytesIndex += 2, k++)
            {
                danceStep.x[droneId, k] = BitConverter.ToInt16(bytes, offsetBytesIndex) / 100f + offset.x;
                offsetBytesIndex += 2;
                danceStep.y[droneId, k] = BitConverter.ToInt16(bytes, offsetBytesIndex) / 100f + offset.y;
                offsetBytesIndex += 2;
                danceStep.z[droneId, k] = BitConverter.ToInt16(bytes, offsetBytesIndex) / 100f + offset.z;
                offsetBytesIndex += 2;
                danceStep.r[droneId, k] = bytes[offsetBytesIndex];
                offsetBytesIndex += 1;
                danceStep.g[droneId, k] = bytes[offsetBytesIndex];
                offsetBytesIndex += 1;
                danceStep.b[droneId, k] = bytes[offsetBytesIndex];
                offsetBytesIndex += 1;
                danceStep.ctr[droneId, k] = bytes[offsetBytesIndex];
                offsetBytesIndex += 1;
                danceStep.yaw[droneId, k] = BitConverter.ToInt16(bytes, offsetBytesIndex);
            }
        }

        /// <summary>
        /// Program mode and a missing offset.txt both give zero. Otherwise the first two lines of
        /// offset.txt are read as "name:value", e.g. "x:1.5" and "y:-2" give (1.5, -2); a malformed
        /// file is logged and any value not yet parsed stays zero.
        /// </summary>
        public Vector2 GetDanceStepOffset(StoreMode storeMode, string danceStepFolderPath)
        {
            // 编程舞步距离调整为0
            if (storeMode == StoreMode.Program)
            {
                return Vector2.zero;
            }
            // 定制和通用的舞步读取offset.txt文件 , 该文件表示为居中处理后，摆放在场中左上顶点的偏移值
            string danceStepOffsetFullPath = $"{danceStepFolderPath}/offset.txt";
            if (!File.Exists(danceStepOffsetFullPath))
            {
                Debug.LogWarning($"获取二维码舞步0号位置摆放的偏移值失败,舞步偏移值文件不存在,文件路径:{danceStepOffsetFullPath}");
                return Vector2.zero;
            }
            float offsetX = 0f;
            float offsetY = 0f;
            try
            {
                string danceStepOffsetContent = File.ReadAllText(danceStepOffsetFullPath, Encoding.UTF8);
                char[] splitChars = { '\n' };
                char[] splitChars2 = { ':' };
                string[] contents = danceStepOffsetContent.Split(splitChars);
                string[] values1 = contents[0].Split(splitChars2);
                string[] values2 = contents[1].Split(splitChars2);
                offsetX = ParseUtility.TryParseFloat(values1[1]);
                offsetY = ParseUtility.TryParseFloat(values2[1]);
            }
            catch (Exception exception)
            {
                Debug.LogError($"获取二维码舞步0号位置摆放的偏移值失败!{exception}");
            }
            return new Vector2(offsetX, offsetY);
        }

        /// <summary>
        /// Starts from the defaults of 30 fps, a 50 by 50 area and height 0, which stay when the
        /// header is missing; a parse failure keeps whatever was assigned before it. The frame rate
        /// is token 1 of the second header line, truncated to an int.
        /// </summary>
        public void GetDanceStepFlightRange(string folderPath, Vector2 offset,
            out int targetFrameRate, out float maxLength, out float maxWidth, out float maxHeight)
        {
            targetFrameRate = 30;
            maxLength = maxWidth = 50f;
            maxHeight = 0f;
            string danceStepHeaderFullFileName = folderPath + "/dancestep_header.dac";
            if (!File.Exists(danceStepHeaderFullFileName))
            {
                Debug.LogWarning($"获取舞步的最高高度和横纵向数据失败,文件不存在,文件路径:{danceStepHeaderFullFileName}");
                return;
            }
            try
            {
                string[] danceStepHeaders = File.ReadAllLines(danceStepHeaderFullFileName);
                // 采样率
                float sceneRate = ParseUtility.TryParseFloat(danceStepHeaders[1].Split(" ".ToCharArray())[1]);
                targetFrameRate = (int)sceneRate;
                // x,y范围
                string[] values = danceStepHeaders[2].Split(" ".ToCharArray());
                var minRange = new Vector2(ParseUtility.ParseFloat(values[0]), ParseUtility.ParseFloat(values[1]));
                // The third header line holds six numbers, each scaled by 100; e.g. "-3 -2 4 5 0
                // 6" with offset (1, 2) gives a length of 300 + 200 + 100 = 600.
                float tempLength = Mathf.Abs(minRange.x * 100) + Mathf.Abs(minRange.y * 100) + Mathf.Abs(offset.x * 100);
                // A length of 50 or less is raised to 50; the width below follows the same rule.
                maxLength = tempLength <= 50f ? 50f : tempLength;
                var maxRange = new Vector2(ParseUtility.ParseFloat(values[2]), ParseUtility.ParseFloat(values[3]));
                // With the same example the width is 400 + 500 + 200 = 1100.
                float tempWidth = Mathf.Abs(maxRange.x * 100) + Mathf.Abs(maxRange.y * 100) + Mathf.Abs(offset.y * 100);
                maxWidth = tempWidth <= 50f ? 50f : tempWidth;
                // z范围
                var hrange = new Vector2(ParseUtility.ParseFloat(values[4]), ParseUtility.ParseFloat(values[5]));
                // Only the upper height value is used, so the example gives a max height of 600.
                maxHeight = hrange.y * 100;
            }
            catch (Exception exception)
            {
                Debug.LogError($"解析舞步文件失败!{exception}");
            }
        }

        /// <summary>
        /// Simplified Chinese uses name, Traditional Chinese uses nameTw and falls back to name
        /// when it is empty, and every other language uses nameEn with no fallback.
        /// </summary>
        public string GetDanceStepName(DanceStepInfo danceStepInfo)
        {
            string name;
            switch (GameEntry.Localization.Language)
            {
                case Language.ChineseSimplified:
                    name = danceStepInfo.name;
                    break;
                case Language.ChineseTraditional:
                    name = string.IsNullOrEmpty(danceStepInfo.nameTw) ? danceStepInfo.name : danceStepInfo.nameTw;
                    break;
                default:
                    name = danceStepInfo.nameEn;
                    break;
            }
            return name;
        }

        /// <summary>
        /// Loads the dance step with no offset and returns each drone's first-frame position,
        /// swapping axes so that the file's z becomes Unity's y; e.g. file (1, 2, 3) becomes (1, 3,
        /// 2). The drone count is the first dimension of the x array.
        /// </summary>
        public Vector3[] GetTakeOffPosition(string danceStepFolderPath)
        {
            DanceStep danceStep = this.LoadDanceStepFile(danceStepFolderPath, StoreMode.Universal, Vector3.zero);
            int space = danceStep.x.GetLength(0);
            Vector3[] position = new Vector3[space];
            for (int i = 0; i < space; i++)
            {
                position[i] = new Vector3(danceStep.x[i, 0], danceStep.z[i, 0], danceStep.y[i, 0]);
            }
            return position;
        }

        /// <summary>
        /// Returns true on any platform other than iPhone. On iPhone the file must exist and hold
        /// "&lt;version&gt;:&lt;status&gt;", where version equals Application.version and status
        /// parses as a byte equal to 1; a missing file, other content or a stale version gives
        /// false.
        /// </summary>
        public bool CheckOrCreateAuditStatusFile()
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return true;
            }
            string fileName = "AuditStatus.txt";
            string fileFullName = Application.persistentDataPath + "/" + fileName;
            if (!File.Exists(fileFullName))
            {
                return false;
            }
            string content = File.ReadAllText(fileFullName, Encoding.UTF8);
            if (string.IsNullOrEmpty(content) || !content.Contains(":"))
            {
                return false;
            }
            // Only the first two colon-separated parts are checked; anything after a second colon
            // is ignored.
            string[] splits = content.Split(new char[] { ':' });
            if (splits[0] != Application.version)
            {
                return false;
            }
            if (!byte.TryParse(splits[1], out byte tryValue))
            {
                return false;
            }
            return tryValue == 1;
        }

        /// <summary>
        /// Writes the format the checker reads: the current Application.version, a colon and 1 or
        /// 0. Other platforms write nothing, which matches the checker always passing there.
        /// </summary>
        public void OverWriteAuditStatusFile(bool auditStatus)
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return;
            }
            string fileName = "AuditStatus.txt";
            string fileFullName = Application.persistentDataPath + "/" + fileName;
            byte status = auditStatus ? (byte)1 : (byte)0;
            string content = $"{Application.version}:{status}";
            File.WriteAllText(fileFullName, content, new UTF8Encoding(false));
        }
    }
}
