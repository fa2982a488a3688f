/*
 * Hosts the UWB base-station server for the game. It caches the latest system info, station
 * positions and scan-device responses that its listeners push in, and answers status, geometry and
 * firmware questions from that cached state. Start builds and starts the server, then registers
 * listeners that overwrite the cached fields whenever matching messages arrive, so the query
 * methods read whatever the last message left behind. Geometry checks turn StationPostions into
 * side lengths and compare them with the dance flight range from GameEntry.ExternalData, using
 * DanceModeRangeUtils.GetInfo to derive the required anchor spacing. SendUpgradeStation drives a
 * fixed, delay-paced sequence of mode commands and firmware chunks through the same server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using GameFramework;
using GameFramework.Localization;
using MAVLink;
using NetMsgg.Common.Abstractions;
using NetMsgg.Sever;
using StationMessage;
using UnityEngine;
using UnityEngine.Events;
using UnityGameFramework.Runtime;
using Debug = UnityEngine.Debug;

namespace GameMain
{
    public class StationModule : GameFrameworkComponent
    {
        /// <summary>
        /// Created in Start; IsStationOnline, LastUwbTime and UwbState fall back to offline or
        /// default values while it is still null.
        /// </summary>
        private UwbServer m_UWBServer;

        /// <summary>
        /// Serialized so it shows in the inspector, but replaced wholesale by the UWBSystemInfos
        /// listener each time the server delivers one; its StationInfos supplies the station count
        /// used by the status, range, version and scan checks.
        /// </summary>
        [Header("基站系统信息")][SerializeField] private UWBSystemInfos m_UWBSystemInfos;

        /// <summary>
        /// Replaced by the UWBPositionInfoResponse listener; GetDistanceBetweenStations remaps
        /// these indices into a loop, and CheckPosition reads entries 0 to 3.
        /// </summary>
        [SerializeField][Tooltip("各个基站的位置")] private Vector3[] m_StationPositions;

        /// <summary>
        /// Snapshot of m_ScanDeviceResponseDict sorted by DeviceNumber, rebuilt after each accepted
        /// scan response and set to null by ResetScanDeviceResponses.
        /// </summary>
        [Header("扫描设备信息")] [SerializeField] private ScanDeviceResponse[] m_ScanDeviceResponses;

        /// <summary>
        /// Keyed by the first two UUID elements, so repeated responses from the same device replace
        /// each other instead of piling up.
        /// </summary>
        private readonly ConcurrentDictionary<string, ScanDeviceResponse>
            m_ScanDeviceResponseDict = new ConcurrentDictionary<string, ScanDeviceResponse>();

        /// <summary>
        /// True only after Start has created the server and it reports Connected; the status checks
        /// return all-false tuples otherwise.
        /// </summary>
        public bool IsStationOnline
        {
            get { return m_UWBServer != null && m_UWBServer.UwbState == UwbServerState.Connected; }
        }
        /// <summary>
        /// Unity calls Start once before the component's first frame update, so the server exists
        /// from then on.
        /// </summary>
        private void Start()
        {
            StartUwbSever();
        }

        private void StartUwbSever()
        {
            // Builds the server listening on TCP 8887 and UDP 8089 with four packet handler types;
            // GetPacketHandler later looks handlers up on this same instance.
            m_UWBServer = new UwbServerBuilder()
                .UseTcp(8887)
                .UseUdp(8089)
                .RegisterPacketHandler<StationPacketHandler_0xAA>()
                .RegisterPacketHandler<StationPacketHandler_0x54>()
                .RegisterPacketHandler<StationPacketHandler_0x68>()
                .RegisterPacketHandler<StationPacketHandler_0x7B>()
                .Build();
            // Routes the server's plain log lines to the Unity console and its errors to the
            // framework's Log.Error.
            m_UWBServer.logger = str => { Debug.Log(str); };
            m_UWBServer.errorLogger = str => { Log.Error(str); };
            m_UWBServer.SeverTimeoutSeconds = 10000;
            // Listeners are attached after Start, on the same server instance that AddListener and
            // RemoveListener later wrap.
            m_UWBServer.Start();

            // Replaces the whole cached struct, so readers see either the previous or the new
            // StationInfos array, never a merge of the two.
            m_UWBServer.AddListener<UWBSystemInfos>((msg) => {  //AddListner 是一个回调，传进一个数据，它会在监听的服务器的消息中返回结构体
                m_UWBSystemInfos = (UWBSystemInfos)msg;
            });

            m_UWBServer.AddListener<UWBPositionInfoResponse>((msg) => {
                var infos = (UWBPositionInfoResponse)msg;
                // Positions are replaced, not merged, so a message with a different count changes
                // StationPostions.Length and can make GetDistanceBetweenStations return null until
                // the count matches the layout again.
                m_StationPositions = infos.GetVPostions();
            });

            m_UWBServer.AddListener<ScanDeviceResponse>((msg) => {
                var scanDeviceResponse = (ScanDeviceResponse)msg;
                // Responses with DeviceType 0 are dropped before they reach the cache.
                if (scanDeviceResponse.DeviceType == 0)
                {
                    return;
                }

                // The key is the text of UUID[0] followed directly by the text of UUID[1].
                string key = $"{scanDeviceResponse.UUID[0]}{scanDeviceResponse.UUID[1]}";

                // 1. 检查键是否存在 2. 尝试原子性地添加或更新键值对
                if (m_ScanDeviceResponseDict.TryGetValue(key, out _))
                {
                    // 如果键已存在，更新值
                    m_ScanDeviceResponseDict[key] = scanDeviceResponse;
                }
                else
                {
                    // 如果键不存在，添加键值对
                    m_ScanDeviceResponseDict.TryAdd(key, scanDeviceResponse);
                }

                // More cached devices than the latest StationInfos lists makes the cache start
                // over: dictionary and array are cleared and this response is not kept either.
                // Example: with 4 stations, a fifth distinct key empties everything, and the list
                // refills as devices report again.
                if (m_ScanDeviceResponseDict.Count > UWBSystemInfos.StationInfos.Length)
                {
                    ResetScanDeviceResponses();
                    return;
                }

                // Sorted by DeviceNumber, so ScanDeviceResponses keeps the same order however
                // responses arrive.
                m_ScanDeviceResponses = m_ScanDeviceResponseDict.Values
                    .OrderBy(pair => pair.DeviceNumber)
                    .ToArray();
            });
        }

        /// <summary>
        /// Thin pass-throughs to the server's listener registry; the callback receives the message
        /// boxed as object, and the listeners in StartUwbSever show it being cast back to T.
        /// </summary>
        internal void AddListener<T>(UnityAction<object> action) where T : struct
        {
            m_UWBServer.AddListener<T>(action);
        }

        internal void RemoveListener<T>(UnityAction<object> action) where T : struct
        {
            m_UWBServer.RemoveListener<T>(action);
        }

        /// <summary>
        /// Awaits the next message of type T; unlike SendAndWait it sends nothing and sets no
        /// timeout of its own.
        /// </summary>
        internal async UniTask<T> GetMessage<T>(CancellationToken token)
        {
            return await m_UWBServer.WaitMsg<T>(token);
        }

        internal IPacketHandler GetPacketHandler<T>()
        {
            return m_UWBServer.GetPacketHandler<T>();
        }

        public UWBSystemInfos UWBSystemInfos => m_UWBSystemInfos;

        /// <summary>
        /// Reads the band from the cached system info, so it is the struct's default until the
        /// first UWBSystemInfos arrives.
        /// </summary>
        public byte CurrentBand => m_UWBSystemInfos.CurrentBand;

        public bool StationCalibrated { get; private set; }

        public Vector3[] StationPostions => m_StationPositions;

        /// <summary>
        /// new DateTime() is DateTime.MinValue, returned while no server exists.
        /// </summary>
        public DateTime LastUwbTime => m_UWBServer == null ? new DateTime() : m_UWBServer.lastConnectTime;

        /// <summary>
        /// Boxed as object; reports Stop before Start has created the server.
        /// </summary>
        public object UwbState => m_UWBServer == null ? UwbServerState.Stop : m_UWBServer.UwbState;


        /// <summary>
        /// StationCalibrated is only set through this method and feeds the sixth value of
        /// CheckAllStationStatus.
        /// </summary>
        public void SetStationCalibrated(bool success)
        {
            StationCalibrated = success;
        }

        public void SendStruct<T>(T obj) where T : struct
        {
            m_UWBServer.SendStruct_Tcp(obj,true);
        }

        /// <summary>
        /// Passes true as the second argument; the firmware tool in SendUpgradeStation calls
        /// m_UWBServer.SendBytes with false instead.
        /// </summary>
        public void SendBytes(byte[] obj)
        {
            m_UWBServer.SendBytes(obj,true);
        }

        /// <summary>
        /// Sends sendMsg and waits 200 ms for a T reply, retrying only on TimeoutException by
        /// calling itself with cnt + 1; any other exception is rethrown at once. Starting from cnt
        /// 0, attempts run with cnt 0 through 51, so up to 52 sends and about 10.4 s of waiting
        /// before the last timeout is rethrown.
        /// </summary>
        public async UniTask<T> LoopPollMsg<T, U>(U sendMsg, CancellationToken token, int cnt = 0) where T : struct where U : struct
        {
            try
            {
                return await SendAndWait<T, U>(sendMsg, token, TimeSpan.FromMilliseconds(200));
            }
            catch (Exception e)
            {
                if (cnt > 50)
                {
                    throw e;
                }
                if (e is TimeoutException)
                {
                    cnt++;
                    return await LoopPollMsg<T, U>(sendMsg, token, cnt);
                }
                throw e;
            }
        }

        /// <summary>
        /// The server pairs the send with a wait for T limited by timeSpan; LoopPollMsg retries
        /// only when this call fails with TimeoutException.
        /// </summary>
        internal async UniTask<T> SendAndWait<T, U>(U sendMsg, CancellationToken token, TimeSpan timeSpan) where T : struct where U : struct
        {
            return await m_UWBServer.SendAndWait<T, U>(sendMsg, token, timeSpan);
        }

        /// <summary>
        /// Returns the side lengths of the closed loop formed by visiting stations in a fixed order
        /// for the layout, or null when stationCapacity is 0 or differs from the number of cached
        /// positions. Capacity 4 and 6 have their own order; any other value uses the 8-station
        /// order.
        /// </summary>
        public float[] GetDistanceBetweenStations(int stationCapacity)
        {
            if (stationCapacity == 0 || (StationPostions == null ? 0 : StationPostions.Length) != stationCapacity)
            {
                return null;
            }

            // Each order starts and ends at station 0, so N stations give N+1 entries and N
            // consecutive distances. For 4 the sides are 0-1, 1-2, 2-3, 3-0; for 6 the loop is
            // 0,1,4,2,3,5; for 8 it is 0,4,1,5,2,6,3,7.
            byte[] order4 = { 0, 1, 2, 3, 0 };
            byte[] order6 = { 0, 1, 4, 2, 3, 5, 0 };
            byte[] order8 = { 0, 4, 1, 5, 2, 6, 3, 7, 0 };
            byte[] order = stationCapacity == 6 ? order6 : stationCapacity == 4 ? order4 : order8;

            var tempPositions = new Vector3[order.Length];
            for (var i = 0; i < order.Length; i++)
            {
                tempPositions[i] = StationPostions[order[i]];
            }

            // Select's index counts within the skipped sequence, so value is tempPositions[index +
            // 1] and the distance is to the entry before it; Vector3.Distance uses all three axes.
            return tempPositions.Skip(1)
                .Select((value, index) => Vector3.Distance(value, tempPositions[index]))
                .ToArray();
        }

        /// <summary>
        /// Returns (all online, all power at least 20, all versions equal, true, true,
        /// StationCalibrated); every value is false while offline or before any system info with
        /// StationInfos has arrived.
        /// </summary>
        public (bool, bool, bool, bool, bool, bool) CheckAllStationStatus()
        {
            if (!IsStationOnline || m_UWBSystemInfos.StationInfos == null)
            {
                return (false, false, false, false, false, false);
            }

            var stationInfos = m_UWBSystemInfos.StationInfos;
            var allOnline = true;
            var allPowerEnough = true;
            var allVersionSame = true;
            var lastVersion = stationInfos[0].UWBSoftwareVersion;
            for (var i = 0; i < stationInfos.Length; i++)
            {
                var info = stationInfos[i];
                // Status packs the online flag in bit 7 and a power level in bits 0 to 6. Example:
                // 0x9E has bit 7 set and low bits 0x1E = 30, so online with enough power; 0x0A is
                // offline with power 10.
                var status = info.Status;
                // Each all-flag stops being evaluated once it is false, so a single failing
                // station decides it.
                if (allOnline)
                {
                    allOnline = (status >> 7 & 1) == 1;
                }

                // The low 7 bits range 0 to 127 and are clamped to 100 before the threshold of 20.
                var power = Mathf.Clamp(status & 0x7F, 0, 100);
                if (allPowerEnough)
                {
                    allPowerEnough = power >= 20;
                }

                // Each version is compared with the previous station's, so a chain of equal
                // neighbours means all are equal; station 0 is compared with itself first, so a
                // null version there already makes the result false.
                if (allVersionSame)
                {
                    var version = info.UWBSoftwareVersion;
                    allVersionSame = lastVersion != null && version != null && lastVersion.SequenceEqual(version);
                    lastVersion = info.UWBSoftwareVersion;
                }
            }

            // The fourth and fifth values are always true here.
            return (allOnline, allPowerEnough, allVersionSame, true, true, StationCalibrated);
        }

        /// <summary>
        /// Uses the same bit layout as CheckAllStationStatus for one station, but compares the
        /// version with station 0's rather than a neighbour's; an out-of-range stationID gives all
        /// false.
        /// </summary>
        public (bool, bool, bool, bool, bool) CheckStationStatus(int stationID)
        {
            if (!IsStationOnline || m_UWBSystemInfos.StationInfos == null || stationID < 0 || stationID >= m_UWBSystemInfos.StationInfos.Length)
            {
                return (false, false, false, false, false);
            }

            var stationInfos = m_UWBSystemInfos.StationInfos;
            var firstVersion = stationInfos[0].UWBSoftwareVersion;
            var info = stationInfos[stationID];
            var status = info.Status;
            var online = (status >> 7 & 1) == 1;
            var powerEnough = Mathf.Clamp(status & 0x7F, 0, 100) >= 20;
            var version = info.UWBSoftwareVersion;
            var versionSame = firstVersion != null && version != null && firstVersion.SequenceEqual(version);
            return (online, powerEnough, versionSame, true, true);
        }

        /// <summary>
        /// Compares the dance area from ExternalData with the loop side lengths. Returns 1 when
        /// data is missing or the dance exceeds the station span on either axis, -1 when it exceeds
        /// neither but is smaller on at least one, and 0 only when both match exactly.
        /// </summary>
        public int CheckStationRangeStatus(string danceStepFolderPath)
        {
            int stationCount = UWBSystemInfos.StationInfos == null ? 0 : UWBSystemInfos.StationInfos.Length;
            // Rounds the station count up to a supported layout: 1 to 4 gives 4, 5 or 6 gives 6,
            // more gives 8. With 5 stations and five cached positions the capacity 6 mismatches,
            // GetDistanceBetweenStations returns null and the method returns 1.
            int stationCapacity = stationCount == 0 ? 0 : stationCount <= 4 ? 4 : stationCount <= 6 ? 6 : 8;
            // Only the second and third outputs are used here, as danceX and danceY.
            GameEntry.ExternalData.GetDanceStepFlightRange(danceStepFolderPath, Vector2.zero, out int _, out float danceX, out float danceY, out float _);
            var distances = GetDistanceBetweenStations(stationCapacity);
            if (stationCapacity == 0 || distances == null || distances.Length == 0 || distances.Length != stationCapacity)
            {
                return 1;
            }

            // Each axis takes the shorter of its opposite sides. For 4 stations sides 0-1 and 2-3
            // give X, 1-2 and 3-0 give Y. For 6, X compares sides 0-1 and 2-3 while Y compares
            // runs 1-4-2 and 3-5-0; for 8, X compares runs 0-4-1 and 2-6-3, Y runs 1-5-2 and
            // 3-7-0.
            float stationX;
            float stationY;
            if (stationCapacity == 4)
            {
                stationX = Mathf.Min(distances[0], distances[2]);
                stationY = Mathf.Min(distances[1], distances[3]);
            }
            else if (stationCapacity == 6)
            {
                stationX = Mathf.Min(distances[0], distances[3]);
                stationY = Mathf.Min(distances[1] + distances[2], distances[4] + distances[5]);
            }
            else
            {
                stationX = Mathf.Min(distances[0] + distances[1], distances[4] + distances[5]);
                stationY = Mathf.Min(distances[2] + distances[3], distances[6] + distances[7]);
            }

            // Exceeding on either axis wins over being smaller on the other: danceX 7 against
            // stationX 6 returns 1 even when danceY is below stationY.
            if (danceX > stationX || danceY > stationY)
            {
                return 1;
            }
            if (danceX < stationX || danceY < stationY)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sends an empty mavlink_console_t three times 100 ms apart on a thread-pool task that is
        /// not awaited, while the caller waits for any mavlink_console_t from the server and
        /// returns 1 as soon as one arrives. The token reaches the background task, its delays and
        /// the wait.
        /// </summary>
        public async UniTask<float> UpgradeStation(CancellationToken token)
        {
            UniTask.RunOnThreadPool(async () =>
            {
                var header = new mavlink_console_t();
                for (var i = 0; i < 3; i++)
                {
                    m_UWBServer.SendStruct_Tcp(header, true);
                    await UniTask.Delay(100, cancellationToken: token);
                }
            }, cancellationToken: token).Forget();
            await m_UWBServer.WaitMsg<mavlink_console_t>(token);
            return 1;
        }

        /// <summary>
        /// Wraps the private overload and returns (passed, grade, deviation). An exception thrown
        /// outside CheckPosition, such as from ExternalData or GetInfo, is logged and becomes
        /// (false, 4, 0).
        /// </summary>
        public (bool, int, float) CheckStationPostion(string DanceStepFolderPath)
        {
            try
            {
                var result = CheckStationPostion(StationPostions, DanceStepFolderPath, out var res, out var dev);

                return (result, res, dev);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return (false, 4, 0);
            }
        }

        /// <summary>
        /// Builds the required spacing from the flight range with each float output divided by 100,
        /// DanceZLen fixed at 1 and 0.5 added on each axis. The third output (height here) becomes
        /// DanceXLen and the second (anchor_length) DanceYLen; the int output is not used.
        /// </summary>
        bool CheckStationPostion(Vector3[] stationPostions, string danceStepFolderPath, out int result, out float dev)
        {
            GameEntry.ExternalData.GetDanceStepFlightRange(danceStepFolderPath, Vector2.zero, out var anchor_width, out var anchor_length, out var height, out var minHeight);
            var mDeviceStationRange = DanceModeRangeUtils.GetInfo(height / 100,
                anchor_length / 100, 1f, minHeight / 100, 0.5f, 0.5f);
            // An exception inside CheckPosition, for example from fewer than four positions or a
            // null array, is logged and reported as result -1 with deviation 0.
            try
            {
                return CheckPosition(mDeviceStationRange, stationPostions,
                    out result, out dev);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                result = -1;
                dev = 0;
                return false;
            }
        }

        /// <summary>
        /// Reads only stations 0 to 3 and only their x and y, so height differences do not count. X
        /// is the mean of the 0-3 and 1-2 spans, Y the mean of the 0-1 and 3-2 spans.
        /// </summary>
        bool CheckPosition(DeviceStationRange mDeviceStationRange, Vector3[] locations, out int result, out float dev)
        {
            // 一号基站、四号基站
            float disX = ((float)Math.Sqrt(Math.Pow(locations[0].x - locations[3].x, 2) +
                Math.Pow(locations[0].y - locations[3].y, 2)) +
                (float)Math.Sqrt(Math.Pow(locations[1].x - locations[2].x, 2) +
                    Math.Pow(locations[1].y - locations[2].y, 2))) / 2f;
            // 一号基站、二号基站
            float disY = ((float)Math.Sqrt(Math.Pow(locations[0].x - locations[1].x, 2) +
                Math.Pow(locations[0].y - locations[1].y, 2)) +
                (float)Math.Sqrt(Math.Pow(locations[3].x - locations[2].x, 2) +
                    Math.Pow(locations[3].y - locations[2].y, 2))) / 2f;
            Debug.Log($"stationX={disX}, stationY={disY}");

            // A negative difference means the stations are farther apart than required and is
            // graded by its absolute size; a non-negative one means they are closer and is graded
            // as a fraction of the required length.
            float disXDiff = mDeviceStationRange.AnchorXLen - disX;
            float disYDiff = mDeviceStationRange.AnchorYLen - disY;
            // dev keeps its sign and reports the X difference unless the Y difference is larger in
            // magnitude.
            dev = disXDiff;
            int disXCheck;
            // Example with AnchorXLen 6: disX 6.4 gives -0.4 and grade 1, disX 7 gives -1 and
            // grade 2, disX 8 gives -2 and grade 3; disX 5.5 gives 0.5/6 ≈ 0.083 and grade 1, disX
            // 5 gives 1/6 ≈ 0.167 and grade 2, disX 4.5 gives 0.25 and grade 4.
            if (disXDiff < 0f)
            {
                // 大于右边界
                if (Math.Abs(disXDiff) <= 0.5)
                {
                    disXCheck = 1;
                }
                else if (Math.Abs(disXDiff) <= 1.5)
                {
                    disXCheck = 2;
                }
                else
                {
                    disXCheck = 3;
                }
            }
            else
            {
                if (disXDiff / mDeviceStationRange.AnchorXLen <= 0.1f)
                {
                    disXCheck = 1;
                }
                else if (disXDiff / mDeviceStationRange.AnchorXLen <= 0.2f)
                {
                    disXCheck = 2;
                }
                else
                {
                    disXCheck = 4;
                }
            }

            // Compared after X is graded, so dev ends with the larger-magnitude difference of the
            // two axes; a tie keeps X.
            if (Mathf.Abs(disYDiff) > Mathf.Abs(disXDiff))
            {
                dev = disYDiff;
            }
            int disYCheck;
            if (disYDiff < 0f)
            {
                // 大于右边界
                if (Math.Abs(disYDiff) <= 0.5)
                {
                    disYCheck = 1;
                }
                else if (Math.Abs(disYDiff) <= 1.5)
                {
                    disYCheck = 2;
                }
                else
                {
                    disYCheck = 3;
                }
            }
            else
            {
                if (disYDiff / mDeviceStationRange.AnchorYLen <= 0.1f)
                {
                    disYCheck = 1;
                }
                else if (disYDiff / mDeviceStationRange.AnchorYLen <= 0.2f)
                {
                    disYCheck = 2;
                }
                else
                {
                    disYCheck = 4;
                }
            }
            // The worse axis decides; only grade 4, stations closer than required by more than 20
            // percent, makes the check fail, while being too far apart never does.
            result = Math.Max(disXCheck, disYCheck);
            return result <= 3;
        }

        #region 扫频机
        /// <summary>
        /// Null until the first accepted scan response and again after each reset.
        /// </summary>
        public ScanDeviceResponse[] ScanDeviceResponses => m_ScanDeviceResponses;

        /// <summary>
        /// Linear search of the cache by DeviceNumber; returns null when the cache is empty or no
        /// entry matches.
        /// </summary>
        public ScanDeviceResponse? GetScanDeviceResponseByDeviceNumber(ushort deviceNumber)
        {
            if (m_ScanDeviceResponseDict.Count == 0)
            {
                return null;
            }

            var keyValuePair = m_ScanDeviceResponseDict.FirstOrDefault(keyValuePair => keyValuePair.Value.DeviceNumber == deviceNumber);

            // FirstOrDefault yields the default pair, whose key is null, when nothing matches;
            // ConcurrentDictionary never stores a null key, so this equality holds only in the
            // not-found case.
            if (keyValuePair.Equals(default(KeyValuePair<string, ScanDeviceResponse>)))
            {
                return null;
            }
            return keyValuePair.Value;
        }

        /// <summary>
        /// Also called by the scan listener when more devices than stations are cached.
        /// </summary>
        public void ResetScanDeviceResponses()
        {
            m_ScanDeviceResponseDict.Clear();
            m_ScanDeviceResponses = null;
        }
        #endregion

        #region OTA
        /// <summary>
        /// Returns -1 unless there are at least four stations and an even count, or when any
        /// version is not exactly 4 elements long; otherwise 1 if any version differs from station
        /// 0's and 0 if all match. Example: six stations with 4-element versions where only station
        /// 3 differs gives 1.
        /// </summary>
        public int CheckStationVersion()
        {
            if (m_UWBSystemInfos.StationInfos is not { Length: >= 4 }
                                     || m_UWBSystemInfos.StationInfos.Length % 2 != 0)
            {
                return -1;
            }

            var stationInfos = m_UWBSystemInfos.StationInfos;

            var firstStation = stationInfos[0].UWBSoftwareVersion;
            var stationCheck = 0;

            for (var i = 0; i < stationInfos.Length; i++)
            {
                var info = stationInfos[i].UWBSoftwareVersion;

                // 检查当前版本是否与第一个版本不同
                if (firstStation is not { Length: 4 } || info is not { Length: 4 })
                {
                    // Once -1 is set the comparison below is skipped for the rest of the loop, and
                    // a later invalid entry can still turn an earlier 1 into -1.
                    stationCheck = -1;
                }
                if (stationCheck != -1 && !firstStation.SequenceEqual(info))
                {
                    stationCheck = 1;
                }
            }

            return stationCheck;
        }

        public float StationHeight { get; set; } = 1.5f;

        private CancellationTokenSource m_UpgradTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Caller cannot await this (async void), and every step is paced by fixed delays rather
        /// than replies: state command, mode 0x01, first update pass, second pass, then mode 0x00.
        /// The fixed waits add up to 4 s plus 100 ms per chunk accepted in each pass.
        /// </summary>
        public async void SendUpgradeStation(string filePath, bool downgrade)
        {
            var upgradeStep = 1;
            Debug.Log($"开始升级基站固件! {DateTime.Now:HH:mm:ss:fff}");
            if (m_UpgradTokenSource.IsCancellationRequested)
            {
                m_UpgradTokenSource.Cancel();
                m_UpgradTokenSource = new CancellationTokenSource();
            }

            //切换设备状态
            byte[] upgradeStateCommand = StationMessage.StationCommand.GeneratorStationUpgradeState(0);
            SendBytes(upgradeStateCommand);

            Debug.Log($"升级基站固件第{upgradeStep++}步: 切换基站状态! {DateTime.Now:HH:mm:ss:fff}");
            await UniTask.Delay(1000);

            Debug.Log($"升级基站固件第{upgradeStep++}步: 切换至数传模式! {DateTime.Now:HH:mm:ss:fff}");
            byte[] switchStationMode = StationMessage.StationCommand.GeneratorSwitchStationMode(0x01);
            SendBytes(switchStationMode);
            await UniTask.Delay(1000);

            // The tool sends through m_UWBServer.SendBytes with false, unlike this class's
            // SendBytes, which passes true.
            var tool = new UWBFirmwareUpdate.ElrilorMiniUWBFirmwareUpdateTool(filePath, downgrade, data => m_UWBServer.SendBytes(data, false));

            Debug.Log($"升级基站固件第{upgradeStep++}步: 更新其他基站固件，发启动升级的指令，然后等待1秒! {DateTime.Now:HH:mm:ss:fff}");
            // The first pass sets only the first of the six UpdateAllNew flags, which the log
            // labels as updating the other stations. SendUpdateCmdAsync is not awaited, so the 1 s
            // delay is what separates the start command from the first chunk.
            tool.UpdateAllNew(true, false, false, false, false, false);
            tool.SendUpdateCmdAsync();
            await UniTask.Delay(1000);

            Debug.Log($"升级基站固件第{upgradeStep++}步: 前面的包发送完成，到下一个开始发送，中继间隔是20ms，WIFI间隔100ms! {DateTime.Now:HH:mm:ss:fff}");
            var index = 0;
            // SendFirmIndex is called with 0, 1, 2 and onward until it returns false, pausing 100
            // ms after each chunk it accepts; the log text mentions 20 ms and 100 ms intervals,
            // but this loop always waits 100 ms.
            while (tool.SendFirmIndex(index++))
                await UniTask.Delay(100);


            Debug.Log($"升级基站固件第{upgradeStep++}步: 更新自己基站固件，发启动升级的指令，然后等待1秒! {DateTime.Now:HH:mm:ss:fff}");
            // UpdateFinishOne runs between the passes, and the second pass sets only the third
            // flag, which the log labels as this station's own firmware; the chunk index restarts
            // at 0.
            tool.UpdateFinishOne();
            tool.UpdateAllNew(false, false, true, false, false, false);
            tool.SendUpdateCmdAsync();
            await UniTask.Delay(1000);

            Debug.Log($"升级基站固件第{upgradeStep++}步: 前面的包发送完成，到下一个开始发送，中继间隔是20ms，WIFI间隔100ms! {DateTime.Now:HH:mm:ss:fff}");
            index = 0;
            while (tool.SendFirmIndex(index++))
                await UniTask.Delay(100);

            Debug.Log($"升级基站固件第{upgradeStep++}步: 切换回定位模式! {DateTime.Now:HH:mm:ss:fff}");
            // The switch back to mode 0x00 goes out right after the last chunk's delay, with no
            // further wait.
            switchStationMode = StationMessage.StationCommand.GeneratorSwitchStationMode(0x00);
            SendBytes(switchStationMode);

            Debug.Log($"升级基站固件完成! {DateTime.Now:HH:mm:ss:fff}");
        }
        #endregion

        /// <summary>
        /// Plain result holder filled by DanceModeRangeUtils.GetInfo; CheckPosition reads only
        /// AnchorXLen and AnchorYLen.
        /// </summary>
        public class DeviceStationRange
        {
            public float AnchorXLen;
            public float AnchorYLen;
            public float shortAnchorLen;
            public float LongAnchorLen;
            public float MinAnchorHeight;
            public float LongAnchorGapIn4Anchor;
            public float LongAnchorGapIn6Anchor;
            public float LongAnchorGapIn8Anchor;
            public bool IfCanUse4Anchor;
            public bool IfCanUse6Anchor;
            public bool IfCanUse8Anchor;
            public bool IfCanUseTOFModeIn4Anchor;
            public bool IfCanUseUWBModeIn4Anchor;
            public bool IfCanUseTOFAndUWBModeIn4Anchor;
            public bool IfCanUseTOFModeIn6Anchor;
            public bool IfCanUseUWBModeIn6Anchor;
            public bool IfCanUseTOFAndUWBModeIn6Anchor;
            public bool IfCanUseTOFModeIn8Anchor;
            public bool IfCanUseUWBModeIn8Anchor;
            public bool IfCanUseTOFAndUWBModeIn8Anchor;
            public bool IfCanUseTOFMode;
            public bool IfCanUseUWBMode;
            public bool IfCanUseTOFAndUWBMode;
            public float CanUseMinAnchorHeightInTOFModeIn4Anchor;
            public float CanUseMinAnchorHeightInUWBModeIn4Anchor;
            public float CanUseMinAnchorHeightInTOFAndUWBModeIn4Anchor;
            public float CanUseMinAnchorHeightInTOFModeIn6Anchor;
            public float CanUseMinAnchorHeightInUWBModeIn6Anchor;
            public float CanUseMinAnchorHeightInTOFAndUWBModeIn6Anchor;
            public float CanUseMinAnchorHeightInTOFModeIn8Anchor;
            public float CanUseMinAnchorHeightInUWBModeIn8Anchor;
            public float CanUseMinAnchorHeightInTOFAndUWBModeIn8Anchor;
            public float CanUseMaxAnchorHeightInTOFModeIn4Anchor;
            public float CanUseMaxAnchorHeightInUWBModeIn4Anchor;
            public float CanUseMaxAnchorHeightInTOFAndUWBModeIn4Anchor;
            public float CanUseMaxAnchorHeightInTOFModeIn6Anchor;
            public float CanUseMaxAnchorHeightInUWBModeIn6Anchor;
            public float CanUseMaxAnchorHeightInTOFAndUWBModeIn6Anchor;
            public float CanUseMaxAnchorHeightInTOFModeIn8Anchor;
            public float CanUseMaxAnchorHeightInUWBModeIn8Anchor;
            public float CanUseMaxAnchorHeightInTOFAndUWBModeIn8Anchor;
            public float DanceXLen;
            public float DanceYLen;
            public float DanceZLen;
            public float DanceMinHeight;
            public float AnchorXLenAdd;
            public float AnchorYLenAdd;
            public float shortDancLen;
            public float LongDanceLen;
        }

        /// <summary>
        /// Derives anchor spacing and allowed anchor heights for 4, 6 and 8 station layouts from
        /// the dance box, rounding to two decimals along the way.
        /// </summary>
        public class DanceModeRangeUtils
        {
            private static readonly float B06_TOF_EFFECTIVE_RANGE_IN_TOF_MODE = 0.0f;
            private static readonly float B06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE = 4.0f;
            private static readonly float MIN_ANCHOR_HEIGHT_IN_WIDE_RANGE = 0.5f;
            private static readonly float MIN_ANCHOR_HEIGHT_IN_SMALL_RANGE = 0.3f;
            /// <summary>
            /// Anchor spans above 10 on either axis use the 0.5 minimum anchor height, others 0.3.
            /// </summary>
            private static readonly int BOUND_OF_SMALL_AND_WIDE_RANGE = 10;
            private static readonly float B06_MAX_ANCHOR_HEIGHT = 0.9f;
            private static readonly float UWB_MAX_HEIGHT_COEFFICIENT = 1.2f;
            private static readonly float MIX_COEFFICIENT = 0.3f;
            /// <summary>
            /// The 6 and 8 station layouts need the relevant span to reach MIN_ANCHOR_GAP × 2 = 6.
            /// </summary>
            private static readonly int MIN_ANCHOR_GAP = 3;
            private static readonly float B06_UWB_MIN_HEIGHT_COEFFICIENT = 0.3f;
            /// <summary>
            /// Example: DanceX 5.5, DanceY 3.5, DanceZ 1, DanceMinHeight 2 and adds of 0.5 give
            /// anchors 6 × 4, min anchor height 0.3, short 4, long 6 and gaps 6, 4 and 3. UWB on 4
            /// needs min height 2.1 and fails; UWB on 6 needs 1.5 and passes with heights 0.3 to
            /// 0.8; mixed on 4 and 6 pass with 0.3 to 0.9; the 8 layout fails its short side test,
            /// so only IfCanUse4Anchor and IfCanUse6Anchor end true.
            /// </summary>
            public static StationModule.DeviceStationRange GetInfo(float DanceXLen, float DanceYLen, float DanceZLen, float DanceMinHeight, float AnchorXLenAdd, float AnchorYLenAdd)
            {
                DanceXLen = Round(DanceXLen);
                DanceYLen = Round(DanceYLen);
                DanceZLen = Round(DanceZLen);
                DanceMinHeight = Round(DanceMinHeight);
                StationModule.DeviceStationRange deviceStationRange = new StationModule.DeviceStationRange();
                float b06_MAX_ANCHOR_HEIGHT = DanceModeRangeUtils.B06_MAX_ANCHOR_HEIGHT;
                float b06_TOF_EFFECTIVE_RANGE_IN_TOF_MODE = DanceModeRangeUtils.B06_TOF_EFFECTIVE_RANGE_IN_TOF_MODE;
                float b06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE = DanceModeRangeUtils.B06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE;
                float b06_UWB_MIN_HEIGHT_COEFFICIENT = DanceModeRangeUtils.B06_UWB_MIN_HEIGHT_COEFFICIENT;
                float MIX_COEFFICIENT = DanceModeRangeUtils.MIX_COEFFICIENT;
                float UWB_MAX_HEIGHT_COEFFICIENT = DanceModeRangeUtils.UWB_MAX_HEIGHT_COEFFICIENT;
                deviceStationRange.AnchorXLen = DanceXLen + AnchorXLenAdd;
                deviceStationRange.AnchorYLen = DanceYLen + AnchorYLenAdd;
                // The span rule sets MinAnchorHeight before the height check below uses it.
                if ((float)deviceStationRange.AnchorXLen > (float)DanceModeRangeUtils.BOUND_OF_SMALL_AND_WIDE_RANGE || (float)deviceStationRange.AnchorYLen > (float)DanceModeRangeUtils.BOUND_OF_SMALL_AND_WIDE_RANGE)
                {
                    deviceStationRange.MinAnchorHeight = MIN_ANCHOR_HEIGHT_IN_WIDE_RANGE;
                }
                else
                {
                    deviceStationRange.MinAnchorHeight = MIN_ANCHOR_HEIGHT_IN_SMALL_RANGE;
                }
                // When round(span × 1.2 + min height) is below DanceZLen the span is raised to
                // round((DanceZLen − min height) / 1.2). Example: span 0.5, min 0.3, DanceZLen 1
                // gives 0.9 < 1, so the span becomes round(0.5833) = 0.58.
                if ((float)DanceModeRangeUtils.Round((float)deviceStationRange.AnchorXLen * UWB_MAX_HEIGHT_COEFFICIENT + deviceStationRange.MinAnchorHeight) < DanceZLen)
                {
                    deviceStationRange.AnchorXLen = DanceModeRangeUtils.Round((DanceZLen - deviceStationRange.MinAnchorHeight) / UWB_MAX_HEIGHT_COEFFICIENT);
                }
                if ((float)DanceModeRangeUtils.Round((float)deviceStationRange.AnchorYLen * UWB_MAX_HEIGHT_COEFFICIENT + deviceStationRange.MinAnchorHeight) < DanceZLen)
                {
                    deviceStationRange.AnchorYLen = DanceModeRangeUtils.Round((DanceZLen - deviceStationRange.MinAnchorHeight) / UWB_MAX_HEIGHT_COEFFICIENT);
                }
                // Only when a span was changed above is MinAnchorHeight recomputed with the same
                // threshold of 10.
                if ((float)deviceStationRange.AnchorXLen != DanceModeRangeUtils.Round(DanceXLen + AnchorXLenAdd) || deviceStationRange.AnchorYLen != DanceModeRangeUtils.Round(DanceYLen + AnchorYLenAdd))
                {
                    if ((float)deviceStationRange.AnchorXLen > (float)DanceModeRangeUtils.BOUND_OF_SMALL_AND_WIDE_RANGE || (float)deviceStationRange.AnchorYLen > (float)DanceModeRangeUtils.BOUND_OF_SMALL_AND_WIDE_RANGE)
                    {
                        deviceStationRange.MinAnchorHeight = MIN_ANCHOR_HEIGHT_IN_WIDE_RANGE;
                    }
                    else
                    {
                        deviceStationRange.MinAnchorHeight = MIN_ANCHOR_HEIGHT_IN_SMALL_RANGE;
                    }
                }
                deviceStationRange.shortAnchorLen = DanceModeRangeUtils.Round((float)Math.Min(deviceStationRange.AnchorXLen, deviceStationRange.AnchorYLen));
                deviceStationRange.LongAnchorLen = DanceModeRangeUtils.Round((float)Math.Max(deviceStationRange.AnchorXLen, deviceStationRange.AnchorYLen));
                deviceStationRange.LongAnchorGapIn4Anchor = deviceStationRange.LongAnchorLen;
                // The 6-station gap is the larger of half the X span and the full Y span; the
                // 8-station gap halves the longer span.
                deviceStationRange.LongAnchorGapIn6Anchor = (float)Math.Max((float)deviceStationRange.AnchorXLen / 2f, (float)deviceStationRange.AnchorYLen);
                deviceStationRange.LongAnchorGapIn8Anchor = (float)deviceStationRange.LongAnchorLen / 2f;
                // Every availability flag stays false unless DanceZLen is at most short span × 1.2
                // + 0.9.
                if (DanceZLen <= (float)deviceStationRange.shortAnchorLen * UWB_MAX_HEIGHT_COEFFICIENT + b06_MAX_ANCHOR_HEIGHT)
                {
                    // With B06_TOF_EFFECTIVE_RANGE_IN_TOF_MODE at 0 this branch runs only for
                    // DanceZLen ≤ 0, and its flags are cleared again after the block.
                    if (DanceZLen <= b06_TOF_EFFECTIVE_RANGE_IN_TOF_MODE)
                    {
                        deviceStationRange.IfCanUseTOFModeIn4Anchor = true;
                        deviceStationRange.CanUseMinAnchorHeightInTOFModeIn4Anchor = DanceZLen - (float)deviceStationRange.shortAnchorLen * UWB_MAX_HEIGHT_COEFFICIENT;
                        if (deviceStationRange.CanUseMinAnchorHeightInTOFModeIn4Anchor < deviceStationRange.MinAnchorHeight)
                        {
                            deviceStationRange.CanUseMinAnchorHeightInTOFModeIn4Anchor = deviceStationRange.MinAnchorHeight;
                        }
                        deviceStationRange.CanUseMaxAnchorHeightInTOFModeIn4Anchor = b06_MAX_ANCHOR_HEIGHT;
                        if ((float)deviceStationRange.AnchorXLen >= (float)DanceModeRangeUtils.MIN_ANCHOR_GAP * 2f)
                        {
                            deviceStationRange.CanUseMinAnchorHeightInTOFModeIn6Anchor = deviceStationRange.CanUseMinAnchorHeightInTOFModeIn4Anchor;
                            deviceStationRange.CanUseMaxAnchorHeightInTOFModeIn6Anchor = b06_MAX_ANCHOR_HEIGHT;
                            deviceStationRange.IfCanUseTOFModeIn6Anchor = true;
                        }
                        if ((float)deviceStationRange.shortAnchorLen >= (float)DanceModeRangeUtils.MIN_ANCHOR_GAP * 2f)
                        {
                            deviceStationRange.IfCanUseTOFModeIn8Anchor = true;
                            deviceStationRange.CanUseMinAnchorHeightInTOFModeIn8Anchor = deviceStationRange.CanUseMinAnchorHeightInTOFModeIn4Anchor;
                            deviceStationRange.CanUseMaxAnchorHeightInTOFModeIn8Anchor = b06_MAX_ANCHOR_HEIGHT;
                        }
                    }
                    // UWB mode per layout: the dance's lowest point must reach gap × 0.3 + min
                    // anchor height; allowed anchor heights run from max(min anchor height,
                    // DanceZLen − short × 1.2) up to min(0.9, DanceMinHeight − gap × 0.3), and the
                    // layout is usable only if that range is not empty.
                    if (DanceMinHeight >= DanceModeRangeUtils.Round(deviceStationRange.LongAnchorGapIn4Anchor * b06_UWB_MIN_HEIGHT_COEFFICIENT + deviceStationRange.MinAnchorHeight))
                    {
                        deviceStationRange.CanUseMinAnchorHeightInUWBModeIn4Anchor = DanceModeRangeUtils.Round(DanceZLen - (float)deviceStationRange.shortAnchorLen * UWB_MAX_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMinAnchorHeightInUWBModeIn4Anchor < deviceStationRange.MinAnchorHeight)
                        {
                            deviceStationRange.CanUseMinAnchorHeightInUWBModeIn4Anchor = deviceStationRange.MinAnchorHeight;
                        }
                        deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn4Anchor = DanceModeRangeUtils.Round(DanceMinHeight - deviceStationRange.LongAnchorGapIn4Anchor * b06_UWB_MIN_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn4Anchor > b06_MAX_ANCHOR_HEIGHT)
                        {
                            deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn4Anchor = b06_MAX_ANCHOR_HEIGHT;
                        }
                        if (deviceStationRange.CanUseMinAnchorHeightInUWBModeIn4Anchor <= deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn4Anchor)
                        {
                            deviceStationRange.IfCanUseUWBModeIn4Anchor = true;
                        }
                    }
                    // Same test with the 6-station gap, plus an X span of at least 6.
                    if ((float)deviceStationRange.AnchorXLen >= (float)DanceModeRangeUtils.MIN_ANCHOR_GAP * 2f && DanceMinHeight >= DanceModeRangeUtils.Round(deviceStationRange.LongAnchorGapIn6Anchor * b06_UWB_MIN_HEIGHT_COEFFICIENT + deviceStationRange.MinAnchorHeight))
                    {
                        deviceStationRange.CanUseMinAnchorHeightInUWBModeIn6Anchor = DanceModeRangeUtils.Round(DanceZLen - (float)deviceStationRange.shortAnchorLen * UWB_MAX_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMinAnchorHeightInUWBModeIn6Anchor < deviceStationRange.MinAnchorHeight)
                        {
                            deviceStationRange.CanUseMinAnchorHeightInUWBModeIn6Anchor = deviceStationRange.MinAnchorHeight;
                        }
                        deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn6Anchor = DanceModeRangeUtils.Round(DanceMinHeight - deviceStationRange.LongAnchorGapIn6Anchor * b06_UWB_MIN_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn6Anchor > b06_MAX_ANCHOR_HEIGHT)
                        {
                            deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn6Anchor = b06_MAX_ANCHOR_HEIGHT;
                        }
                        if (deviceStationRange.CanUseMinAnchorHeightInUWBModeIn6Anchor <= deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn6Anchor)
                        {
                            deviceStationRange.IfCanUseUWBModeIn6Anchor = true;
                        }
                    }
                    // The 8-station version needs a short span of at least 6 and uses the halved
                    // long gap.
                    if ((float)deviceStationRange.shortAnchorLen >= (float)DanceModeRangeUtils.MIN_ANCHOR_GAP * 2f && DanceMinHeight >= DanceModeRangeUtils.Round(deviceStationRange.LongAnchorGapIn8Anchor * b06_UWB_MIN_HEIGHT_COEFFICIENT + deviceStationRange.MinAnchorHeight))
                    {
                        deviceStationRange.CanUseMinAnchorHeightInUWBModeIn8Anchor = DanceModeRangeUtils.Round(DanceZLen - (float)deviceStationRange.shortAnchorLen * UWB_MAX_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMinAnchorHeightInUWBModeIn8Anchor < deviceStationRange.MinAnchorHeight)
                        {
                            deviceStationRange.CanUseMinAnchorHeightInUWBModeIn8Anchor = deviceStationRange.MinAnchorHeight;
                        }
                        deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn8Anchor = DanceModeRangeUtils.Round(DanceMinHeight - deviceStationRange.LongAnchorGapIn8Anchor * b06_UWB_MIN_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn8Anchor > b06_MAX_ANCHOR_HEIGHT)
                        {
                            deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn8Anchor = b06_MAX_ANCHOR_HEIGHT;
                        }
                        if (deviceStationRange.CanUseMinAnchorHeightInUWBModeIn8Anchor <= deviceStationRange.CanUseMaxAnchorHeightInUWBModeIn8Anchor)
                        {
                            deviceStationRange.IfCanUseUWBModeIn8Anchor = true;
                        }
                    }
                    // Mixed mode swaps DanceMinHeight for the fixed 4.0 limit: round(gap × 0.3 +
                    // min anchor height) must not exceed 4, and the upper anchor height is
                    // min(0.9, 4 − gap × 0.3).
                    if (DanceModeRangeUtils.Round(deviceStationRange.LongAnchorGapIn4Anchor * MIX_COEFFICIENT + deviceStationRange.MinAnchorHeight) <= b06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE)
                    {
                        deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn4Anchor = DanceModeRangeUtils.Round(DanceZLen - (float)deviceStationRange.shortAnchorLen * UWB_MAX_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn4Anchor < deviceStationRange.MinAnchorHeight)
                        {
                            deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn4Anchor = deviceStationRange.MinAnchorHeight;
                        }
                        deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn4Anchor = DanceModeRangeUtils.Round(b06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE - deviceStationRange.LongAnchorGapIn4Anchor * MIX_COEFFICIENT);
                        if (deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn4Anchor > b06_MAX_ANCHOR_HEIGHT)
                        {
                            deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn4Anchor = b06_MAX_ANCHOR_HEIGHT;
                        }
                        if (deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn4Anchor <= deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn4Anchor)
                        {
                            deviceStationRange.IfCanUseTOFAndUWBModeIn4Anchor = true;
                        }
                    }
                    if ((float)deviceStationRange.AnchorXLen >= (float)DanceModeRangeUtils.MIN_ANCHOR_GAP * 2f && DanceModeRangeUtils.Round(deviceStationRange.LongAnchorGapIn6Anchor * MIX_COEFFICIENT + deviceStationRange.MinAnchorHeight) <= b06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE)
                    {
                        deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn6Anchor = DanceModeRangeUtils.Round(DanceZLen - (float)deviceStationRange.shortAnchorLen * UWB_MAX_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn6Anchor < deviceStationRange.MinAnchorHeight)
                        {
                            deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn6Anchor = deviceStationRange.MinAnchorHeight;
                        }
                        deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn6Anchor = DanceModeRangeUtils.Round(b06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE - deviceStationRange.LongAnchorGapIn6Anchor * MIX_COEFFICIENT);
                        if (deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn6Anchor > b06_MAX_ANCHOR_HEIGHT)
                        {
                            deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn6Anchor = b06_MAX_ANCHOR_HEIGHT;
                        }
                        if (deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn6Anchor <= deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn6Anchor)
                        {
                            deviceStationRange.IfCanUseTOFAndUWBModeIn6Anchor = true;
                        }
                    }
                    if ((float)deviceStationRange.shortAnchorLen >= (float)DanceModeRangeUtils.MIN_ANCHOR_GAP * 2f && DanceModeRangeUtils.Round(deviceStationRange.LongAnchorGapIn8Anchor * MIX_COEFFICIENT + deviceStationRange.MinAnchorHeight) <= b06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE)
                    {
                        deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn8Anchor = DanceModeRangeUtils.Round(DanceZLen - (float)deviceStationRange.shortAnchorLen * UWB_MAX_HEIGHT_COEFFICIENT);
                        if (deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn8Anchor < deviceStationRange.MinAnchorHeight)
                        {
                            deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn8Anchor = deviceStationRange.MinAnchorHeight;
                        }
                        deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn8Anchor = DanceModeRangeUtils.Round(b06_TOF_EFFECTIVE_RANGE_IN_MIX_MODE - deviceStationRange.LongAnchorGapIn8Anchor * MIX_COEFFICIENT);
                        if (deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn8Anchor > b06_MAX_ANCHOR_HEIGHT)
                        {
                            deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn8Anchor = b06_MAX_ANCHOR_HEIGHT;
                        }
                        if (deviceStationRange.CanUseMinAnchorHeightInTOFAndUWBModeIn8Anchor <= deviceStationRange.CanUseMaxAnchorHeightInTOFAndUWBModeIn8Anchor)
                        {
                            deviceStationRange.IfCanUseTOFAndUWBModeIn8Anchor = true;
                        }
                    }
                }
                // The TOF-only flags are forced false whatever happened above, so IfCanUseTOFMode
                // always ends false and the per-layout flags rest on the UWB and mixed results;
                // the TOF height fields keep any values set above.
                deviceStationRange.IfCanUseTOFModeIn4Anchor = false;
                deviceStationRange.IfCanUseTOFModeIn6Anchor = false;
                deviceStationRange.IfCanUseTOFModeIn8Anchor = false;
                if (deviceStationRange.IfCanUseTOFModeIn4Anchor || deviceStationRange.IfCanUseUWBModeIn4Anchor || deviceStationRange.IfCanUseTOFAndUWBModeIn4Anchor)
                {
                    deviceStationRange.IfCanUse4Anchor = true;
                }
                if (deviceStationRange.IfCanUseTOFModeIn6Anchor || deviceStationRange.IfCanUseUWBModeIn6Anchor || deviceStationRange.IfCanUseTOFAndUWBModeIn6Anchor)
                {
                    deviceStationRange.IfCanUse6Anchor = true;
                }
                if (deviceStationRange.IfCanUseTOFModeIn8Anchor || deviceStationRange.IfCanUseUWBModeIn8Anchor || deviceStationRange.IfCanUseTOFAndUWBModeIn8Anchor)
                {
                    deviceStationRange.IfCanUse8Anchor = true;
                }
                deviceStationRange.IfCanUseTOFMode = deviceStationRange.IfCanUseTOFModeIn4Anchor | deviceStationRange.IfCanUseTOFModeIn6Anchor | deviceStationRange.IfCanUseTOFModeIn8Anchor;
                deviceStationRange.IfCanUseUWBMode = deviceStationRange.IfCanUseUWBModeIn4Anchor | deviceStationRange.IfCanUseUWBModeIn6Anchor | deviceStationRange.IfCanUseUWBModeIn8Anchor;
                deviceStationRange.IfCanUseTOFAndUWBMode = deviceStationRange.IfCanUseTOFAndUWBModeIn4Anchor | deviceStationRange.IfCanUseTOFAndUWBModeIn6Anchor | deviceStationRange.IfCanUseTOFAndUWBModeIn8Anchor;
                return deviceStationRange;
            }
            /// <summary>
            /// Rounds to two decimals through Mathf.Round, which sends exact halves to the even
            /// neighbour: 0.5833 becomes 0.58, and 0.125 becomes 12.5, then 12, then 0.12.
            /// </summary>
            public static float Round(float value)
            {
                return Mathf.Round(value * 100.0f) / 100.0f;
            }
        }
    }
}
