/*
 * Keeps the player's chapter and level progress in memory, loads it from a per-user JSON file
 * under the persistent data path (falling back to a bundled text asset), and writes it back after
 * each change. InitChapterInfo loads the data and starts a once-a-second poll. When network
 * reachability turns on, the poll sends a GetChapterInfosRequest, and the handler subscribed in
 * Initialize compares the saved file's data with the server's reply. Depending on which side it
 * judges newer, it either sends local level results to the server or rebuilds the local list from
 * server data and rewrites the file. Gameplay code reads stars, states and names through the
 * public getters and reports results through UpdateChapterInfos, which also advances chapter
 * unlock states by an 80% star rule.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using LevelProgramming;
using GameFramework;
using GameFramework.Event;
using UnityEngine;
using LitJson;
using UnityGameFramework;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 章节管理器
    /// </summary>
    public class ChapterInfoComponent : GameFrameworkComponent
    {
        /// <summary>
        /// Bundled chapter JSON, used when no per-user file can be read or its contents fail to
        /// parse, and copied into a new per-user file on a user's first run.
        /// </summary>
        [SerializeField]
        private TextAsset m_ChapterInfoTextAsset = null;

        /// <summary>
        /// Returns the raw text of the block JSON asset, or null when none is assigned in the
        /// inspector.
        /// </summary>
        public string DefaultBlockJsonData => m_BlockJsonTextAsset != null ? m_BlockJsonTextAsset.text : null;

        [Space(5)]
        [SerializeField]
        private TextAsset m_BlockJsonTextAsset = null;

        /// <summary>
        /// Path of the per-user ChapterInfo.json. It is set only by CheckOrCreateFile and is then
        /// used for writes and for the last-write timestamp read in CompareToLocalInfo.
        /// </summary>
        private string m_FullPath;

        /// <summary>
        /// 章节数据
        /// </summary>
        private ChapterInfos m_ChapterInfos;

        /// <summary>
        /// 章节信息列表
        /// </summary>
        public ChapterInfos ChapterInfos => m_ChapterInfos;

        /// <summary>
        /// Reads the in-memory list, so InitChapterInfo must have loaded it first.
        /// </summary>
        public int ChapterInfosCount => m_ChapterInfos.ChapterInfoList.Count;

        /// <summary>
        /// Last network reachability seen by SyncChapterInfos. A request goes out only when this
        /// flips from false to true.
        /// </summary>
        private bool m_Online = false;
        /// <summary>
        /// Must be paired with Shutdown so the handler does not stay subscribed to response events.
        /// </summary>
        public void Initialize()
        {
            GameEntry.Event.Subscribe(GetChapterInfosResponse.EventId, OnGetChapterInfosResponse);
        }

        public void Shutdown()
        {
            GameEntry.Event.Unsubscribe(GetChapterInfosResponse.EventId, OnGetChapterInfosResponse);
        }

        private void OnGetChapterInfosResponse(object sender, GameEventArgs e)
        {
            // Responses that arrive while any chapter, select, level or settlement form is loaded
            // are dropped. A new request is only sent after reachability drops and returns.
            if (!ValidUIForm() || !(e is GetChapterInfosResponse getChapterInfosResponse)) return; 

            Debug.Log(string.Format("闯关信息：获取章节解锁信息的网络反馈! status: {0}, tips: {1}, data: {2}, uploadTimes: {3}",
                getChapterInfosResponse.status, getChapterInfosResponse.tips, getChapterInfosResponse.data, getChapterInfosResponse.uploadTimes));
            // Only status 1 counts as a usable reply; any other status leaves local data
            // unchanged.
            if (getChapterInfosResponse.status != 1) return;

            // Rereads the file from disk instead of using m_ChapterInfos, so the comparison is
            // against what was last saved. This call also refreshes m_FullPath for the current
            // user id.
            string localJsonData = CheckOrCreateFile();
            ChapterInfos localInfos;
            try
            {
                localInfos = JsonMapper.ToObject<ChapterInfos>(localJsonData);
            }
            catch (Exception e1)
            {
                Debug.LogError(string.Format("获取服务器章节时,转换Json数据失败,{0}", e1));
                // If the file text is not valid chapter JSON, the bundled asset stands in as the
                // local side of the comparison.
                localInfos = JsonMapper.ToObject<ChapterInfos>(m_ChapterInfoTextAsset.text);
            }

            ChapterStars[] serverInfos = getChapterInfosResponse.data;
            // 1 pushes local results to the server, -1 replaces local data with the server's, and
            // 0 does nothing.
            int lastState = CompareToLocalInfo(localInfos.ChapterInfoList, serverInfos);
            Debug.Log(string.Format("对比服务器和本地数据后的结果为{0},其中-1表示服务器最新,0表示相同,1表示本地最新! {1:HH:mm:ss}", lastState, DateTime.Now));
            if (lastState == 1)
            {
                //使用本地覆盖服务器
                SyncServerChapterInfo(serverInfos);
            }
            else if (lastState == -1)
            {
                //使用服务器覆盖本地
                SyncLocalChapterInfo(serverInfos);
            }
        }

        /// <summary>
        /// 对比服务器章节数据和本地章节数据
        /// </summary>
        /// <param name="localInfos">本地章节数据</param>
        /// <param name="serverInfos">服务器章节数据</param>
        /// <returns>-1表示服务器最新, 0表示相同, 1表示本地最新</returns>
        private int CompareToLocalInfo(List<ChapterInfo> localInfos, ChapterStars[] serverInfos)
        {
            // Decides by the first difference found, walking chapters and levels by position
            // rather than by id. An empty server reply means local wins, and a longer server
            // chapter or level list means the server wins.
            if (serverInfos == null || serverInfos.Length == 0)
            {
                 Debug.Log("服务器的章节信息数据为空, 不需要判断修改日期, 直接使用本地数据!");
                 return 1;
            }
            int serverInfoLength = serverInfos.Length;
            // A null local list counts as length 0, so it always loses to a non-empty server array
            // here and is never indexed below.
            int localInfoLength = localInfos == null ? 0 : localInfos.Count;
            if (serverInfoLength > localInfoLength)
            {
                Debug.Log(string.Format("当服务器章节长度{0}大于本地章节长度{1}时，判定服务器是最新数据!",serverInfoLength, localInfoLength));
                return -1;
            }
            bool serverIsNewer = false;
            bool localIsNewer = false;
            // Last-write time of the per-user file in Unix milliseconds. It is compared against
            // each server level's modifiedTime once the star and success checks for that level
            // tie.
            ulong localLastWriteTime = (ulong)new DateTimeOffset(new FileInfo(m_FullPath).LastWriteTime).ToUnixTimeMilliseconds();
            for (int i = 0; i < serverInfoLength; i++)
            {
                ChapterStars serverChapter = serverInfos[i];
                ChapterInfo localChapter = localInfos[i];
                // Only the local-higher case is decided at chapter level. A server chapter with
                // more stars is not decided here; the per-level checks below compare the
                // individual counts.
                if(localChapter.ChapterStarNumber > serverChapter.chapterStarNumber)
                {
                    Debug.Log(string.Format("当本地章节{0}解锁的星星数量{1}大于服务器解锁的星星数量{2}，则判定本地是最新数据!",
                        serverChapter.chapterId, localChapter.ChapterStarNumber, serverChapter.chapterStarNumber));
                    return 1;
                }
                // A null level list on either side counts as 0 levels.
                int serverLevelLength = serverChapter.levelStarList == null ? 0 : serverChapter.levelStarList.Count;
                int localLevelLength = localChapter.LevelInfoList == null ? 0 : localChapter.LevelInfoList.Count;
                if (serverLevelLength > localLevelLength)
                {
                    Debug.Log(string.Format("当服务器章节{0}关卡长度{1}大于本地关卡长度{2}时，判定服务器是最新数据!",
                        serverChapter.chapterId, serverLevelLength, localLevelLength));
                    return -1;
                }
                // Star counts are compared before success flags. For example, server 3 stars
                // against local 2 at the same index returns -1 at once, whatever the timestamps.
                for (int j = 0; j < serverLevelLength; j++)
                {
                    LevelStars serverLevel = serverChapter.levelStarList[j];
                    LevelInfo localLevel = localChapter.LevelInfoList[j];
                    if (serverLevel.levelStarNumber > localLevel.LevelStarNumber)
                    {
                        Debug.Log(string.Format("当服务器关卡{0}解锁星星数量{1}大于本地{2}时，判定服务器是最新数据!",
                            serverLevel.levelId, serverLevel.levelStarNumber, localLevel.LevelStarNumber));
                        return -1;
                    }
                    if (serverLevel.levelStarNumber < localLevel.LevelStarNumber)
                    {
                        Debug.Log(string.Format("当服务器关卡{0}解锁星星数量{1}小于本地{2}时，判定本地是最新数据!",
                            serverLevel.levelId, serverLevel.levelStarNumber, localLevel.LevelStarNumber));
                        return 1;
                    }
                    if (serverLevel.success != 0 && localLevel.Success == false)
                    {
                        Debug.Log(string.Format("当服务器关卡{0}已解锁{1}而本地未解锁{2}时，判定服务器是最新数据!",
                             serverLevel.levelId, serverLevel.success, localLevel.Success));
                        return -1;
                    }
                    if (serverLevel.success == 0 && localLevel.Success == true)
                    {
                        Debug.Log(string.Format("当服务器关卡{0}未解锁{1}而本地已解锁{2}时，判定本地是最新数据!",
                             serverLevel.levelId, serverLevel.success, localLevel.Success));
                        return 1;
                    }
                    // The timestamp flags are only recorded, not returned, so a later level can
                    // still end the walk with a star or success difference.
                    if (serverIsNewer == false)
                    {
                        serverIsNewer = serverLevel.modifiedTime > localLastWriteTime;
                        if (serverIsNewer)
                            Debug.Log(string.Format("服务器关卡{0}-{1}数据的修改时间{2}比本地文件最后写入的时间{3}大",
                                serverChapter.chapterId, serverLevel.levelId, serverLevel.modifiedTime,localLastWriteTime));
                    }
                    if (localIsNewer == false)
                    {
                        // Equal times set neither flag.
                        localIsNewer = serverLevel.modifiedTime < localLastWriteTime;
                        if (localIsNewer)
                            Debug.Log(string.Format("服务器关卡{0}-{1}数据的修改时间{2}比本地文件最后写入的时间{3}小",
                                serverChapter.chapterId, serverLevel.levelId, serverLevel.modifiedTime, localLastWriteTime));
                    }
                }
            }
            Debug.Log(string.Format("服务器数据最新写入:{0},本地数据最新写入:{1}!", serverIsNewer, localIsNewer));
            // serverIsNewer takes priority over localIsNewer. Example: with a file time of 2000,
            // levels at 1000 and 3000 set both flags and yield -1, while all levels at 2000 yield
            // 0.
            if (serverIsNewer == false)
                return localIsNewer ? 1 : 0;
            else
                return -1;
        }

        /// <summary>
        /// 同步服务器章节信息
        /// </summary>
        /// <param name="serverChapters">服务器章节信息</param>
        private void SyncServerChapterInfo(ChapterStars[] serverChapters)
        {
            // Pushing requires a stored user id. Without one, nothing is sent and no server fields
            // are copied.
            string userid = GameEntry.Setting.GetString("UserId", "NullValue");
            if (string.IsNullOrEmpty(userid) || userid == "NullValue") return;
            List<ChapterInfo> localChapters = m_ChapterInfos.ChapterInfoList;
            int localChaptersLength = localChapters == null ? 0 : localChapters.Count;
            int serverChaptersLength = serverChapters == null ? 0 : serverChapters.Length;
            // On a count mismatch only the first min(local, server) chapters are processed. Extra
            // entries on either side are left as they are.
            if (localChaptersLength != serverChaptersLength)
            {
                Debug.LogWarning(string.Format("闯关信息：本地章节数量{0}和服务器章节数量{1}不符!", localChaptersLength, serverChaptersLength));
            }
            for (int i = 0; i < localChaptersLength; i++)
            {
                ChapterInfo localChapter = localChapters[i];
                if (i >= serverChaptersLength) break;
                ChapterStars serverChapter = serverChapters[i];
                // Name and full-star total come from the server, while stars and success stay
                // local and are what gets uploaded.
                localChapter.ChapterName = serverChapter.chapterName;
                localChapter.ChapterFullNumber = serverChapter.chapterFullNumber;
                // Chapter state is reset by position: index 0 becomes 1, and index 1 becomes 2
                // when it was 0 or 3 and otherwise keeps its value. Indexes 2 and 3 become 3, and
                // later indexes become 1. InitChapterState and SyncLocalChapterInfo apply the same
                // rule.
                localChapter.ChapterState = i == 0 ? 1 : (i == 1 ? (localChapter.ChapterState == 0 || localChapter.ChapterState == 3 ? 2 : localChapter.ChapterState) : (i == 2 ? 3 : (i == 3 ? 3 : 1)));
                int localLevelLength = localChapter.LevelInfoList == null ? 0 : localChapter.LevelInfoList.Count;
                int serverLevelLength = serverChapter.levelStarList.Count;
                if (localLevelLength != serverLevelLength)
                {
                    Debug.LogWarning(string.Format("闯关信息：本地关卡数量{0}和服务器关卡数量{1}不符!", localLevelLength, serverLevelLength));
                }
                for (int j = 0; j < localLevelLength; j++)
                {
                    LevelInfo localLevel = localChapter.LevelInfoList[j];
                    if (j >= serverLevelLength) break;
                    LevelStars serverLevel = serverChapter.levelStarList[j];
                    // Level id, asset name, block ids and item counts are taken from the server.
                    // Local stars, block JSON and success are kept.
                    localLevel.LevelID = serverLevel.levelId;
                    localLevel.LevelAssetName = serverLevel.levelAssetName;
                    localLevel.ActiveBlocksId = serverLevel.hiddingBlocksId;
                    localLevel.MinBlocks = serverLevel.minBlocks;                    
                    localLevel.DiamondNumber = serverLevel.diamondsNumber;
                    localLevel.BackpackNumber = serverLevel.backpacksNumber;
                    localLevel.SaplingNumber = serverLevel.saplingNumber;
                    localLevel.TreeletNumber = serverLevel.treeletNumber;
                    localLevel.BigTreeNumber = serverLevel.bigTreeNumber;
                    localLevel.FloreScenceNumber = serverLevel.floreScenceNumber;
                    localLevel.FruiterNumber = serverLevel.fruitersNumber;
                    localLevel.FruitBasketNumber = serverLevel.fruitBasketNumber;
                    localLevel.PhotoNumber = serverLevel.photoNumber;
                    localLevel.ElectroGunNumber = serverLevel.electroGunNumber;
                    // The modified copy is written back into the list so the change holds even if
                    // LevelInfo is a value type.
                    localChapter.LevelInfoList[j] = localLevel;
                    bool server_success = serverLevel.success == 1;
                    // Only a level whose stars, block JSON or success differ from the server's
                    // sends a request: one LevelPassRequest per such level, carrying the local
                    // values.
                    if (localLevel.LevelStarNumber != serverLevel.levelStarNumber || localLevel.BlockJsonData != serverLevel.blockJsonData || localLevel.Success != server_success)
                    {
                        byte success = localLevel.Success ? (byte)1 : (byte)0;
                        // Ids and star counts are narrowed to byte and ushort for the request.
                        // They must fit those ranges (chapter id 0 to 255, the rest 0 to 65535) to
                        // arrive unchanged.
                        LevelPassRequest levelPassRequest = LevelPassRequest.Create(userid, (byte)localChapter.ChapterID, 
                            (ushort)localChapter.ChapterStarNumber, (ushort)localLevel.LevelID, (ushort)localLevel.LevelStarNumber, localLevel.BlockJsonData, success);
                        GameEntry.Http.AddWebRequest(levelPassRequest);
                    }
                }
                localChapters[i] = localChapter;
            }
            // The file is not rewritten here; the copied server fields reach disk on the next
            // OverWriteChapterInfos call.
            m_ChapterInfos.ChapterInfoList = localChapters;
            Debug.Log("闯关信息：使用本地闯关关卡数据并将本地数据更新到服务器!");
        }

        /// <summary>
        /// 同步本地章节信息
        /// </summary>
        /// <param name="serverInfos">服务器章节信息</param>
        private void SyncLocalChapterInfo(ChapterStars[] serverInfos)
        {
            // Only reached when CompareToLocalInfo returned -1, which needs a non-empty server
            // array, so serverInfos is not null here.
            int serverLength = serverInfos.Length;
            // Builds a fresh list in server order. This discards every local chapter and level,
            // including any local-only entries beyond the server's count.
            List<ChapterInfo> localChapters = new List<ChapterInfo>(serverLength);
            // Tracks the largest updateTime or modifiedTime across all chapters and levels. It
            // becomes the file's last-write time below.
            ulong tempUpdateTime = 0;
            for (int i = 0; i < serverLength; i++)
            {
                ChapterInfo chapter = new ChapterInfo();
                //章节层级部分
                chapter.ChapterID = serverInfos[i].chapterId;
                chapter.ChapterName = serverInfos[i].chapterName;
                chapter.ChapterFullNumber = serverInfos[i].chapterFullNumber;
                chapter.ChapterStarNumber = serverInfos[i].chapterStarNumber;
                // Same positional state rule as in SyncServerChapterInfo, except that index 1
                // starts from the server's chapterState.
                chapter.ChapterState = i == 0 ? 1 : (i == 1 ? (serverInfos[i].chapterState == 0 || serverInfos[i].chapterState == 3 ? 2 : serverInfos[i].chapterState) : (i == 2 ? 3 : (i == 3 ? 3 : 1)));
                if (serverInfos[i].updateTime > tempUpdateTime) tempUpdateTime = serverInfos[i].updateTime;
                if (serverInfos[i].modifiedTime > tempUpdateTime) tempUpdateTime = serverInfos[i].modifiedTime;
                //关卡层级部分
                List<LevelStars> serverLevels = serverInfos[i].levelStarList;
                int serverLevelLength = serverLevels.Count;
                List<LevelInfo> levelList = new List<LevelInfo>(serverLevelLength);
                for (int j = 0; j < serverLevelLength; j++)
                {
                    LevelInfo level = new LevelInfo();
                    level.LevelID = serverLevels[j].levelId;
                    level.LevelAssetName = serverLevels[j].levelAssetName;
                    level.LevelStarNumber = serverLevels[j].levelStarNumber;
                    level.ActiveBlocksId = serverLevels[j].hiddingBlocksId;
                    level.MinBlocks = serverLevels[j].minBlocks;
                    level.DiamondNumber = serverLevels[j].diamondsNumber;
                    level.BackpackNumber = serverLevels[j].backpacksNumber;
                    level.SaplingNumber = serverLevels[j].saplingNumber;
                    level.TreeletNumber = serverLevels[j].treeletNumber;
                    level.BigTreeNumber = serverLevels[j].bigTreeNumber;
                    level.FloreScenceNumber = serverLevels[j].floreScenceNumber;
                    level.FruiterNumber = serverLevels[j].fruitersNumber;
                    level.FruitBasketNumber = serverLevels[j].fruitBasketNumber;
                    level.PhotoNumber = serverLevels[j].photoNumber;
                    level.ElectroGunNumber = serverLevels[j].electroGunNumber;
                    level.BlockJsonData = serverLevels[j].blockJsonData;
                    level.Success = serverLevels[j].success != 0;
                    levelList.Add(level);
                    if (serverLevels[j].updateTime > tempUpdateTime) tempUpdateTime = serverLevels[j].updateTime;
                    if (serverLevels[j].modifiedTime > tempUpdateTime) tempUpdateTime = serverLevels[j].modifiedTime;
                    // For chapter index 1, a setting is stored from the stars of that chapter's
                    // first level. It is written and saved once per level of that chapter, always
                    // with the same value.
                    if (i == 1)
                    {
                        GameEntry.Setting.SetInt("第二章节第一关提示", serverLevels[0].levelStarNumber);
                        GameEntry.Setting.Save();
                    }
                }
                chapter.LevelInfoList = levelList;
                localChapters.Add(chapter);
            }
            m_ChapterInfos.ChapterInfoList = localChapters;
            // The file is written before its timestamp is set, since the write itself would
            // otherwise leave LastWriteTime at the time of writing.
            OverWriteChapterInfos();
            FileInfo newerFileInfo = new FileInfo(m_FullPath);
            // The last-write time is set to the newest server timestamp, so the next
            // CompareToLocalInfo measures server levels against that time instead of the moment of
            // writing.
            newerFileInfo.LastWriteTime = DateTimeUtility.GetDateTime(tempUpdateTime);
            Debug.Log(string.Format("闯关信息：使用服务器闯关关卡数据并覆写本地文件,tempUpdateTime={0},LastWriteTime={1}!", tempUpdateTime, newerFileInfo.LastWriteTime));
        }

        /// <summary>
        /// Called every second by InvokeRepeating. It acts only when reachability changes, and
        /// sends a request only on the change to reachable.
        /// </summary>
        private void SyncChapterInfos()
        {
            bool connected = GameEntry.Http.NetworkReachable;
            if (m_Online == connected) return;
            // m_Online is updated before the remaining checks. If any check below fails, the
            // request is not retried until reachability drops and returns.
            m_Online = connected;
            if (!m_Online) return;
            // Needs a per-user file on disk and a non-empty chapter list.
            if (string.IsNullOrEmpty(m_FullPath) || !File.Exists(m_FullPath)) return;
            if (m_ChapterInfos.ChapterInfoList == null || m_ChapterInfos.ChapterInfoList.Count <= 0) return;

            if (!ValidUIForm()) return;

            //根据登录玩家的身份信息查询该用户拥有的关卡数据
            string userId = GameEntry.Setting.GetString("UserId", null);
            string loginSessid = GameEntry.Setting.GetString("LoginSessid", null);
            // Both a session id and a user id are required. The string NullValue counts as
            // missing, matching the default used by the other reads of UserId.
            if (string.IsNullOrEmpty(loginSessid) || loginSessid.Equals("NullValue") ||
                string.IsNullOrEmpty(userId) || userId.Equals("NullValue"))
                return;
            Debug.Log(string.Format("同步章节信息时获取章节解锁信息的用户编号:{0}! {1:HH:mm:ss}",userId,DateTime.Now));
            // The reply arrives later as a GetChapterInfosResponse event, handled by
            // OnGetChapterInfosResponse.
            GetChapterInfosRequest request = GetChapterInfosRequest.Create(userId);
            GameEntry.Http.AddWebRequest(request);
        }


        /// <summary>
        /// Returns false when any loaded form's logic is a ChapterForm, SelectForm, LevelForm or
        /// SettlementForm. It returns true otherwise, including when no forms are loaded.
        /// </summary>
        private bool ValidUIForm()
        {
            var forms = GameEntry.UI.GetAllLoadedUIForms();
            for (int i = 0; forms != null && i < forms.Length; i++)
            {
                if (forms[i].Logic is ChapterForm || forms[i].Logic is SelectForm
                    || forms[i].Logic is LevelForm || forms[i].Logic is SettlementForm)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 初始化章节数据
        /// </summary>
        public void InitChapterInfo()
        {
            // Reset so that the first poll after loading treats a reachable network as a new
            // connection and requests server data.
            m_Online = false;
            // Also sets m_FullPath for the current user id, so calling this again after the id
            // changes switches to that user's file.
            string chapterJsonData = CheckOrCreateFile();
            try
            {
                m_ChapterInfos = JsonMapper.ToObject<ChapterInfos>(chapterJsonData);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("初始化章节时,转换Json数据失败,{0}", e));
                // Parse failure falls back to the bundled asset in memory; the unreadable file is
                // left on disk until the next save overwrites it.
                m_ChapterInfos = JsonMapper.ToObject<ChapterInfos>(m_ChapterInfoTextAsset.text);
            }
            InitChapterState();
            // Cancelling first keeps repeated calls from stacking several once-a-second polls.
            CancelInvoke("SyncChapterInfos");
            InvokeRepeating("SyncChapterInfos", 0f, 1f);
        }

        /// <summary>
        /// Returns the chapter JSON text for the current user and sets m_FullPath to
        /// persistentDataPath/&lt;user id&gt;/ChapterInfo.json, creating the folder when missing.
        /// </summary>
        private string CheckOrCreateFile()
        {
            string currentUserId = GameEntry.Setting.GetString("UserId", "NullValue");
            Debug.Log(string.Format("读取或创建章节信息文件时需要的用户ID:{0} {1:HH:mm:ss}", currentUserId,DateTime.Now));
            string workDirPath = Application.persistentDataPath + "/" + currentUserId + "/";
            if (!Directory.Exists(workDirPath))
            {
                Directory.CreateDirectory(workDirPath);
            }
            string originalPath = Application.persistentDataPath + "/" + currentUserId + "/ChapterInfo.txt";
            m_FullPath = string.Format("{0}/{1}/ChapterInfo.json", Application.persistentDataPath, currentUserId);
            // An older ChapterInfo.txt in the same folder is migrated: its text is copied to the
            // JSON path without a byte order mark and the txt file is deleted. This branch
            // therefore runs at most once per folder.
            if (File.Exists(originalPath))
            {
                string txtJsonData = File.ReadAllText(originalPath, Encoding.UTF8);
                File.WriteAllText(m_FullPath, txtJsonData, new UTF8Encoding(false));
                File.Delete(originalPath);
                return txtJsonData;
            }

            // Without a user id, the bundled asset is returned and no file is created. The
            // exception is developer mode with a JSON file already present in the NullValue
            // folder.
            if (currentUserId == "NullValue")
            {
                if (GameEntry.DroneMgr.DeveloperMode && File.Exists(m_FullPath))
                {
                    return File.ReadAllText(m_FullPath, Encoding.UTF8);
                }
                return m_ChapterInfoTextAsset.text;
            }
            if (File.Exists(m_FullPath))
            {
                return File.ReadAllText(m_FullPath, Encoding.UTF8);
            }
            // First run for a user: the file is seeded from the bundled asset.
            File.WriteAllText(m_FullPath, m_ChapterInfoTextAsset.text, new UTF8Encoding(false));
            DateTime oldDateTime;
            // The creation and last-write times are back-dated to a fixed early timestamp. Server
            // levels with any later modifiedTime then count as newer in CompareToLocalInfo.
            DateTime.TryParse("01/01/2023 09:00:00", out oldDateTime);
            FileInfo oldFileInfo = new FileInfo(m_FullPath);
            oldFileInfo.CreationTime=oldFileInfo.LastWriteTime= oldDateTime;
            return m_ChapterInfoTextAsset.text;
        }

        /// <summary>
        /// Overwrites each chapter's stored state by position only, using the rule described in
        /// SyncServerChapterInfo; star totals are not consulted here.
        /// </summary>
        private void InitChapterState()
        {
            int chapterLength = m_ChapterInfos.ChapterInfoList == null ? 0 : m_ChapterInfos.ChapterInfoList.Count;
            for (int i = 0; i < chapterLength; i++)
            {
                ChapterInfo chapter = m_ChapterInfos.ChapterInfoList[i];
                chapter.ChapterState = i == 0 ? 1 : (i == 1 ? (chapter.ChapterState == 0 || chapter.ChapterState == 3 ? 2 : chapter.ChapterState) : (i == 2 ? 3 : (i == 3 ? 3 : 1)));
                // The changed copy is written back into the list so the new state is kept.
                m_ChapterInfos.ChapterInfoList[i] = chapter;
            }
        }

        /// <summary>
        /// 获取某个章节的星星数量
        /// </summary>
        /// <param name="chapterStar"></param>
        /// <returns></returns>
        private int GetChapterStarNumber(ChapterInfo chapterStar)
        {
            // Sums level stars rather than reading the stored ChapterStarNumber; a null level list
            // gives 0.
            int currentChapterStarNumber = 0;
            for (int i = 0; chapterStar.LevelInfoList != null && i < chapterStar.LevelInfoList.Count; i++)
            {
                LevelInfo levelInfo = chapterStar.LevelInfoList[i];
                currentChapterStarNumber += levelInfo.LevelStarNumber;
            }
            return currentChapterStarNumber;
        }

        /// <summary>
        /// 获取章节星星的数据
        /// </summary>
        /// <returns></returns>
        public List<ChapterInfo> GetChapterStarList()
        {
            // Returns the live list, so callers that change it change the component's data. An
            // empty list is answered with a new empty instance instead.
            if (m_ChapterInfos.ChapterInfoList.Count > 0)
            {
                return m_ChapterInfos.ChapterInfoList;
            }
            else
            {
                return new List<ChapterInfo>(0);
            }
        }

        public List<LevelInfo> GetLevelStarList(int chapterId)
        {
            ChapterInfo chapterStar;
            // Unknown chapters and chapters with no levels both yield a new empty list, so callers
            // can check Count alone.
            if (!GetChapterStar(chapterId, out chapterStar))
            {
                return new List<LevelInfo>(0);
            }
            if ((chapterStar.LevelInfoList==null?0:chapterStar.LevelInfoList.Count) > 0)
            {
                return chapterStar.LevelInfoList;
            }
            else
            {
                return new List<LevelInfo>(0);
            }
        }

        /// <summary>
        /// 获取某个章节的数据
        /// </summary>
        /// <param name="chapterId">章节编号</param>
        /// <param name="chapterStar">章节的星星</param>
        /// <returns></returns>
        private bool GetChapterStar(int chapterId, out ChapterInfo chapterStar)
        {
            // Ids below 0 or above the chapter count are rejected without searching. With 3
            // chapters, id 4 fails at once while id 3 is still searched by ChapterID.
            chapterStar = default;
            int chapterListCount = m_ChapterInfos.ChapterInfoList.Count;
            if (chapterListCount <= 0 || chapterId < 0 || chapterId > chapterListCount)
            {
                return false;
            }
            // Find returns the first match, or the default value when none matches, which the
            // Exist call then reports.
            chapterStar = m_ChapterInfos.ChapterInfoList.Find(chapter =>
            {
                return chapterId == chapter.ChapterID;
            });
            return chapterStar.Exist();
        }
        /// <summary>
        /// 获取某个章节关卡的数据
        /// </summary>
        /// <param name="chapterStar">章节的数据</param>
        /// <param name="levelId">关卡编号</param>
        /// <param name="levelStar">关卡的星星</param>
        /// <returns></returns>
        private bool GetLevelStar(ChapterInfo chapterStar, int levelId, out LevelInfo levelStar)
        {
            levelStar = default;
            // A chapter with no levels, or a negative level id, fails before searching.
            if ((chapterStar.LevelInfoList == null ? 0 : chapterStar.LevelInfoList.Count) <= 0 || levelId < 0)
            {
                return false;
            }
            levelStar = chapterStar.LevelInfoList.Find(level =>
            {
                return level.LevelID == levelId;
            });
            return levelStar.Exist();
        }
        /// <summary>
        /// Goes through GetLevelStarList, so an unknown chapter and an empty chapter both return
        /// false, with levelStar left at its default.
        /// </summary>
        public bool GetLevelStar(int chapterId, int levelId, out LevelInfo levelStar)
        {
            levelStar = default(LevelInfo);
            var levelInfos = GetLevelStarList(chapterId);
            if (levelInfos.Count <= 0)
            {
                return false;
            }
            else
            {
                levelStar = levelInfos.Find(level =>
                {
                    return level.LevelID == levelId;
                });
                return levelStar.Exist();
            }
        }

        /// <summary>
        /// 获取章节的名称
        /// </summary>
        /// <param name="chapterId">章节编号</param>
        /// <returns>章节名称</returns>
        public string GetChapterName(int chapterId)
        {
            ChapterInfo chapterStar;
            // Returns null for an unknown chapter or an empty name.
            if (!GetChapterStar(chapterId, out chapterStar) || string.IsNullOrEmpty(chapterStar.ChapterName))
            {
                return null;
            }
            //GetString参数需要时文本编号而非文本内容
            return GameEntry.Localization.GetString(chapterStar.ChapterName);
        }

        /// <summary>
        /// Unknown ids map to ChapterState.None; otherwise the stored byte is cast directly to the
        /// enum.
        /// </summary>
        public ChapterState GetChapterState(int chapterId)
        {
            ChapterInfo chapterStar;
            if (!GetChapterStar(chapterId, out chapterStar))
            {
                return ChapterState.None;
            }
            return (ChapterState)chapterStar.ChapterState;
        }

        /// <summary>
        /// Adds each chapter's stored ChapterStarNumber, unlike GetChapterStarNumber(int), which
        /// recomputes from level stars. The two agree only while the stored totals are kept in
        /// step.
        /// </summary>
        public int GetAllChapterStarNumber()
        {
            int chapterLength = m_ChapterInfos.ChapterInfoList.Count;
            int currentStarTotal = 0;
            for (int i = 0; i < chapterLength; i++)
            {
                ChapterInfo chapter = m_ChapterInfos.ChapterInfoList[i];
                currentStarTotal += chapter.ChapterStarNumber;
            }
            return currentStarTotal;
        }

        /// <summary>
        /// Returns the stored full-star total, or 0 for an unknown chapter id.
        /// </summary>
        public int GetChapterFullStarNumber(int chapterId)
        {
            ChapterInfo chapterStar;
            if (!GetChapterStar(chapterId, out chapterStar))
            {
                return 0;
            }
            return chapterStar.ChapterFullNumber;
        }
        /// <summary>
        /// Recomputes the total from current level stars; an unknown chapter gives 0.
        /// </summary>
        public int GetChapterStarNumber(int chapterId)
        {
            int currentChapterStarNumber = 0;
            ChapterInfo chapterStarInfo;
            if (!GetChapterStar(chapterId, out chapterStarInfo))
            {
                return currentChapterStarNumber;
            }
            for (int i = 0; chapterStarInfo.LevelInfoList != null && i < chapterStarInfo.LevelInfoList.Count; i++)
            {
                LevelInfo levelInfo = chapterStarInfo.LevelInfoList[i];
                currentChapterStarNumber += levelInfo.LevelStarNumber;
            }
            return currentChapterStarNumber;
        }

        /// <summary>
        /// Records one level result. Unknown chapter or level ids return without saving anything.
        /// </summary>
        public void UpdateChapterInfos(int chapterId, int levelId, int levelStarNumber, string blockJsonData)
        {
            ChapterInfo chapter;
            if (!GetChapterStar(chapterId, out chapter))
                return;
            LevelInfo level;
            if (!GetLevelStar(chapter, levelId, out level) || chapter.LevelInfoList == null)
                return;
            // The block JSON is always replaced, even when the new star count does not beat the
            // record.
            level.BlockJsonData = blockJsonData;
            int levelIndex = chapter.LevelInfoList.FindIndex(levelStar =>
            {
                return levelStar.LevelID == levelId;
            });
            if (levelIndex < 0) return;
            int chapterIndex = m_ChapterInfos.ChapterInfoList.FindIndex(chapterStar =>
            {
                return chapterStar.ChapterID == chapterId;
            });
            // Chapter states are advanced before this result's stars are added, so the unlock
            // check counts stars as they stood before this call.
            UpdateAllChaptersState();
            // Success follows this result alone: zero or fewer stars marks the level as not
            // successful, even if it was successful before.
            if (levelStarNumber <= 0)
                level.Success = false;
            else
                level.Success = true;
            //当前分数不超记录,更新章节信息
            if (levelStarNumber <= level.LevelStarNumber)
            {
                // The star record stays as it was; only the block JSON and success are saved.
                chapter.LevelInfoList[levelIndex] = level;
                m_ChapterInfos.ChapterInfoList[chapterIndex] = chapter;
                OverWriteChapterInfos();
                return;
            }
            // Only the improvement is added, to both the level and the chapter total. For example,
            // a record of 1 and a new result of 3 give a difference of 2, leaving the level at 3
            // and the chapter total 2 higher.
            int starNumberDiff = levelStarNumber - level.LevelStarNumber;
            level.LevelStarNumber += starNumberDiff;
            chapter.ChapterStarNumber += starNumberDiff;
            chapter.LevelInfoList[levelIndex] = level;
            m_ChapterInfos.ChapterInfoList[chapterIndex] = chapter;
            OverWriteChapterInfos();
        }

        /// <summary>
        /// Walks chapters in list order, keeping running sums of full and earned stars for the
        /// chapters before the current one. Only indexes 0 and 1 can change, each by one step
        /// through UpdateCurrentChapterState, and index 0 always qualifies because both sums start
        /// at 0. Example: chapter 0 with 30 full stars and 24 earned gives a threshold of floor(30
        /// × 0.8) = 24, so chapter 1 advances one step.
        /// </summary>
        private void UpdateAllChaptersState()
        {
            int chapterLength = m_ChapterInfos.ChapterInfoList.Count;
            int fullStarNumber = 0;
            int totalStarNumber = 0;
            int needUnlockStarNumber = 0;
            for (int i = 0; i < chapterLength; i++)
            {
                ChapterInfo chapter = m_ChapterInfos.ChapterInfoList[i];
                //按章节索引的大小顺序,只更新当下章节及下一章节的状态
                bool needUpdateChapterState = totalStarNumber >= needUnlockStarNumber && i <= 1;
                int currentChapterId = chapter.ChapterID;
                ChapterState currentChapterState = (ChapterState)chapter.ChapterState;
                // A chapter moves at most one step per call, so going from Locked to Unlocked
                // takes more than one call.
                chapter.ChapterState = (byte)(needUpdateChapterState ? UpdateCurrentChapterState(currentChapterState) : currentChapterState);
                fullStarNumber += GetChapterFullStarNumber(currentChapterId);
                totalStarNumber += GetChapterStarNumber(currentChapterId);
                needUnlockStarNumber = Mathf.FloorToInt(fullStarNumber * 0.8f); //从当前章节向上的各章节满星数量之和的80%
                m_ChapterInfos.ChapterInfoList[i] = chapter;
            }
        }

        /// <summary>
        /// Advances a state by one step: CommingSoon to Locked, Locked to Unlocking, Unlocking to
        /// Unlocked. Every other state, including Unlocked, is returned unchanged.
        /// </summary>
        private ChapterState UpdateCurrentChapterState(ChapterState chapterState)
        {
            ChapterState temp = chapterState;
            switch (chapterState)
            {
                case ChapterState.CommingSoon:
                    temp = ChapterState.Locked;
                    break;
                case ChapterState.Locked:
                    temp = ChapterState.Unlocking;
                    break;
                case ChapterState.Unlocking:
                    temp = ChapterState.Unlocked;
                    break;
                default:
                    break;
            }
            return temp;
        }

        /// <summary>
        /// 获取解锁该章节所需要的星星数量
        /// </summary>
        /// <param name="chapterId">章节编号</param>
        /// <returns>解锁所需星星数量</returns>
        public int GetUnlockChapterNeedStarNumber(int chapterId)
        {
            // Returns 60 both for an unknown chapter and for any chapter that is not Locked. Only
            // a Locked chapter gets a computed shortfall.
            int chapterIndex = m_ChapterInfos.ChapterInfoList.FindIndex(chapter =>
            {
                return chapterId == chapter.ChapterID;
            });
            if (chapterIndex < 0)
            {
                //没有找到该章节信息
                return 60;
            }
            if (GetChapterState(chapterId) != ChapterState.Locked)
            {
                //所查询的章节已经不是锁定状态
                return 60;
            }
            int fullStarNumber = 0;
            int totalStarNumber = 0;
            // Sums full and earned stars over every chapter before this one in list order, not
            // just the previous chapter.
            for (int i = 0; i < chapterIndex; i++)
            {
                int currentChapterId = m_ChapterInfos.ChapterInfoList[i].ChapterID;
                fullStarNumber += GetChapterFullStarNumber(currentChapterId);
                totalStarNumber += GetChapterStarNumber(currentChapterId);
            }
            int crtStarNumber = Mathf.FloorToInt(fullStarNumber * 0.8f);    //从当前章节向上的各章节满星数量之和的80%
            if (crtStarNumber <= totalStarNumber)
            {
                return 0;
            }
            // Shortfall to the 80% threshold. For example, earlier chapters with 50 full stars and
            // 30 earned give floor(50 × 0.8) = 40, so 10 more are needed.
            return crtStarNumber - totalStarNumber;
        }

        /// <summary>
        /// 强制覆写章节状态
        /// </summary>
        /// <param name="chapterId"></param>
        /// <param name="chapterState"></param>
        public void OverWriteChapterState(int chapterId, ChapterState chapterState = ChapterState.Unlocked)
        {
            // Index 0 and a missing chapter (index -1) both return without any change.
            int chapterIndex = m_ChapterInfos.ChapterInfoList.FindIndex(chapter =>
            {
                return chapterId == chapter.ChapterID;
            });
            //第一章无需该操作,且不存在锁定状态
            if (chapterIndex <= 0)
            {
                return;
            }
            ChapterInfo chapter = m_ChapterInfos.ChapterInfoList[chapterIndex];
            chapter.ChapterState = (byte)chapterState;
            m_ChapterInfos.ChapterInfoList[chapterIndex] = chapter;
            // The forced state is saved to the file at once.
            OverWriteChapterInfos();
        }

        /// <summary>
        /// Serializes the whole in-memory data and replaces the file at m_FullPath, the path chosen
        /// by the last CheckOrCreateFile call. The folder created here is the current user's.
        /// </summary>
        private void OverWriteChapterInfos()
        {
            try
            {
                //将当前数据覆写到文件
                string json = JsonMapper.ToJson(m_ChapterInfos);
                string currentUserId = GameEntry.Setting.GetString("UserId", "NullValue");
                string workDirPath = Application.persistentDataPath + "/" + currentUserId + "/";
                if (!Directory.Exists(workDirPath))
                {
                    Directory.CreateDirectory(workDirPath);
                }
                // Written without a byte order mark, as CheckOrCreateFile does. The file's
                // last-write time becomes the time of this write, which later feeds
                // CompareToLocalInfo.
                File.WriteAllText(m_FullPath, json, new UTF8Encoding(false));
            }
            catch (Exception e)
            {
                // Serialization and IO errors are logged and swallowed, so callers continue with
                // the in-memory data even when saving failed.
                Debug.LogWarning("覆写章节信息文件内容异常! " + e.Message);
            }
        }
    }
}
