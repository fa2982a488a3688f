/*
 * Shows a vertical list of data rows while creating cell instances only for the rows that fit in
 * the viewport plus one, and reuses those rows as the content scrolls. Initialize stores the data
 * array, sizes the content RectTransform to the full height of all rows, then calls
 * RefreshCellCount. RefreshCellCount grows or shrinks the pool of ViewCellBundle rows to fit the
 * viewport and forces a full rebind. OnUpdate must be called repeatedly by the owner. It turns the
 * content's vertical offset into the first visible row, and only when that row changes does it
 * reposition every pooled cell and pass its data item to the subclass's UpdateCell.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    /// <summary>
    /// 一行单元格。
    /// </summary>
    public class ViewCellBundle<TCell> where TCell : MonoBehaviour
    {
        /// <summary>
        /// Creates the row with an array of cellCount null slots; RefreshCellCount fills each slot
        /// with an instantiated cell.
        /// </summary>
        public ViewCellBundle(int cellCount)
        {
            Cells = new TCell[cellCount];
        }

        /// <summary>
        /// 行内的单元格。
        /// </summary>
        public TCell[] Cells
        {
            get;
            private set;
        }

        /// <summary>
        /// 当前显示的行号。
        /// </summary>
        public int BundleIndex
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 循环滚动列表：只创建可见行数的单元格，滚动时按行复用并刷新数据。
    /// </summary>
    public abstract class CircularScrollView<TCell, TData> : MonoBehaviour where TCell : MonoBehaviour
    {
        [SerializeField]
        protected ScrollRect m_ScrollRect = null;

        [SerializeField, Tooltip("单元格模板")]
        protected TCell m_CellTemplate = null;

        [SerializeField]
        protected Vector2 m_CellSize = new Vector2(100f, 100f);

        [SerializeField]
        protected Vector2 m_Spacing = Vector2.zero;

        [SerializeField, Tooltip("每行单元格个数")]
        protected int m_CellCountPerBundle = 1;

        /// <summary>
        /// Pooled rows in display order: entry i shows data row m_FirstBundleIndex + i.
        /// </summary>
        private readonly List<ViewCellBundle<TCell>> m_ViewCellBundles = new List<ViewCellBundle<TCell>>();
        private TData[] m_Datas = null;
        /// <summary>
        /// -1 means no row window is bound yet, so the next OnUpdate always rebinds.
        /// </summary>
        private int m_FirstBundleIndex = -1;

        /// <summary>
        /// 当前创建的所有行。
        /// </summary>
        public IEnumerable<ViewCellBundle<TCell>> ViewCellBundles
        {
            get
            {
                return m_ViewCellBundles;
            }
        }

        /// <summary>
        /// 数据总行数。
        /// </summary>
        private int BundleCount
        {
            get
            {
                int count = m_Datas == null ? 0 : m_Datas.Length;
                // Ceiling division: 7 items at 3 per row give (7 + 2) / 3 = 3 rows, the last
                // holding one item; no data gives 0 rows.
                return (count + m_CellCountPerBundle - 1) / m_CellCountPerBundle;
            }
        }

        private float BundleHeight
        {
            get
            {
                return m_CellSize.y + m_Spacing.y;
            }
        }

        /// <summary>
        /// 设置数据并刷新列表。
        /// </summary>
        /// <param name="datas">数据</param>
        /// <param name="resetPosition">是否滚回顶部</param>
        public void Initialize(TData[] datas, bool resetPosition)
        {
            m_Datas = datas;

            RectTransform content = m_ScrollRect.content;
            int bundleCount = BundleCount;
            // Height is rows times pitch minus the trailing gap, e.g. 3 rows of height 100 with
            // spacing 10 give 3 * 110 - 10 = 320; no rows give 0.
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, bundleCount > 0 ? bundleCount * BundleHeight - m_Spacing.y : 0f);
            if (resetPosition)
            {
                m_ScrollRect.StopMovement();
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0f);
            }

            RefreshCellCount();
        }

        /// <summary>
        /// 按视口大小重新计算需要的行数，并刷新所有单元格。
        /// </summary>
        public void RefreshCellCount()
        {
            if (m_ScrollRect == null || m_CellTemplate == null)
            {
                return;
            }

            RectTransform viewport = m_ScrollRect.viewport != null ? m_ScrollRect.viewport : (RectTransform)m_ScrollRect.transform;
            // One row more than the viewport can show, so partly visible rows at both edges are
            // covered: a 500-high viewport with a 110 pitch needs ceil(4.55) + 1 = 6 rows, capped
            // by the data's row count.
            int visibleCount = Mathf.Min(Mathf.CeilToInt(viewport.rect.height / BundleHeight) + 1, BundleCount);
            // Clones made below copy this inactive state and stay hidden until OnUpdate activates
            // the ones that have data.
            m_CellTemplate.gameObject.SetActive(false);

            while (m_ViewCellBundles.Count < visibleCount)
            {
                ViewCellBundle<TCell> bundle = new ViewCellBundle<TCell>(m_CellCountPerBundle);
                for (int i = 0; i < m_CellCountPerBundle; i++)
                {
                    TCell cell = Instantiate(m_CellTemplate, m_ScrollRect.content);
                    cell.name = string.Format("{0} {1}", m_CellTemplate.name, m_ViewCellBundles.Count * m_CellCountPerBundle + i);
                    bundle.Cells[i] = cell;
                }

                m_ViewCellBundles.Add(bundle);
            }

            // Surplus rows are taken from the end of the pool and their cells destroyed.
            while (m_ViewCellBundles.Count > visibleCount)
            {
                ViewCellBundle<TCell> bundle = m_ViewCellBundles[m_ViewCellBundles.Count - 1];
                m_ViewCellBundles.RemoveAt(m_ViewCellBundles.Count - 1);
                for (int i = 0; i < bundle.Cells.Length; i++)
                {
                    Destroy(bundle.Cells[i].gameObject);
                }
            }

            // Cleared so OnUpdate cannot return early and every remaining row is rebound to the
            // current data.
            m_FirstBundleIndex = -1;
            OnUpdate();
        }

        /// <summary>
        /// 每帧按滚动位置复用行。
        /// </summary>
        public void OnUpdate()
        {
            if (m_ScrollRect == null || m_ViewCellBundles.Count == 0)
            {
                return;
            }

            // Stops the window at the last data row: 20 rows with 6 pooled allow first indices 0
            // to 14.
            int maxFirstIndex = Mathf.Max(0, BundleCount - m_ViewCellBundles.Count);
            // A y offset of 250 with a 110 pitch puts row floor(2.27) = 2 at the top; a negative
            // overscroll offset clamps to 0.
            int firstIndex = Mathf.Clamp(Mathf.FloorToInt(m_ScrollRect.content.anchoredPosition.y / BundleHeight), 0, maxFirstIndex);
            if (firstIndex == m_FirstBundleIndex)
            {
                return;
            }

            m_FirstBundleIndex = firstIndex;
            for (int i = 0; i < m_ViewCellBundles.Count; i++)
            {
                ViewCellBundle<TCell> bundle = m_ViewCellBundles[i];
                bundle.BundleIndex = firstIndex + i;
                for (int j = 0; j < bundle.Cells.Length; j++)
                {
                    TCell cell = bundle.Cells[j];
                    int dataIndex = bundle.BundleIndex * m_CellCountPerBundle + j;
                    // Slots past the end of the data stay hidden: with 7 items at 3 per row, row 2
                    // has data only in slot 0 (index 6).
                    bool active = m_Datas != null && dataIndex < m_Datas.Length;
                    cell.gameObject.SetActive(active);
                    if (!active)
                    {
                        continue;
                    }

                    RectTransform cellTransform = (RectTransform)cell.transform;
                    // Top-left anchors and pivot make the positions below plain offsets from the
                    // content's top-left corner.
                    cellTransform.anchorMin = cellTransform.anchorMax = cellTransform.pivot = new Vector2(0f, 1f);
                    cellTransform.sizeDelta = m_CellSize;
                    // Column j sits at j * (width + spacing.x) and row r at -r * pitch, e.g. row 2
                    // with a 110 pitch lies 220 below the top.
                    cellTransform.anchoredPosition = new Vector2(j * (m_CellSize.x + m_Spacing.x), -bundle.BundleIndex * BundleHeight);
                    UpdateCell(cell, m_Datas[dataIndex]);
                }
            }
        }

        /// <summary>
        /// 用数据刷新单元格。
        /// </summary>
        protected abstract void UpdateCell(TCell cell, TData data);
    }
}
