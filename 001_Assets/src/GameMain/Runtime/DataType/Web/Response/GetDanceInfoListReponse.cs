using System;

namespace GameMain
{
    /// <summary>
    /// A value type, so copies are independent. fileId is the only field that CompareTo reads.
    /// </summary>
    [Serializable]
    public struct DanceStepInfo
    {
        /// <summary>/// 文件资源唯一标识/// </summary>
        public string fileId;
        /// <summary>/// 文件资源绝对路径/// </summary>
        public string fileFullPath;
        /// <summary>/// 文件资源网络下载完整地址/// </summary>
        public string fileUrl;
        /// <summary>/// 限定文件格式(1-标准UAV,2-UWB,3-AR)/// </summary>
        public byte bookType;
        /// <summary>/// 文件所需无人机数量/// </summary>
        public ushort dronenum;
        /// <summary>/// 文件播放耗时/// </summary>
        public int duration;
        /// <summary>/// 中文名称/// </summary>
        public string name;
        /// <summary>/// 英文名称/// </summary>
        public string nameEn;
        /// <summary>/// 俄文名称/// </summary>
        public string nameRu;
        /// <summary>/// 日文名称/// </summary>
        public string nameJap;
        /// <summary>/// 韩文名称/// </summary>
        public string nameKr;
        /// <summary>/// 繁体中文名称/// </summary>
        public string nameTw;
        /// <summary>/// 是否开放/// </summary>
        public byte droneEnvEnableFlag;
        /// <summary>/// 文件MD5值/// </summary>
        public string md5;
        /// <summary>/// 编队宽度/// </summary>
        public float width;
        /// <summary>/// 编队高度/// </summary>
        public float max_height;
        /// <summary>/// 预览图绝对路径/// </summary>
        public string previewImageFullPath;
        /// <summary>/// 预览图网络下载完整地址/// </summary>
        public string previewImageUrl;
        /// <summary>/// redcircle用的/// </summary>
        public byte positionType;

        /// <summary>
        /// Returns equality, not an ordering. A null or empty fileId on either side never matches,
        /// so two blank entries compare false.
        /// </summary>
        public bool CompareTo(DanceStepInfo danceStepInfo)
        {
            if (string.IsNullOrEmpty(fileId) || string.IsNullOrEmpty(danceStepInfo.fileId))
            {
                return false;
            }

            return fileId == danceStepInfo.fileId;
        }
    }

    /// <summary>
    /// Id 10054. Clear resets data to its default value.
    /// </summary>
    [Web(10054)]
    public class GetDanceInfoListResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10054;

        public override int Id => EventId;

        public DanceStepInfos data;

        public override void Clear()
        {
            base.Clear();
            data = default;
        }
    }
}
