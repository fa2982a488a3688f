/*
 * A row of the tips table, filled from one text row by ParseDataRow; the list-valued columns are
 * kept as raw strings.
 */
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 关卡提示配置表。
    /// </summary>
    public class DRTipsInfo : DataRowBase
    {
        private int m_Id = 0;

        /// <summary>
        /// 获取提示编号。
        /// </summary>
        public override int Id
        {
            get
            {
                return m_Id;
            }
        }

        /// <summary>
        /// 获取提示类型。
        /// </summary>
        public int TipsType
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取按钮类型。
        /// </summary>
        public int BtnType
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取图片名称（以&amp;分隔，0为无）。
        /// </summary>
        public string PictureNames
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取提示内容的本地化键（内容以&amp;分隔）。
        /// </summary>
        public string Prompts
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取适用的关卡编号（以&amp;分隔，范围用-连接，0为无）。
        /// </summary>
        public string LevelId
        {
            get;
            private set;
        }

        public override bool ParseDataRow(string dataRowString, object userData)
        {
            string[] columnStrings = DataTableExtension.SplitDataRow(dataRowString);

            int index = 0;
            index++;
            // Column layout: columns 0 and 2 are skipped, Id is at 1, TipsType at 3, BtnType at 4,
            // then PictureNames, Prompts and LevelId at 5, 6 and 7. A row with fewer columns
            // throws an index error.
            m_Id = int.Parse(columnStrings[index++]);
            index++;
            // int.Parse uses the current culture and throws on text that is not a number, so a bad
            // cell stops the row.
            TipsType = int.Parse(columnStrings[index++]);
            BtnType = int.Parse(columnStrings[index++]);
            PictureNames = columnStrings[index++];
            Prompts = columnStrings[index++];
            LevelId = columnStrings[index++];

            // Reaching this line means the row parsed; failures surface only as exceptions.
            return true;
        }
    }
}
