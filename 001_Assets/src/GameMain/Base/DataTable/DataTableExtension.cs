/*
 * Loads data tables by table name, mapping each name to a data row class, and splits raw table
 * lines into trimmed columns for the row parsers.
 */
using System;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public static class DataTableExtension
    {
        private const string DataRowClassPrefixName = "GameMain.DR";
        internal static readonly char[] DataSplitSeparators = new char[] { '\t' };
        internal static readonly char[] DataTrimSeparators = new char[] { '\"' };

        /// <summary>
        /// 加载数据表，数据行类为 DR + 数据表名。
        /// </summary>
        public static void LoadDataTable(this DataTableComponent dataTableComponent, string dataTableName, string dataTableAssetName, object userData)
        {
            if (string.IsNullOrEmpty(dataTableName))
            {
                Log.Warning("Data table name is invalid.");
                return;
            }

            // For the name "Scene" this gives "GameMain.DRScene". The type is looked up only in
            // this assembly, and a missing name or type logs a warning and loads nothing.
            string dataRowClassName = DataRowClassPrefixName + dataTableName;
            Type dataRowType = typeof(DataTableExtension).Assembly.GetType(dataRowClassName);
            if (dataRowType == null)
            {
                Log.Warning("Can not get data row type with class name '{0}'.", dataRowClassName);
                return;
            }

            DataTableBase dataTable = dataTableComponent.CreateDataTable(dataRowType);
            dataTable.ReadData(dataTableAssetName, userData);
        }

        /// <summary>
        /// 拆分数据行的各列。
        /// </summary>
        internal static string[] SplitDataRow(string dataRowString)
        {
            string[] columnStrings = dataRowString.Split(DataSplitSeparators);
            for (int i = 0; i < columnStrings.Length; i++)
            {
                // Trim strips every leading and trailing double quote, so a column written as Menu
                // inside quotes becomes Menu. Quotes inside a column are kept.
                columnStrings[i] = columnStrings[i].Trim(DataTrimSeparators);
            }

            return columnStrings;
        }
    }
}
