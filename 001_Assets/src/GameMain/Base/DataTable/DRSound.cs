/*
 * Parses one tab-separated row of the sound table into an id, an asset name, a sound group name
 * and a priority.
 */
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 声音配置表。
    /// </summary>
    public class DRSound : DataRowBase
    {
        private int m_Id = 0;

        /// <summary>
        /// 获取声音编号。
        /// </summary>
        public override int Id
        {
            get
            {
                return m_Id;
            }
        }

        /// <summary>
        /// 获取资源名称。
        /// </summary>
        public string AssetName
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取声音组名称。
        /// </summary>
        public string SoundGroupName
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取优先级（默认0，128最高，-128最低）。
        /// </summary>
        public int Priority
        {
            get;
            private set;
        }

        public override bool ParseDataRow(string dataRowString, object userData)
        {
            string[] columnStrings = DataTableExtension.SplitDataRow(dataRowString);

            int index = 0;
            // Columns 0 and 2 are skipped. The id, asset name, group and priority are read from
            // columns 1, 3, 4 and 5, so a row needs at least six columns.
            index++;
            m_Id = int.Parse(columnStrings[index++]);
            index++;
            AssetName = columnStrings[index++];
            SoundGroupName = columnStrings[index++];
            // int.Parse throws on an empty or non-numeric priority rather than falling back to the
            // default.
            Priority = int.Parse(columnStrings[index++]);

            return true;
        }
    }
}
