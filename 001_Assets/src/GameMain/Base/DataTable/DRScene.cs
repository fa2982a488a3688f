/*
 * Parses one tab-separated row of the scene table into an id, a scene asset name and the name of
 * the procedure that runs in that scene.
 */
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 场景配置表。
    /// </summary>
    public class DRScene : DataRowBase
    {
        private int m_Id = 0;

        /// <summary>
        /// 获取场景编号。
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
        /// 获取场景所属的流程名称。
        /// </summary>
        public string ProcedureName
        {
            get;
            private set;
        }

        public override bool ParseDataRow(string dataRowString, object userData)
        {
            string[] columnStrings = DataTableExtension.SplitDataRow(dataRowString);

            int index = 0;
            // Columns 0 and 2 are skipped. The id is column 1, the asset name is column 3 and the
            // procedure name is column 4, so a row needs at least five columns.
            index++;
            m_Id = int.Parse(columnStrings[index++]);
            index++;
            AssetName = columnStrings[index++];
            ProcedureName = columnStrings[index++];

            return true;
        }
    }
}
