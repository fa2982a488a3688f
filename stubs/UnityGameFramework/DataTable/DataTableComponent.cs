// Stand-in for GameFramework.DataTable (IDataRow, IDataTable<T>) and UnityGameFramework's DataRowBase and
// DataTableBase and DataTableComponent: a data table is read from a text asset under Application.dataPath, one row per
// line (empty lines and lines starting with '#' are skipped), each line parsed by the row type's ParseDataRow.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Event;
using UnityEngine;

namespace GameFramework.DataTable
{
    public interface IDataRow
    {
        int Id { get; }
        bool ParseDataRow(string dataRowString, object userData);
    }

    public interface IDataTable<T> where T : IDataRow
    {
        int Count { get; }
        T GetDataRow(int id);
        T[] GetAllDataRows();
    }
}

namespace UnityGameFramework.Runtime
{
    public abstract class DataRowBase : IDataRow
    {
        public abstract int Id { get; }

        public virtual bool ParseDataRow(string dataRowString, object userData)
        {
            Log.Warning("Not implemented ParseDataRow(string dataRowString, object userData).");
            return false;
        }
    }

    public abstract class DataTableBase
    {
        public abstract Type Type { get; }
        public abstract string Name { get; }
        public abstract int Count { get; }
        internal abstract bool AddDataRow(string dataRowString, object userData);
        internal abstract void RemoveAllDataRows();

        public void ReadData(string dataTableAssetName) => ReadData(dataTableAssetName, null);

        // Reads the rows from the text asset and fires LoadDataTableSuccess or LoadDataTableFailure.
        public void ReadData(string dataTableAssetName, object userData)
        {
            if (string.IsNullOrEmpty(dataTableAssetName)) throw new GameFrameworkException("Data table asset name is invalid.");
            float start = Time.realtimeSinceStartup;
            string error = null;
            try
            {
                // The file is read synchronously, so the success or failure event is fired before
                // ReadData returns; UnityGameFramework's ReadData loads the asset through the
                // resource system and reports the result later.
                string file = AssetLoader.GetFilePath(dataTableAssetName);
                if (!File.Exists(file)) throw new GameFrameworkException(Utility.Text.Format("Can not find data table asset file '{0}'.", file));
                foreach (string rawLine in File.ReadAllLines(file))
                {
                    string line = rawLine.TrimEnd('\r');
                    if (line.Trim().Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                    if (!AddDataRow(line, userData))
                        throw new GameFrameworkException(Utility.Text.Format("Can not parse data row string '{0}'.", line));
                }
            }
            catch (Exception exception)
            {
                error = exception.Message;
                RemoveAllDataRows();
            }
            EventComponent eventComponent = GameEntry.GetComponent<EventComponent>();
            if (error == null)
            {
                eventComponent?.Fire(this, LoadDataTableSuccessEventArgs.Create(dataTableAssetName, Time.realtimeSinceStartup - start, userData));
                return;
            }
            Log.Warning("Load data table failure, asset name '{0}', error message '{1}'.", dataTableAssetName, error);
            eventComponent?.Fire(this, LoadDataTableFailureEventArgs.Create(dataTableAssetName, error, userData));
        }
    }

    internal sealed class DataTable<T> : DataTableBase, IDataTable<T> where T : class, IDataRow, new()
    {
        private readonly SortedDictionary<int, T> m_Rows = new SortedDictionary<int, T>();
        private readonly string m_Name;

        public DataTable(string name) => m_Name = name ?? string.Empty;

        public override string Name => m_Name;
        public override Type Type => typeof(T);
        public override int Count => m_Rows.Count;
        internal override void RemoveAllDataRows() => m_Rows.Clear();
        public T GetDataRow(int id) => m_Rows.TryGetValue(id, out T row) ? row : null;
        public T[] GetAllDataRows() => new List<T>(m_Rows.Values).ToArray();

        internal override bool AddDataRow(string dataRowString, object userData)
        {
            T row = new T();
            if (!row.ParseDataRow(dataRowString, userData)) return false;
            if (m_Rows.ContainsKey(row.Id))
                throw new GameFrameworkException(Utility.Text.Format("Already exist '{0}' in data table '{1}'.", row.Id, typeof(T).FullName));
            m_Rows.Add(row.Id, row);
            return true;
        }
    }

    public sealed class DataTableComponent : GameFrameworkComponent
    {
        private readonly Dictionary<(Type, string), DataTableBase> m_DataTables = new Dictionary<(Type, string), DataTableBase>();

        public int Count => m_DataTables.Count;

        public bool HasDataTable<T>() where T : IDataRow => m_DataTables.ContainsKey((typeof(T), string.Empty));

        public IDataTable<T> GetDataTable<T>() where T : IDataRow =>
            m_DataTables.TryGetValue((typeof(T), string.Empty), out DataTableBase table) ? (IDataTable<T>)table : null;

        public IDataTable<T> CreateDataTable<T>() where T : class, IDataRow, new() => (IDataTable<T>)CreateDataTable(typeof(T), string.Empty);

        public DataTableBase CreateDataTable(Type dataRowType) => CreateDataTable(dataRowType, string.Empty);

        private DataTableBase CreateDataTable(Type dataRowType, string name)
        {
            name = name ?? string.Empty;
            if (dataRowType == null || !typeof(IDataRow).IsAssignableFrom(dataRowType) || dataRowType.IsAbstract)
                throw new GameFrameworkException(Utility.Text.Format("Data row type '{0}' is invalid.", dataRowType));
            if (m_DataTables.ContainsKey((dataRowType, name)))
                throw new GameFrameworkException(Utility.Text.Format("Already exist data table '{0}'.", dataRowType.FullName));
            DataTableBase table = (DataTableBase)Activator.CreateInstance(typeof(DataTable<>).MakeGenericType(dataRowType), name);
            m_DataTables.Add((dataRowType, name), table);
            return table;
        }
    }

    public sealed class LoadDataTableSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadDataTableSuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public string DataTableAssetName { get; private set; }
        public float Duration { get; private set; }
        public object UserData { get; private set; }

        public static LoadDataTableSuccessEventArgs Create(string dataTableAssetName, float duration, object userData)
        {
            LoadDataTableSuccessEventArgs e = ReferencePool.Acquire<LoadDataTableSuccessEventArgs>();
            e.DataTableAssetName = dataTableAssetName; e.Duration = duration; e.UserData = userData;
            return e;
        }

        public override void Clear() { DataTableAssetName = null; Duration = 0f; UserData = null; }
    }

    public sealed class LoadDataTableFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadDataTableFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public string DataTableAssetName { get; private set; }
        public string ErrorMessage { get; private set; }
        public object UserData { get; private set; }

        public static LoadDataTableFailureEventArgs Create(string dataTableAssetName, string errorMessage, object userData)
        {
            LoadDataTableFailureEventArgs e = ReferencePool.Acquire<LoadDataTableFailureEventArgs>();
            e.DataTableAssetName = dataTableAssetName; e.ErrorMessage = errorMessage; e.UserData = userData;
            return e;
        }

        public override void Clear() { DataTableAssetName = null; ErrorMessage = null; UserData = null; }
    }
}
