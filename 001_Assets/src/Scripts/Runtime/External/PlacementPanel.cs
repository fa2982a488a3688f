/*
 * Shows a Unity UI panel with the starting spot of every drone in a dance-step show, read from a
 * folder of .dac files. RefreshPlacementPanel is the entry point. It picks QR or station (UWB)
 * mode from the step info and fits the placement image to the safe area. It loads the offset and
 * the dance step, through GameEntry.ExternalData when that exists and otherwise through this
 * class's own file readers, and then runs one of two layout branches. Each branch fills
 * m_Positions from frame 0, sets the shared grid constants m_OriginalPosition, m_Space and
 * m_PlacementItemSize, updates the range labels, and reuses or instantiates PlacementItem
 * children. OnUpdate pans and zooms the image while the panel is active; Initialize and Shutdown
 * reset the state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace GameMain
{
    /// <summary>
    ///  队形摆放面板
    /// </summary>
    public class PlacementPanel : MonoBehaviour
    {
        /// <summary>
        /// 定位模式
        /// </summary>
        private LocationMode m_LocationMode = LocationMode.QR;
        /// <summary>
        /// 基站摆放布局为几行（根据飞机次序排列）
        /// </summary>
        private int m_StationPlacementRow;
        /// <summary>
        /// 基站摆放布局为几列（根据飞机次序排列）
        /// </summary>
        private int m_StationPlacementColumn;
        /// <summary>
        /// 基站间距范围
        /// </summary>
        private Vector2 m_StationRange = Vector2.zero;
        /// <summary>
        /// 舞步的偏移值
        /// </summary>
        private Vector2 m_DanceStepOffset = Vector2.zero;
        /// <summary>
        /// 摆放队形图的最大像素增量
        /// </summary>
        private readonly ushort PlacementImageDefaultSizeDelta = 4096;
        /// <summary>
        /// 安全区尺寸
        /// </summary>
        private Vector2 m_SafeAreaPanelSizeDelta = new Vector2(1920, 1080f);
        /// <summary>
        /// 摆放队形中x,y轴的初始位置放置的位置
        /// </summary>
        private Vector2 m_OriginalPosition = Vector2.zero;
        /// <summary>
        /// 摆放队形中x,y轴的间距
        /// </summary>
        private Vector2 m_Space = Vector2.zero;
        /// <summary>
        /// 一号飞机到二号飞机的横坐标间距
        /// </summary>
        private float m_PlaneToPlaneDistanceInX;
        /// <summary>
        /// 一号飞机到二号飞机的纵坐标间距
        /// </summary>
        private float m_PlaneToPlaneDistanceInY;
        /// <summary>
        /// 飞行队形摆放图中的一号飞机到二号飞机的横坐标间距点在原始组件中的索引
        /// </summary>
        private int m_FirstRowSecondColumnPlacementItemsIndex;
        /// <summary>
        /// 飞行队形摆放图中的一号飞机到二号飞机的纵坐标间距点在原始组件中的索引
        /// </summary>
        private int m_SecondRowFirstColumnPlacementItemsIndex;
        /// <summary>
        /// 舞步组合解析信息
        /// </summary>
        private DanceStepInfo m_DanceStepInfo = new DanceStepInfo();
        /// <summary>
        /// 摆放队形的Canvas
        /// </summary>
        private Canvas m_Canvas;
        /// <summary>
        /// 当前安全区的尺寸(放置队形图所在的尺寸)
        /// </summary>
        [SerializeField]
        private RectTransform m_SafeAreaPanel;
        /// <summary>
        /// 关闭面板按钮
        /// </summary>
        [SerializeField]
        private Button m_ClosePanelButton;
        /// <summary>
        /// 队形摆放图
        /// </summary>
        [SerializeField]
        private Image m_PlacementImage;
        /// <summary>
        /// 摆放图移动比例输入框
        /// </summary>
        [SerializeField]
        private InputField m_MoveRatioInputField;
        /// <summary>
        /// 摆放图移动比例
        /// </summary>
        [SerializeField]
        private float m_HorizontalAndVerticalRatio = 70f;
        /// <summary>
        /// 摆放图缩放比例输入框
        /// </summary>
        [SerializeField]
        private InputField m_ScaleRatioInputField;

        /// <summary>
        /// 摆放图最小顶点尺寸
        /// </summary>
        [SerializeField]
        private float m_MinScaleValue = 0.25f;

        /// <summary>
        /// 摆放图最大顶点尺寸
        /// </summary>
        [SerializeField]
        private float m_MaxScaleValue = 5f;

        /// <summary>
        /// 摆放图缩放比例
        /// </summary>
        [SerializeField]
        private float m_ScaleRatio = 100f;

        /// <summary>
        /// Fields from here down to the next Header are used only by the QR branch, which shows
        /// m_QRPlacementGroup and hides both station groups.
        /// </summary>
        [Header("二维码摆放图")]
        /// <summary>
        /// 二维码摆放
        /// </summary>
        [SerializeField]
        private RectTransform m_QRPlacementGroup;
        /// <summary>
        /// 二维码飞行范围
        /// </summary>
        [SerializeField]
        [Tooltip("二维码飞行范围")]
        private RectTransform m_QRFlightRangeRect;
        /// <summary>
        /// 二维码飞行长度
        /// </summary>
        [SerializeField]
        [Tooltip("二维码飞行长度")]
        private Text m_QRFlightLengthText;
        /// <summary>
        /// 二维码飞行宽度
        /// </summary>
        [SerializeField]
        [Tooltip("二维码飞行宽度")]
        private Text m_QRFlightWidthText;
        /// <summary>
        /// 二维码飞行高度
        /// </summary>
        [SerializeField]
        [Tooltip("二维码飞行高度")]
        private Text m_QRFlightHeightText;

        /// <summary>
        /// Both station groups are switched on and off together; the station toggles, distance
        /// areas and range labels below only take effect while they are active.
        /// </summary>
        [Header("基站摆放图")]
        /// <summary>
        /// 基站摆方【4个基站|6个基站】【关闭队形摆放按钮】【帮助按钮|移动比例输入框|缩放比例输入框】【切换4基站|切换6基站|切换8基站 】【基站 - 基站飞机范围信息地板】
        /// </summary>
        [SerializeField]
        private RectTransform m_StationPlacementGroup01;
        /// <summary>
        /// 基站摆方【8个基站】【关闭队形摆放按钮】【帮助按钮|移动比例输入框|缩放比例输入框】【切换4基站|切换6基站|切换8基站 】【基站 - 基站飞机范围信息地板】
        /// </summary>
        [SerializeField]
        private RectTransform m_StationPlacementGroup02;
        /// <summary>
        /// 基站图标（请按照舞步的次序排列）
        /// </summary>
        [SerializeField]
        [Tooltip("基站图标")]
        [Space(5)]
        private Image[] m_StationImages;
        /// <summary>
        /// 基站编号 - 需要和基站图标的节点数量一样
        /// </summary>
        private Text[] m_StationIDTexts;
        /// <summary>
        /// 基站连接线和距离
        /// </summary>
        /// <remarks>
        /// 基站刷新区域： 4基站有4根连接线， 6基站有5根连接线， 8基站有6根连接线， 其余情况连接线和基站数量的关系见上面 ，
        /// </remarks>
        [SerializeField]
        [Tooltip("基站连接线和间距")]
        private RectTransform[] m_StationDistanceRects; /*基站绘制区，请确保基站队形图也就是下面的由节点组成的 m_PlacementItamsParent 组件 和基站连接线(基站距离)组件中(索引必须严格遵守此规范) - 0位置: 4个基站 ，1位置: 6个基站，2位: 8个基站*/
        /// <summary>
        /// 基站连接线 - 基站刷新区域： 4基站有4根连接线， 6基站有5根连接线， 8基站有6根连接线， 其余情况连接线和基站数量的关系见上面
        /// </summary>
        private Image[] m_StationDistanceImages;
        /// <summary>
        /// 基站距离 - 需要和离图标的连接线图标组件数量一样
        /// </summary>
        private Text[] m_StationDistanceTexts;
        /// <summary>
        /// 基站飞机范围（对应于基站飞机活动范围）
        /// </summary>
        [SerializeField]
        [Tooltip("0号飞机到0号基站的横向间距")]
        private Image m_ZeroStationToZeroPlaneDistanceInXImage;
        /// <summary>
        /// 0号飞机到0号基站的横向间距文本
        /// </summary>
        private Text m_ZeroStationToZeroPlaneDistanceInXText;

        /// <summary>
        /// 0号飞机到0号基站的纵向间距
        /// </summary>
        [SerializeField]
        [Tooltip("0号飞机到0号基站的纵向间距")]
        private Image m_ZeroStationToZeroPlaneDistanceInYImage;
        /// <summary>
        /// 0号飞机到0号基站的纵向间距文本
        /// </summary>
        private Text m_ZeroStationToZeroPlaneDistanceInYText;

        /// <summary>
        /// 飞机到飞机的横向间距
        /// </summary>
        [SerializeField]
        [Tooltip("飞机之间的横向间距")]
        private Image m_PlaneToPlaneDistanceInXImage;
        /// <summary>
        /// 飞机到飞机的横向间距文本
        /// </summary>
        private Text m_PlaneToPlaneDistanceInXText;
        /// <summary>
        /// 飞机到飞机的纵向间距
        /// </summary>
        [SerializeField]
        [Tooltip("飞机之间的纵向间距")]
        private Image m_PlaneToPlaneDistanceInYImage;
        /// <summary>
        /// 飞机到飞机的纵向间距文本
        /// </summary>
        private Text m_PlaneToPlaneDistanceInYText;
        /// <summary>
        /// 基站飞行范围（根据舞步求得）
        /// </summary>
        [SerializeField]
        [Tooltip("基站飞行范围")]
        [Space(5)]
        private RectTransform m_StationFlightRangeRect;
        /// <summary>
        /// 基站飞行长度
        /// </summary>
        [SerializeField]
        [Tooltip("基站飞行长度")]
        private Text m_StationFlightLengthText;
        /// <summary>
        /// 基站飞行宽度
        /// </summary>
        [SerializeField]
        [Tooltip("基站飞行宽度")]
        private Text m_StationFlightWidthText;
        /// <summary>
        /// 切换4基站开关
        /// </summary>
        [SerializeField]
        [Tooltip("切换4基站")]
        [Space(5)]
        private Toggle m_FourStationToggle;
        /// <summary>
        /// 切换6基站开关
        /// </summary>
        [SerializeField]
        [Tooltip("切换6基站")]
        private Toggle m_SixStationToggle;
        /// <summary>
        /// 切换8基站开关
        /// </summary>
        [SerializeField]
        [Tooltip("切换8基站")]
        private Toggle m_EightStationToggle;
        /// <summary>
        /// 基站x轴最小安全间距
        /// </summary>
        [SerializeField]
        [Tooltip("基站间距")]
        [Space(5)]
        private Text m_StationMinSpaceInXText;
        /// <summary>
        /// 基站y轴最小安全间距
        /// </summary>
        [SerializeField]
        [Tooltip("基站间距")]
        private Text m_StationMinSpaceInYText;
        /// <summary>
        /// 基站最大安全高度
        /// </summary>
        [SerializeField]
        [Tooltip("基站间距")]
        private Text m_StationMaxHeightText;

        /// <summary>
        /// The PlacementItem children under m_PlacementItemsParent are reused across refreshes, and
        /// new ones are created from the prefab only when there are more drones than existing
        /// children.
        /// </summary>
        [Header("飞机摆放")]
        /// <summary>
        /// 队形节点的父级
        /// </summary>
        [SerializeField]
        private RectTransform m_PlacementItemsParent;
        /// <summary>
        /// 队形节点预制件
        /// </summary>
        [SerializeField]
        private PlacementItem m_PlacementItemPrefab;
        /// <summary>
        /// 队形节点
        /// </summary>
        private PlacementItem[] m_PlacementItems;
        /// <summary>
        /// 舞步文件夹路径
        /// </summary>
        private string m_DanceFolderPath;

        /// <summary>
        /// 舞步
        /// </summary>
        private DanceStep m_DanceStep;
        /// <summary>
        /// 位置信息
        /// </summary>
        private Vector3[] m_Positions;

        /// <summary>
        /// 队形节点的Size大小
        /// </summary>
        private float m_PlacementItemSize;
        /// <summary>
        /// 4基站开关开启了
        /// </summary>
        /// <param name="isOn"></param>
        private void OnFourStationToggleValueChanged(bool isOn)
        {
            // All three toggles are recolored, so the label of whichever toggle is on turns dark
            // and the rest turn white; isOn is not read, so the same layout is applied whenever
            // this toggle's value changes.
            RefreshToggleImageAndLabelColor(m_FourStationToggle);
            RefreshToggleImageAndLabelColor(m_SixStationToggle);
            RefreshToggleImageAndLabelColor(m_EightStationToggle);

            // Slot 0 of m_StationDistanceRects is the 4-station drawing area, slot 1 the 6-station
            // area and slot 2 the 8-station area; only the chosen one stays active, and the other
            // handlers rely on the same order.
            m_StationDistanceRects[0].gameObject.SetActive(true);
            m_StationDistanceRects[1].gameObject.SetActive(false);
            m_StationDistanceRects[2].gameObject.SetActive(false);

            // Icons and numbers come first, then the distance labels, which read m_StationRange as
            // set earlier by RefreshStationDistance.
            RefreshStationRectTransforms(4);
            RefrshStationDistanceTexts(4);
        }
        /// <summary>
        /// 6基站开关开启了
        /// </summary>
        /// <param name="isOn"></param>
        private void OnSixStationToggleValueChanged(bool isOn)
        {
            // This is the 6-station counterpart of the 4-station handler: the same recolor, with
            // only drawing area 1 active, and then 6 passed to both refresh calls.
            RefreshToggleImageAndLabelColor(m_FourStationToggle);
            RefreshToggleImageAndLabelColor(m_SixStationToggle);
            RefreshToggleImageAndLabelColor(m_EightStationToggle);
            m_StationDistanceRects[0].gameObject.SetActive(false);
            m_StationDistanceRects[1].gameObject.SetActive(true);
            m_StationDistanceRects[2].gameObject.SetActive(false);

            RefreshStationRectTransforms(6);
            RefrshStationDistanceTexts(6);
        }

        /// <summary>
        /// 8基站开关开启了
        /// </summary>
        /// <param name="isOn"></param>
        private void OnEightStationToggleValueChanged(bool isOn)
        {
            // This is the 8-station counterpart: only drawing area 2 stays active, and 8 is passed
            // to both refresh calls.
            RefreshToggleImageAndLabelColor(m_FourStationToggle);
            RefreshToggleImageAndLabelColor(m_SixStationToggle);
            RefreshToggleImageAndLabelColor(m_EightStationToggle);

            m_StationDistanceRects[0].gameObject.SetActive(false);
            m_StationDistanceRects[1].gameObject.SetActive(false);
            m_StationDistanceRects[2].gameObject.SetActive(true);

            RefreshStationRectTransforms(8);
            RefrshStationDistanceTexts(8);
        }

        /// <summary>
        /// 刷新激活Toggle的文字和Image图片的颜色
        /// </summary>
        /// <param name="toggle"></param>
        private void RefreshToggleImageAndLabelColor(Toggle toggle)
        {
            // RGB 44/49/70 is the label color for the toggle that is on; only the first Text under
            // the toggle is changed.
            Color color = new Color(44 / 255f, 49 / 255f, 70 / 255f, 1);
            toggle.GetComponentInChildren<Text>().color = toggle.isOn ? color : Color.white;
        }

        /// <summary>
        /// 刷新基站图标
        /// </summary>
        /// <param name="stationCapacity"></param>
        private void RefreshStationRectTransforms(int stationCapacity)
        {
            // A null icon array gives a capacity of zero, so both loops below are skipped and no
            // icon is touched.
            int maxCapacity = m_StationImages == null ? 0 : m_StationImages.Length;

            // The label array is rebuilt on every call from the first Text under each icon, with
            // inactive ones included, so labels hidden by an earlier layout are still found and
            // can be shown again.
            m_StationIDTexts = new Text[maxCapacity];

            int[] indexs;
            for (int i = 0; i < maxCapacity; i++)
            {
                m_StationIDTexts[i] = m_StationImages[i].GetComponentInChildren<Text>(true);
            }

            // indexs lists which icon slots a layout uses. Four stations use slots 0–3, eight use
            // all slots, and six use 0, 1, 2, 3, 5 and 7, leaving slots 4 and 6 empty. Any other
            // capacity falls back to the 4-station set.
            switch (stationCapacity)
            {
                case 4:
                    indexs = new int[] { 0, 1, 2, 3 };
                    break;
                case 6:
                    indexs = new int[] { 0, 1, 2, 3, 5, 7 };
                    break;
                case 8:
                    indexs = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
                    break;
                default:
                    indexs = new int[] { 0, 1, 2, 3 };
                    break;
            }

            for (int i = 0; i < maxCapacity; i++)
            {
                // A slot's position inside indexs becomes the station number that is shown. For 6
                // stations, slot 5 is labelled 4 and slot 7 is labelled 5. Unused slots get -1,
                // which is written to the label, but the label is hidden.
                int index = Array.FindIndex(indexs, value => value == i);
                bool activeTag = index >= 0;
                m_StationImages[i].gameObject.SetActive(activeTag);
                m_StationIDTexts[i].gameObject.SetActive(activeTag);

                m_StationIDTexts[i].text = string.Format("{0}", index);
            }
        }

        /// <summary>
        /// 刷新基站的距离文本
        /// </summary>
        /// <param name="stationCapacity">基站的总位置</param>
        private void RefrshStationDistanceTexts(int stationCapacity)
        {
            // The capacity maps to a drawing-area index in the same 0/1/2 order the toggle
            // handlers use; an unknown capacity falls back to the 4-station area.
            int curIndex;
            switch (stationCapacity)
            {
                case 4:
                    curIndex = 0;
                    break;
                case 6:
                    curIndex = 1;
                    break;
                case 8:
                    curIndex = 2;
                    break;
                default:
                    curIndex = 0;
                    break;
            }
            // 当前激活的基站绘画区域
            m_StationDistanceImages = m_StationDistanceRects[curIndex].GetComponentsInChildren<Image>();
            // Only active children are collected, because includeInactive is not passed. The Image
            // array is cached for RefreshPlacementDistanceGroup, which reads its entries by index.
            m_StationDistanceTexts = m_StationDistanceRects[curIndex].GetComponentsInChildren<Text>();

            // 刷新绘画区域的位置
            float sizeX = m_StationRange.x; // 基站Size的x轴
            // m_StationRange holds the flight length and width in metres, already clamped to at
            // least 2 by RefreshStationDistance, which must run before this method.
            float sizeY = m_StationRange.y; // 基站Size的y轴

            float distanceHalfInX = sizeX / 2;
            float distanceHalfInY = sizeY / 2;

            // The labels each layout shows are: for 4 stations, width then length; for 6, width
            // then two half-widths; for 8, two half-widths then two half-lengths. With
            // m_StationRange (10, 6), the 8-station texts read 3.00m, 3.00m, 5.00m, 5.00m.
            float[] distances;
            switch (stationCapacity)
            {
                case 4:
                    distances = new float[] { sizeY, sizeX };
                    break;
                case 6:
                    distances = new float[] { sizeY, distanceHalfInY, distanceHalfInY };
                    break;
                case 8:
                    distances = new float[] { distanceHalfInY, distanceHalfInY, distanceHalfInX, distanceHalfInX };
                    break;
                default:
                    distances = new float[] { sizeY, sizeX };
                    break;
            }

            // The number of active Text children in the chosen area must equal the number of
            // distances (2, 3 or 4); otherwise an error is logged and the labels keep their old
            // values.
            if (m_StationDistanceTexts == null || distances.Length != m_StationDistanceTexts.Length)
            {
                Debug.LogError(string.Format("基站的间距数组为空或基站间距数组和距离数组的长度不一致! {0:HH:mm:ss:fff}", DateTime.Now));
                return;
            }

            for (int i = 0; m_StationDistanceTexts != null && i < m_StationDistanceTexts.Length; i++)
            {
                m_StationDistanceTexts[i].text = string.Format("{0:F2}m", distances[i]);
            }
        }

        #region 摆放基站
        /// <summary>
        /// 刷新基站队形摆放面板
        /// </summary>
        private void RefreshStationPlacementPanel()
        {
            // Station mode uses 145-pixel items, with the first item centred at half an item
            // (72.5) from the corner, on a 350-pixel base grid that is rescaled below. m_Space is
            // reset here on each call, so repeated refreshes do not compound the rescale.
            m_QRPlacementGroup.gameObject.SetActive(false);
            m_StationPlacementGroup01.gameObject.SetActive(true);
            m_StationPlacementGroup02.gameObject.SetActive(true);
            m_OriginalPosition = new Vector2(72.5f, 72.5f);
            m_Space = new Vector2(350f, 350);
            m_PlacementItemSize = 145;

            // 器材摆放的位置行和列的数量缓存
            HashSet<float> rowCount = new HashSet<float>(); // 计算行数
            HashSet<float> columnCount = new HashSet<float>(); // 计算列数

            // 飞机的总数量
            int droneNumber = m_DanceStepInfo.dronenum;
            // m_Positions is sized from the step info's drone count, while the dance-step arrays
            // are sized from the header, so the loop assumes the step holds at least dronenum
            // rows.
            m_Positions = new Vector3[droneNumber];

            m_FirstRowSecondColumnPlacementItemsIndex = m_SecondRowFirstColumnPlacementItemsIndex = 0;

            // Both search anchors start at drone 0's frame-0 position, so the scan below measures
            // the first positive gap after it.
            Vector3 rowTargetPosition = new Vector3(m_DanceStep.x[0, 0], m_DanceStep.y[0, 0], m_DanceStep.z[0, 0]), columnTargetPosition = rowTargetPosition;
            m_PlaneToPlaneDistanceInX = m_PlaneToPlaneDistanceInY = 0f;

            float maxPositionInX = 0, maxPositionInY = 0;

            // 获取真实的坐标位置
            for (int i = 0; i < droneNumber; i++)
            {
                m_Positions[i] = new Vector3(m_DanceStep.x[i, 0], m_DanceStep.y[i, 0], m_DanceStep.z[i, 0]);

                rowCount.Add(m_Positions[i].x);
                columnCount.Add(m_Positions[i].y);

                // At i = 0 the gap is 0, so the anchor keeps moving to the previous drone until x
                // first increases. For drones at x 0, 0, 1.5, the gap becomes 1.5 at i = 2, which
                // is stored as the spacing and the index. If x never increases, the spacing stays
                // 0 and the index ends at the last drone.
                if (m_PlaneToPlaneDistanceInX <= 0)
                {
                    m_PlaneToPlaneDistanceInX = m_Positions[i].x - rowTargetPosition.x;
                    rowTargetPosition = m_Positions[i];

                    m_FirstRowSecondColumnPlacementItemsIndex = i;
                }

                // This is the same scan on y: the first positive step between consecutive drones
                // gives the row spacing and the index of the drone in the second row and first
                // column.
                if (m_PlaneToPlaneDistanceInY <= 0)
                {
                    m_PlaneToPlaneDistanceInY = m_Positions[i].y - columnTargetPosition.y;
                    columnTargetPosition = m_Positions[i];
                    m_SecondRowFirstColumnPlacementItemsIndex = i;
                }

                // Both maxima start at 0, so negative coordinates never lower them; they feed the
                // range-rectangle scale in RefreshStationRange.
                maxPositionInX = Mathf.Max(maxPositionInX, (m_Positions[i].x));
                maxPositionInY = Mathf.Max(maxPositionInY, (m_Positions[i].y));
            }

            // Rows come from the distinct y count and columns from the distinct x count, and both
            // drive the grid spacing, the parent size and the visibility of the plane-to-plane
            // lines.
            m_StationPlacementRow = columnCount.Count;
            m_StationPlacementColumn = rowCount.Count;

            // 刷新队形节点
            int initialSpace = 10;
            float gridSpacingX = m_StationPlacementColumn <= 1 ? m_Space.x : ((float)initialSpace / m_StationPlacementColumn) * m_Space.x;
            float gridSpacingY = m_StationPlacementRow <= 1 ? m_Space.y : ((float)initialSpace / m_StationPlacementRow) * m_Space.y;
            m_Space = new Vector2(gridSpacingX, gridSpacingY);


            // Station mode asks for the flight range with a zero offset, while QR mode passes the
            // loaded offset. RefreshStationDistance must run before the toggle handling below,
            // because it sets m_StationRange.
            int targetFrameRate;
            float maxLength;
            float maxWidth;
            float maxHeight;
            if (GameEntry.ExternalData == null)
            {
                GetDanceStepFlightRange(m_DanceFolderPath, Vector2.zero, out targetFrameRate, out maxLength, out maxWidth, out maxHeight);
                RefreshStationDistance(maxLength, maxWidth, maxHeight);;
            }
            else
            {
                GameEntry.ExternalData.GetDanceStepFlightRange(m_DanceFolderPath, Vector2.zero, out targetFrameRate, out maxLength, out maxWidth, out maxHeight);
                RefreshStationDistance(maxLength, maxWidth, maxHeight);
            }

            // This call uses the rescaled m_Space and the row and column counts, so it has to come
            // after the spacing is computed.
            RefreshStationRange(maxPositionInX, maxPositionInY, maxLength, maxWidth);


            // Setting isOn raises onValueChanged only when the value actually changes, so the
            // direct call makes sure the 4-station layout is applied even when that toggle was
            // already on.
            m_FourStationToggle.isOn = true;
            OnFourStationToggleValueChanged(true);

            // Items are placed last, because RefreshPlacementDistanceGroup, which runs at their
            // end, reads the distance images cached by the toggle handler above.
            ShowOrHideStationPlacementItems();
        }
        /// <summary>
        /// 刷新基站飞机范围
        /// </summary>
        /// <param name="maxPositionInX"></param>
        /// <param name="maxPositionInY"></param>
        /// <param name="maxLength"></param>
        /// <param name="maxWidth"></param>
        private void RefreshStationRange(float maxPositionInX, float maxPositionInY, float maxLength, float maxWidth)
        {
            // The parent spans from the first item's edge to the last item's edge: (count − 1) ×
            // spacing plus one item size. With 3 columns at about 1166.7 px spacing, that gives 2
            // × 1166.7 + 145 ≈ 2478 px.
            float width = (m_StationPlacementColumn <= 0) ? 0 : ((m_StationPlacementColumn - 1) * m_Space.x + m_PlacementItemSize);
            float height = (m_StationPlacementRow <= 0) ? 0 : ((m_StationPlacementRow - 1) * m_Space.y + m_PlacementItemSize);

            m_PlacementItemsParent.anchoredPosition = Vector2.zero;
            m_PlacementItemsParent.sizeDelta = new Vector2(width, height);

            // Dividing by 100 undoes the ×100 applied in GetDanceStepFlightRange, so the labels
            // show header-scale values with a metre suffix.
            float length = maxLength / 100f;
            float area = maxWidth / 100f;

            m_StationFlightLengthText.text = string.Format("{0:F2}m", length);
            m_StationFlightWidthText.text = string.Format("{0:F2}m", area);

            // These are the pixel distances between the centres of the first and last item on each
            // axis.
            float horizontalAverageLength = (m_StationPlacementColumn <= 0) ? 0 : (m_StationPlacementColumn - 1) * m_Space.x;
            float verticalAverageLength = (m_StationPlacementRow <= 0) ? 0 : (m_StationPlacementRow - 1) * m_Space.y;

            // The range rectangle scales that pixel span by flight length over the largest frame-0
            // coordinate. With a 2333 px span, a length of 10 and a max x of 5, the rectangle is
            // 4666 px wide.
            float x = horizontalAverageLength * length / maxPositionInX;
            float y = verticalAverageLength * area / maxPositionInY;

            m_StationFlightRangeRect.anchoredPosition = Vector2.zero;
            m_StationFlightRangeRect.sizeDelta = new Vector2(x, y);
        }

        /// <summary>
        /// 刷新基站距离
        /// </summary>
        /// <param name="maxLength"></param>
        /// <param name="maxWidth"></param>
        /// <param name="maxHeight"></param>
        private void RefreshStationDistance(float maxLength, float maxWidth, float maxHeight)
        {
            // Length and width are clamped to between 2 and 65535 and height to between 0.5 and
            // 25. For example, a maxHeight of 3000 becomes 25.
            float length = Mathf.Clamp(maxLength / 100f, 2, 65535);
            float width = Mathf.Clamp(maxWidth / 100, 2, 65535);
            float height = Mathf.Clamp(maxHeight / 100, 0.5f, 25);

            // The clamped length and width are kept for RefrshStationDistanceTexts, which the
            // toggle handlers call next.
            m_StationRange = new Vector2(length, width);

            // The UnityEngine.Object bool check is false when the localization component is
            // missing, and the built-in Chinese labels are used in that case. The minimum-spacing
            // figures are fixed at 0.50m.
            if (GameEntry.Localization)
            {
                m_StationMinSpaceInXText.text = GameEntry.Localization.GetString("61008") + ": 0.50m";
                m_StationMinSpaceInYText.text = GameEntry.Localization.GetString("61009") + ": 0.50m";
                m_StationMaxHeightText.text = string.Format("{0}: {1:F2}m", GameEntry.Localization.GetString("61004"), height);
            }
            else
            {
                m_StationMinSpaceInXText.text = "最小X间距: 0.50m";
                m_StationMinSpaceInYText.text = "最小Y间距: 0.50m";
                m_StationMaxHeightText.text = string.Format("最高高度: {0:F2}m", height);
            }

            // Drone 0's frame-0 x and y are shown as its distance to the zero station, raised to
            // at least 0.50 by the clamp.
            float tmpZeroStationToZeroPlaneDistanceInX = Mathf.Clamp(m_Positions[0].x, 0.5f, 65535);
            m_ZeroStationToZeroPlaneDistanceInXText.text = string.Format("{0:F2}m", tmpZeroStationToZeroPlaneDistanceInX);

            float tmpZeroStationToZeroPlaneDistanceInY = Mathf.Clamp(m_Positions[0].y, 0.5f, 65535);
            m_ZeroStationToZeroPlaneDistanceInYText.text = string.Format("{0:F2}m", tmpZeroStationToZeroPlaneDistanceInY);

            // The plane-to-plane labels use the raw spacing from the scan, so they read 0.00m when
            // there is only one column or row.
            m_PlaneToPlaneDistanceInXText.text = string.Format("{0:F2}m", m_PlaneToPlaneDistanceInX);
            m_PlaneToPlaneDistanceInYText.text = string.Format("{0:F2}m", m_PlaneToPlaneDistanceInY);
        }

        /// <summary>
        /// 显示或者关闭无人机摆放(DanceStepInfo必须为最新值,可为null)
        /// </summary>
        private void ShowOrHideStationPlacementItems()
        {
            // Nothing is placed unless dronenum is positive and matches both the position count
            // and the DanceStepId count; a dance step that did not load or only partly loaded
            // leaves the old items unchanged.
            ushort droneNumber = m_DanceStepInfo.dronenum;
            if (droneNumber <= 0 || m_Positions == null || m_Positions.Length != droneNumber || m_DanceStep.DanceStepId == null || m_DanceStep.DanceStepId.Length != droneNumber)
            {
                return;
            }

            // Inactive children are included, so items shut down by an earlier refresh are reused
            // rather than duplicated.
            m_PlacementItems = m_PlacementItemsParent.GetComponentsInChildren<PlacementItem>(true);

            int placementItemsLength = m_PlacementItems.Length;
            // When the existing items are too few or just enough, they are all reused and the rest
            // are instantiated; when there are more items than drones, the surplus items are shut
            // down.
            if (placementItemsLength <= droneNumber)
            {
                ShowStationPlacementItems(placementItemsLength, droneNumber);
                
            }
            else
            {
                HideStationPlacementItems(placementItemsLength, droneNumber);
            }

            // The distance lines are drawn after the items, because they read the items' final
            // transform positions.
            RefreshPlacementDistanceGroup();
        }

        /// <summary>
        /// 显示基站摆放
        /// </summary>
        /// <param name="placementItemsLength">器材摆放的长度</param>
        /// <param name="droneNumber">无人机编号</param>
        private void ShowStationPlacementItems(int placementItemsLength, ushort droneNumber)
        {
            // Developer mode is read once and passed to every item's Initialize.
            bool isDeveloperMode = (GameEntry.DroneMgr && GameEntry.DroneMgr.DeveloperMode);
            for (ushort i = 0; i < droneNumber; i++)
            {
                int id = m_DanceStep.DanceStepId[i];

                Vector3 position = m_Positions[i];

                // Each drone's grid cell is its offset from drone 0 divided by the plane spacing.
                // With x0 = 0, a spacing of 1.5 and x = 3, size_X is 2, so x = 72.5 + 2 ×
                // m_Space.x. When the spacing is zero, every drone falls in the first column or
                // row.
                float size_X = m_PlaneToPlaneDistanceInX <= 0 ? 0 : (position.x - m_Positions[0].x) / m_PlaneToPlaneDistanceInX;
                float size_Y = m_PlaneToPlaneDistanceInY <= 0 ? 0 : (position.y - m_Positions[0].y) / m_PlaneToPlaneDistanceInY;
                float x = m_OriginalPosition.x + size_X * m_Space.x;
                float y = m_OriginalPosition.y + size_Y * m_Space.y;

                Vector2 newAnchorredPosition = new Vector2(x, y);

                // Item i always shows drone i, so the first-row and second-row indices found
                // earlier also index m_PlacementItems. Names are padded to three digits, so id 7
                // becomes PlacementItem@007.
                if (i < placementItemsLength)
                {
                    // 刷新位置即可
                    m_PlacementItems[i].Initialize(id, newAnchorredPosition, m_PlacementItemSize, position, isDeveloperMode);
                    m_PlacementItems[i].name = string.Format("PlacementItem@{0:D3}", id);
                }
                else
                {
                    // 需要实例化位置
                    PlacementItem placementItem = Instantiate(m_PlacementItemPrefab, m_PlacementItemsParent);
                    placementItem.name = string.Format("PlacementItem@{0:D3}", id);
                    placementItem.Initialize(id, newAnchorredPosition, m_PlacementItemSize, position, isDeveloperMode);
                }
            }

            // The array is re-read so it includes the instances just created; they are appended as
            // the parent's last children, which keeps drone order.
            m_PlacementItems = m_PlacementItemsParent.GetComponentsInChildren<PlacementItem>(true);
        }

        /// <summary>
        /// 隐藏基站摆放(这里只需要刷新位置)
        /// </summary>
        /// <param name="placementItemsLength">器材摆放的长度</param>
        /// <param name="droneNumber">无人机编号</param>
        private void HideStationPlacementItems(int placementItemsLength, ushort droneNumber)
        {
            // For the first droneNumber items this does the same positioning as
            // ShowStationPlacementItems; every item past that count is shut down.
            bool isDeveloperMode = (GameEntry.DroneMgr && GameEntry.DroneMgr.DeveloperMode);
            for (ushort i = 0; i < placementItemsLength; i++)
            {
                if (i < droneNumber)
                {
                    // 刷新位置即可
                    int id = m_DanceStep.DanceStepId[i];

                    Vector3 position = m_Positions[i];

                    float size_X = m_PlaneToPlaneDistanceInX <= 0 ? 0 : (position.x - m_Positions[0].x) / m_PlaneToPlaneDistanceInX;
                    float size_Y = m_PlaneToPlaneDistanceInY <= 0 ? 0 : (position.y - m_Positions[0].y) / m_PlaneToPlaneDistanceInY;

                    float x = m_OriginalPosition.x + size_X * m_Space.x;
                    float y = m_OriginalPosition.y + size_Y * m_Space.y;

                    Vector2 newAnchorredPosition = new Vector2(x, y);

                    m_PlacementItems[i].Initialize(id, newAnchorredPosition, m_PlacementItemSize, position, isDeveloperMode);
                    m_PlacementItems[i].name = string.Format("PlacementItem@{0:D3}", id);
                }
                else
                {
                    // 关闭多余的节点
                    m_PlacementItems[i].Shutdown();
                }
            }
        }

        /// <summary>
        /// 刷新基站摆放飞机距离组图【注意：控件节点的层次： 7~14节点】
        /// </summary>
        private void RefreshPlacementDistanceGroup()
        {
            // Entry 0 of the cached Image array anchors the horizontal line. The second entry is
            // 1, 2 or 3 for the 4-, 6- and 8-station areas, and which child each index names
            // follows the hierarchy order of the active area.
            int index = 0;
            int index4StationToggle = m_FourStationToggle.isOn ? 1 : (m_SixStationToggle.isOn ? 2 : 3);

            // All points are converted into m_StationPlacementGroup01's local space through the
            // canvas camera, so the line maths below works in a single frame.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_StationPlacementGroup01, m_StationDistanceImages[index].transform.position, m_Canvas.worldCamera, out Vector2 distance_0_station);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_StationPlacementGroup01, m_StationDistanceImages[index4StationToggle].transform.position, m_Canvas.worldCamera, out Vector2 distance_1_station);

            // With fewer than two columns or rows, the matching plane-to-plane line is hidden and
            // its second point falls back to Vector3.zero; its size is still written but not
            // shown.
            bool isStationPlacementColumnGreatorOrEqual2 = m_StationPlacementColumn >= 2;
            m_PlaneToPlaneDistanceInXImage.gameObject.SetActive(isStationPlacementColumnGreatorOrEqual2);

            bool isStationPlacementRowGreatorOrEqual2 = m_StationPlacementRow >= 2;
            m_PlaneToPlaneDistanceInYImage.gameObject.SetActive(isStationPlacementRowGreatorOrEqual2);

            Vector3 position_0_placementItem = m_PlacementItems[0].transform.position;
            Vector3 position_1_placementItem = isStationPlacementColumnGreatorOrEqual2 ? m_PlacementItems[m_FirstRowSecondColumnPlacementItemsIndex].transform.position : Vector3.zero;
            Vector3 position_1_x_placementItem = isStationPlacementRowGreatorOrEqual2 ? m_PlacementItems[m_SecondRowFirstColumnPlacementItemsIndex].transform.position : Vector3.zero;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_StationPlacementGroup01, position_0_placementItem, m_Canvas.worldCamera, out Vector2 distance_0_placementItem);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_StationPlacementGroup01, position_1_placementItem, m_Canvas.worldCamera, out Vector2 distance_1_placementItem);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_StationPlacementGroup01, position_1_x_placementItem, m_Canvas.worldCamera, out Vector2 distance_1_x_placementItem);

            // The horizontal zero-station line runs from distance image 0 to drone 0, and the
            // vertical one from the second distance image to drone 0. Each is centred at the
            // midpoint and drawn 10 px thick.
            float x1 = distance_0_placementItem.x - distance_0_station.x;
            float y1 = distance_0_placementItem.y - distance_1_station.y;
            Vector2 center1 = new Vector2((distance_0_placementItem.x + distance_0_station.x) / 2.0f, distance_0_placementItem.y);
            Vector2 center2 = new Vector2(distance_0_placementItem.x, (distance_0_placementItem.y + distance_1_station.y) / 2.0f);

            RectTransform _zeroStationToZeroPlaneDistanceInXImage = m_ZeroStationToZeroPlaneDistanceInXImage.rectTransform;
            RectTransform _zeroStationToZeroPlaneDistanceInYImage = m_ZeroStationToZeroPlaneDistanceInYImage.rectTransform;

            _zeroStationToZeroPlaneDistanceInXImage.anchoredPosition = center1;
            _zeroStationToZeroPlaneDistanceInXImage.sizeDelta = new Vector2(x1, 10);
            _zeroStationToZeroPlaneDistanceInYImage.anchoredPosition = center2;
            _zeroStationToZeroPlaneDistanceInYImage.sizeDelta = new Vector2(10, y1);

            // The spacing lines run from drone 0 to the drones found at the
            // first-row-second-column and second-row-first-column indices, centred between them
            // and drawn 10 px thick.
            float x2 = distance_1_placementItem.x - distance_0_placementItem.x;
            float y2 = distance_1_x_placementItem.y - distance_0_placementItem.y;

            Vector2 center3 = new Vector2((distance_1_placementItem.x + distance_0_placementItem.x) / 2.0f, distance_0_placementItem.y);
            Vector2 center4 = new Vector2(distance_0_placementItem.x, (distance_1_x_placementItem.y + distance_0_placementItem.y) / 2.0f);

            RectTransform _planeToPlaneDistanceInXImage = m_PlaneToPlaneDistanceInXImage.rectTransform;
            RectTransform _planeToPlaneDistanceInYImage = m_PlaneToPlaneDistanceInYImage.rectTransform;

            _planeToPlaneDistanceInXImage.anchoredPosition = center3;
            _planeToPlaneDistanceInXImage.sizeDelta = new Vector2(x2, 10);
            _planeToPlaneDistanceInYImage.anchoredPosition = center4;
            _planeToPlaneDistanceInYImage.sizeDelta = new Vector2(10, y2);
        }
        #endregion

        /// <summary>
        /// 摆放队形安全区域图在Hierarchy的节点
        /// </summary>
        private RectTransform PlacementImageRectTransform
        {
            get
            {
                // The placement image's RectTransform is what gets panned, zoomed, sized and reset
                // throughout the class.
                return m_PlacementImage.rectTransform;
            }
        }
        // 生命周期方法--------------------------------------------------------------------------------------------------------
        private void Awake()
        {
            // Both ratio fields accept only decimal input, and each is parsed when editing ends.
            m_ClosePanelButton.onClick.AddListener(OnClosePanelButtonClickEvent);
            m_MoveRatioInputField.contentType = InputField.ContentType.DecimalNumber;
            m_ScaleRatioInputField.contentType = InputField.ContentType.DecimalNumber;
            m_MoveRatioInputField.onEndEdit.AddListener(OnMoveRatioInputFieldEndEdit);
            m_ScaleRatioInputField.onEndEdit.AddListener(OnScaleRatioInputFieldEndEdit);

            // The canvas and the four distance labels are cached here; RefreshStationDistance and
            // RefreshPlacementDistanceGroup need them, so they must not be called before Awake.
            m_Canvas = GetComponentInParent<Canvas>();
            m_ZeroStationToZeroPlaneDistanceInXText = m_ZeroStationToZeroPlaneDistanceInXImage.GetComponentInChildren<Text>();
            m_ZeroStationToZeroPlaneDistanceInYText = m_ZeroStationToZeroPlaneDistanceInYImage.GetComponentInChildren<Text>();
            m_PlaneToPlaneDistanceInXText = m_PlaneToPlaneDistanceInXImage.GetComponentInChildren<Text>();
            m_PlaneToPlaneDistanceInYText = m_PlaneToPlaneDistanceInYImage.GetComponentInChildren<Text>();
            // Toggle listeners are added last; from then on, any later isOn change, including the
            // one in RefreshStationPlacementPanel, reaches the handlers.
            m_FourStationToggle.onValueChanged.AddListener(OnFourStationToggleValueChanged);
            m_SixStationToggle.onValueChanged.AddListener(OnSixStationToggleValueChanged);
            m_EightStationToggle.onValueChanged.AddListener(OnEightStationToggleValueChanged);
        }

        /// <summary>
        /// 当"关闭队形摆放按钮"被点击式的回调事件
        /// </summary>
        private void OnClosePanelButtonClickEvent()
        {
            // Closing goes through the same full reset used by callers.
            Shutdown();
        }

        /// <summary>
        /// 当移动缩放系数输入框编辑完毕的回调事件
        /// </summary>
        /// <param name="value"></param>
        private void OnMoveRatioInputFieldEndEdit(string value)
        {
            // The value is multiplied by the input axis and Time.deltaTime in
            // RefreshPlacementImageAnchoredPosition3D, so it works as pixels per second at full
            // input.
            m_HorizontalAndVerticalRatio = ParseUtility.ParseFloat(value);
        }

        /// <summary>
        /// 当摆放图片缩放系数输入框编辑完毕的回调事件
        /// </summary>
        /// <param name="value"></param>
        private void OnScaleRatioInputFieldEndEdit(string value)
        {
            // The value is multiplied by the scroll value and Time.deltaTime in
            // RefreshPlacementImageSizeDelta to give the change in scale per frame.
            m_ScaleRatio = ParseUtility.ParseFloat(value);
        }

        /// <summary>
        /// 刷新队形摆放面板
        /// </summary>
        public void RefreshPlacementPanel(string danceStepFolderPath, StoreMode storeMode, DanceStepInfo danceStepInfo, TextAlignment alignment)
        {
            // positionType 1 selects station (UWB) layout; 2 and any other value select QR.
            gameObject.SetActive(true);
            m_DanceFolderPath = danceStepFolderPath;
            m_DanceStepInfo = danceStepInfo;

            switch (danceStepInfo.positionType)
            {
                case 1:
                    m_LocationMode = LocationMode.UWB;
                    break;
                case 2:
                    m_LocationMode = LocationMode.QR;
                    break;
                default:
                    m_LocationMode = LocationMode.QR;
                    break;
            }

            // 摆放图片相对于安全区的边界的最小和最大的缩放值
            PlacementImageRectTransform.anchorMin = PlacementImageRectTransform.anchorMax = Vector2.zero;
            // The image is anchored at the bottom-left corner of its parent with its pivot in the
            // centre, so anchoredPosition is the image centre measured from that corner, which is
            // what the pan clamp assumes.
            PlacementImageRectTransform.pivot = Vector2.one * 0.5f;

            // The safe-area size is worked out from the canvas size times the anchor span alone. A
            // 1920×1080 canvas with anchors from (0.05, 0) to (0.95, 1) gives 1728×1080.
            Vector2 canvasSizeDelta = (m_Canvas.transform as RectTransform).sizeDelta;
            Vector2 anchorMin = m_SafeAreaPanel.anchorMin;
            Vector2 anchorMax = m_SafeAreaPanel.anchorMax;

            float width = canvasSizeDelta.x * anchorMax.x - canvasSizeDelta.x * anchorMin.x;
            float height = canvasSizeDelta.y * anchorMax.y - canvasSizeDelta.y * anchorMin.y;
            m_SafeAreaPanelSizeDelta = new Vector2(width, height);

            // Center puts the image centre in the middle of the safe area. Left and Right use
            // minus or plus a quarter of its size. For a 1920×1080 area this gives (960, 540),
            // (−480, −270) and (480, 270). The pan clamp in the next OnUpdate then moves the image
            // into its allowed range.
            Vector2 anchoredPosition3D;
            switch (alignment)
            {
                case TextAlignment.Left:
                    anchoredPosition3D = -m_SafeAreaPanelSizeDelta / 4f;
                    break;
                case TextAlignment.Center:
                    anchoredPosition3D = m_SafeAreaPanelSizeDelta / 2f;
                    break;
                case TextAlignment.Right:
                    anchoredPosition3D = m_SafeAreaPanelSizeDelta / 4f;
                    break;
                default:
                    anchoredPosition3D = m_SafeAreaPanelSizeDelta / 2f;
                    break;
            }
            PlacementImageRectTransform.anchoredPosition3D = anchoredPosition3D;
            // The image is always a 4096-pixel square, and zoom changes only its localScale.
            PlacementImageRectTransform.sizeDelta = Vector2.one * PlacementImageDefaultSizeDelta;

            // The minimum scale fits the 4096 square into the shorter safe-area side: a side of
            // 1080 gives 1080/4096 ≈ 0.264, and station mode takes 0.02 off that. The maximum is
            // five times the inverse, about 19 for QR. The image starts at the minimum.
            float minScale = Mathf.Min(m_SafeAreaPanelSizeDelta.x, m_SafeAreaPanelSizeDelta.y);
            float scaleFactor = minScale < PlacementImageDefaultSizeDelta ? minScale / PlacementImageDefaultSizeDelta : 1f;
            
            m_MinScaleValue = m_LocationMode == LocationMode.QR ? scaleFactor : scaleFactor - 0.02f;
            m_MaxScaleValue = 1 / m_MinScaleValue * 5;
            PlacementImageRectTransform.localScale = (Vector3.one) * m_MinScaleValue;

            // The offset is loaded before the dance step, because the loader adds it to every
            // coordinate; the Vector2 offset passed as a Vector3 gets z = 0.
            if(GameEntry.ExternalData == null)
            {
                // 获取舞步的偏移位置
                m_DanceStepOffset = GetDanceStepOffset(storeMode, m_DanceFolderPath);
                m_DanceStep = LoadDanceStepFile(m_DanceFolderPath, storeMode, m_DanceStepOffset);
            }
            else
            {
                // 获取舞步的偏移位置
                m_DanceStepOffset = GameEntry.ExternalData.GetDanceStepOffset(storeMode, m_DanceFolderPath);
                m_DanceStep = GameEntry.ExternalData.LoadDanceStepFile(m_DanceFolderPath, storeMode, m_DanceStepOffset);
            }



            // The chosen branch sets the grid constants and then places the items, so it runs only
            // after m_DanceStep has loaded.
            if (m_LocationMode == LocationMode.QR)
            {
                RefreshQRPlacementPanel();
            }
            else
            {
                RefreshStationPlacementPanel();
            }
        }

        /// <summary>
        /// 获取文件夹下的舞步文件的次序
        /// </summary>
        /// <param name="folderPath">文件夹路径</param>
        /// <returns></returns>
        public List<uint> GetDanceStepIds(string folderPath)
        {
            // Only top-level .dac files that pass RegexUtility's check are used. A failed number
            // extraction is logged, but uint.MaxValue is still added. The ascending sort makes
            // ids[i] the file for drone slot i, so dancestep1, dancestep10 and dancestep2 give 1,
            // 2, 10.
            List<uint> ids = new List<uint>();
            FileInfo[] danceStepFileInfos = new DirectoryInfo(folderPath).GetFiles("*.dac", SearchOption.TopDirectoryOnly);
            for (int i = 0; danceStepFileInfos != null && i < danceStepFileInfos.Length; i++)
            {
                FileInfo fileInfo = danceStepFileInfos[i];
                if (RegexUtility.ValidDanceStepFile(fileInfo.Name))
                {
                    uint result = RegexUtility.GetUintValue(fileInfo.Name);
                    if (result == uint.MaxValue)
                    {
                        Debug.LogError("将" + fileInfo.Name + "内的非负整数提取失败!");
                    }
                    ids.Add(result);
                }
            }
            ids.Sort();
            return ids;
        }

        /// <summary>
        /// 加载舞步文件夹下的舞步文件
        /// </summary>
        /// <param name="folderPath">舞步文件夹的路径（相对路径）</param>
        /// <param name="danceStepOffset">舞步的偏移位置</param>
        public DanceStep LoadDanceStepFile(string folderPath, StoreMode storeMode, Vector3 danceStepOffset)
        {
            // 获取组合文件架下的队形数量和绑定的飞机数量
            string relativeDanceStepHeaderFilePath = folderPath + "/" + "dancestep_header.dac";
            // The header's second line is split on spaces. Token 2 is the drone count, left at 0
            // if it does not parse. Token 0 is multiplied by 30 and rounded up to give the frame
            // count, so 12.5 gives 375 frames.
            string[] headerInformations = File.ReadAllLines(relativeDanceStepHeaderFilePath);
            char[] spaceSeparator = new char[] { ' ' };
            string[] headerLastInformationSequence = headerInformations[1].Split(spaceSeparator);

            int droneNumber;
            int.TryParse(headerLastInformationSequence[2], out droneNumber);
            int maxFrameNumber = (int)Math.Ceiling(ParseUtility.TryParseFloat(headerLastInformationSequence[0]) * 30);

            DanceStep danceStep = new DanceStep(droneNumber, maxFrameNumber);

            // The i-th sorted id is written to DanceStepId slot i, and that file is parsed. Any
            // exception, including more files than drone slots, is logged and that file is
            // skipped.
            List<uint> ids = GetDanceStepIds(folderPath);
            for (int i = 0; i < ids.Count; i++)
            {
                uint id = ids[i];

                try
                {
                    danceStep.DanceStepId[i] = (int)id;

                    string fileNameExtension = string.Format("dancestep{0}.dac", id); // e.g [dancestep1.dac]
                    string danceStepFilePath = folderPath + "/" + fileNameExtension;
                    byte[] bytes = File.ReadAllBytes(danceStepFilePath);
                    AnalyzeDanceStepFileBytes(ref danceStep, bytes, storeMode, danceStepOffset);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    continue;
                }
            }

            return danceStep;
        }

        /// <summary>
        /// 解析舞步文件的字节
        /// </summary>
        /// <param name="danceStep"></param>
        /// <param name="bytes"></param>
        /// <param name="danceStepOffset"></param>
        private void AnalyzeDanceStepFileBytes(ref DanceStep danceStep, byte[] bytes, StoreMode storeMode, Vector3 danceStepOffset)
        {
            // Program mode ignores the offset; the Universal, Authorize and any other modes add it
            // to every position.
            Vector3 position = storeMode switch
            {
                StoreMode.Universal => danceStepOffset,
                StoreMode.Authorize => danceStepOffset,
                StoreMode.Program => Vector3.zero,
                _ => danceStepOffset
            };

            // Byte 3 picks which drone row the file fills, and frame records start at byte 44.
            // Each record is 12 bytes: three Int16 coordinates, four single bytes for r, g, b and
            // ctr, and an Int16 yaw. A raw x of 250 becomes 2.5 plus offset.x.
            byte formationIndex = bytes[3];
            int index = 44;
            int maxFrameNumber = danceStep.x.GetLength(1);

            // The loop stops at the header's frame count or at the end of the bytes, whichever
            // comes first; the index step here skips the 2-byte yaw just read.
            for (int i = 0; i < maxFrameNumber && index < bytes.Length; index += 2, i++)
            {
                danceStep.x[formationIndex, i] = (BitConverter.ToInt16(bytes, index) / 100f + position.x);
                index += 2;
                danceStep.y[formationIndex, i] = (BitConverter.ToInt16(bytes, index) / 100f + position.y);
                index += 2;
                danceStep.z[formationIndex, i] = (BitConverter.ToInt16(bytes, index) / 100f + position.z);
                index += 2;
                danceStep.r[formationIndex, i] = bytes[index];
                index++;
                danceStep.g[formationIndex, i] = bytes[index];
                index++;
                danceStep.b[formationIndex, i] = bytes[index];
                index++;
                danceStep.ctr[formationIndex, i] = bytes[index];
                index++;
                danceStep.yaw[formationIndex, i] = BitConverter.ToInt16(bytes, index);
            }
        }

        /// <summary>
        /// 获取舞步0号位置摆放的偏移值
        /// </summary>
        /// <param name="danceStepFolderPath">舞步文件夹路径（相对路径）</param>
        /// <returns></returns>
        public Vector2 GetDanceStepOffset(StoreMode storeMode, string danceStepFolderPath)
        {
            // Program mode never uses an offset file and returns zero at once.
            if (storeMode == StoreMode.Program)
            {
                return Vector2.zero;
            }

            // offset.txt is read as UTF-8. The text after the colon on each of its first two lines
            // gives x and y, so "x:1.5" and "y:-2" give (1.5, −2). A missing file or an exception
            // while reading or splitting leaves the offset at zero.
            string danceStepOffsetFile = string.Format("{0}/offset.txt", danceStepFolderPath);
            if (!File.Exists(danceStepOffsetFile))
            {
                Debug.LogWarning("获取舞步0号位置摆放的偏移值失败,舞步偏移值文件不存在,文件路径:" + danceStepOffsetFile);
                return Vector2.zero;
            }

            float x_offset = 0;
            float y_offset = 0;
            try
            {
                string content = File.ReadAllText(danceStepOffsetFile, System.Text.Encoding.UTF8);

                char[] newLineSeparator = new[] { '\n' };
                char[] spaceSeparator = new[] { ':' };
                string[] information_0 = (content.Split(newLineSeparator))[0].Split(spaceSeparator);
                string[] information_1 = (content.Split(newLineSeparator))[1].Split(spaceSeparator);

                x_offset = ParseUtility.TryParseFloat(information_0[1]);
                y_offset = ParseUtility.TryParseFloat(information_1[1]);
            }
            catch(Exception e)
            {
                Debug.LogError(string.Format("获取舞步0号位置摆放的偏移值失败!{0}",e));
            }

            return new Vector2(x_offset, y_offset);
        }

        /// <summary>
        /// 获取舞步的最高高度和横纵向数据
        /// </summary>
        /// <param name="folderPath">舞步的文件夹路径</param>
        /// <param name="offset">偏移量</param>
        /// <param name="targetFrameRate"></param>
        /// <param name="maxLength">舞步在横向的最大长度(以米为单位) -- 毫米单位除以100</param>
        /// <param name="maxWidth">舞步在纵向的最大长度(以米为单位) --毫米单位除以100</param>
        public void GetDanceStepFlightRange(string folderPath, Vector2 offset, out int targetFrameRate, out float maxLength, out float maxWidth, out float maxHeight)
        {
            // These defaults are returned when the header is missing: 30 fps, 50 for length and
            // width, and 0 for height. If parsing fails, values already assigned before the
            // failure are kept.
            targetFrameRate = 30;
            maxLength = maxWidth = 50f;
            maxHeight = 0;

            string filePath = $"{folderPath}/dancestep_header.dac";

            if(!File.Exists(filePath))
            {
                Debug.LogWarning($"获取舞步的最高高度和横纵向数据失败,文件不存在,文件路径:{filePath}");
                return;
            }

            try
            {
                string[] contents = File.ReadAllLines(filePath);

                // The frame rate is token 1 of the header's second line, truncated to an int.
                float frameRate =  ParseUtility.TryParseFloat(contents[1].Split(" ".ToCharArray())[1]);
                targetFrameRate = (int)(frameRate); // 目标帧率

                // The third line holds three pairs of numbers, and only the second of each pair is
                // used, ×100. Length and width add |offset| × 100 and have a floor of 50. For the
                // line "0 12 0 8 0 15" with offset (1, 0), length is 1300, width 800 and height
                // 1500.
                string[] informations = contents[2].Split(" ".ToCharArray());

                float length = Mathf.Abs(new Vector2(ParseUtility.ParseFloat(informations[0]), ParseUtility.ParseFloat(informations[1])).y * 100) + Mathf.Abs(offset.x * 100);
                maxLength = length <= 50 ? 50 : length;

                float width = Mathf.Abs(new Vector2(ParseUtility.ParseFloat(informations[2]), ParseUtility.ParseFloat(informations[3])).y * 100) + Mathf.Abs(offset.y * 100);
                maxWidth = width <= 50 ? 50 : width;

                Vector2 v = new Vector2(ParseUtility.ParseFloat(informations[4]), ParseUtility.ParseFloat(informations[5]));
                maxHeight = v.y * 100;
            }
            catch(Exception e)
            {
                Debug.LogError(string.Format("解析舞步文件失败!{0}",e));
            }
        }

        /// <summary>
        /// 刷新二维码队形摆放面板
        /// </summary>
        private void RefreshQRPlacementPanel()
        {
            // QR mode uses 80-pixel items, with the first item centred at (102, 102), and each
            // coordinate unit maps to 480 pixels; m_Space is not rescaled here.
            m_QRPlacementGroup.gameObject.SetActive(true);
            m_StationPlacementGroup01.gameObject.SetActive(false);
            m_StationPlacementGroup02.gameObject.SetActive(false);
            m_OriginalPosition = new Vector2(102f, 102f);
            m_Space = new Vector2(480f, 480);
            m_PlacementItemSize = 80;

            // 弄清楚真实的坐标位置
            int droneNumber = m_DanceStepInfo.dronenum;
            m_Positions = new Vector3[droneNumber];
            // Frame-0 coordinates are taken after the offset was added at load time, so they place
            // the items directly.
            for (int i = 0; i < droneNumber; i++)
            {
                m_Positions[i] = new Vector3(m_DanceStep.x[i, 0], m_DanceStep.y[i, 0], m_DanceStep.z[i, 0]);
            }

            // 长 宽 高
            float maxLength;
            float maxWidth;
            float maxHeight;
            // 目标帧率
            int targetFrameRate;

            // QR mode passes the loaded offset, so the reported length and width grow by its
            // absolute value.
            if (GameEntry.ExternalData == null)
            {
                GetDanceStepFlightRange(m_DanceFolderPath, m_DanceStepOffset, out targetFrameRate, out maxLength, out maxWidth, out maxHeight);
                RefreshQRFilghtRange(maxLength, maxWidth, maxHeight);
            }
            else
            {
                GameEntry.ExternalData.GetDanceStepFlightRange(m_DanceFolderPath, m_DanceStepOffset, out targetFrameRate, out maxLength, out maxWidth, out maxHeight);
                RefreshQRFilghtRange(maxLength, maxWidth, maxHeight);
            }


            ShowOrHideQRPlacementItems();
        }

        /// <summary>
        /// 刷新二维码摆放的长宽高
        /// </summary>
        /// <param name="maxLength"></param>
        /// <param name="maxWidth"></param>
        /// <param name="maxHeight"></param>
        private void RefreshQRFilghtRange(float maxLength, float maxWidth, float maxHeight)
        {
            // The items' parent fills the whole 4096 square, and the range rectangle is drawn
            // inside it.
            m_PlacementItemsParent.anchoredPosition = Vector2.zero;
            m_PlacementItemsParent.sizeDelta = Vector2.one * PlacementImageDefaultSizeDelta;

            float length = maxLength / 100f;
            float area = maxWidth / 100f;
            float height = maxHeight / 100f;

            m_QRFlightLengthText.text = string.Format("{0:F2}m", length);
            m_QRFlightWidthText.text = string.Format("{0:F2}m", area);

            if (GameEntry.Localization)
            {
                m_QRFlightHeightText.text = string.Format("{0}: {1:F2}m", GameEntry.Localization.GetString("61004"), height);
            }
            else
            {
                m_QRFlightHeightText.text = string.Format("最高高度: {0:F2}m", height);
            }

            // The length is counted in 0.3-unit cells. For a length of 3, that is 10 cells, so the
            // width is 10 × 80 + 11 × 64 + 40 − 100 = 1444 px and the anchored x is 1444/2 + 100 =
            // 822.
            float DancePlacementWidth = (length) / 0.3f; // 算出了舞步摆放的宽度，比0.3f差一份（max/0.3f）
            float DancePlacementHeight = area / 0.3f;// 算出了舞步摆放的高度，比0.3f差一份 (高/0.3f)

            float dancePlacementItemHalfSize = m_PlacementItemSize / 2f;
            float quarterOfPlacementItemSize = 64f;
            float distance = 100f;

            float QRFlightRangeRect_w = DancePlacementWidth * m_PlacementItemSize + (DancePlacementWidth + 1) * quarterOfPlacementItemSize + dancePlacementItemHalfSize - distance;
            float QRFlightRangeRect_h = DancePlacementHeight * m_PlacementItemSize + (DancePlacementHeight + 1) * quarterOfPlacementItemSize + dancePlacementItemHalfSize - distance;

            float anchoredPosition_w = (QRFlightRangeRect_w) / 2f + distance;
            float anchoredPosition_h = (QRFlightRangeRect_h) / 2f + distance;

            m_QRFlightRangeRect.anchoredPosition = new Vector2(anchoredPosition_w, anchoredPosition_h);
            m_QRFlightRangeRect.sizeDelta = new Vector2(QRFlightRangeRect_w, QRFlightRangeRect_h);
            
        }

        // ---------------------------刷新二维码队形位置------------------------------
        /// <summary>
        /// 初始化队形摆放面板
        /// </summary>
        public void Initialize()
        {
            // The panel is hidden and the mode reset to QR. Android and iPhone get a move ratio of
            // 70 and a scale ratio of 0.03, while other platforms get 3000 and 100, and both
            // fields show the chosen values.
            gameObject.SetActive(false);
            m_DanceStepInfo = new DanceStepInfo();
            m_LocationMode = LocationMode.QR; // 二维码飞行
            m_DanceFolderPath = null;
            m_DanceStepOffset = Vector2.zero;
            m_DanceStep = new DanceStep();
            m_Positions = null;

            m_HorizontalAndVerticalRatio = (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) ? 70 : 3000;
            m_ScaleRatio = (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) ? 0.03f : 100;

            m_MoveRatioInputField.text = string.Format("{0}", m_HorizontalAndVerticalRatio);
            m_ScaleRatioInputField.text =string.Format("{0}", m_ScaleRatio);

            // The image goes back to the origin at full size and scale 1; RefreshPlacementPanel
            // sets its real position and scale later.
            PlacementImageRectTransform.anchoredPosition3D = Vector2.zero;
            PlacementImageRectTransform.sizeDelta = Vector2.one * PlacementImageDefaultSizeDelta;
            PlacementImageRectTransform.localScale = Vector2.one;
        }

        /// <summary>
        /// 每帧更新
        /// </summary>
        public void OnUpdate()
        {
            // Nothing runs while the panel object is inactive, so the owner can call this every
            // frame.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // 开发者模式下显示比例输入框
            bool developerMode = (GameEntry.DroneMgr && GameEntry.DroneMgr.DeveloperMode);
            // The ratio fields are shown only in developer mode, and SetActive is called only when
            // the state changes.
            if (m_MoveRatioInputField.gameObject.activeSelf != developerMode)
            {
                m_MoveRatioInputField.gameObject.SetActive(developerMode);
            }

            if (m_ScaleRatioInputField.gameObject.activeSelf != developerMode)
            {
                m_ScaleRatioInputField.gameObject.SetActive(developerMode);
            }

            // Pan and zoom run only after the input-field visibility check above.
            RefreshPlacementAnchoredPosition3DAndSizeDelta();
        }

        /// <summary>
        /// 关闭队形摆放
        /// </summary>
        public void Shutdown()
        {
            // The dance data, cached arrays and image transform are cleared, and every known item
            // is shut down. m_LocationMode is left as it is, and RefreshPlacementPanel sets it
            // again.
            m_DanceStepInfo = new DanceStepInfo();
            m_DanceFolderPath = null;
            m_DanceStepOffset = Vector2.zero;
            m_DanceStep = new DanceStep();
            m_Positions = null;

            PlacementImageRectTransform.anchoredPosition3D = Vector2.zero;
            PlacementImageRectTransform.sizeDelta = Vector2.one * PlacementImageDefaultSizeDelta;
            PlacementImageRectTransform.localScale = Vector2.one;

            m_StationIDTexts = null;
            m_StationDistanceImages = null;
            m_StationDistanceTexts = null;

            // Items are shut down rather than destroyed, so the next refresh finds them again as
            // inactive children.
            for (int i = 0; m_PlacementItems != null && i < m_PlacementItems.Length; i++)
            {
                m_PlacementItems[i].Shutdown();
            }
            m_PlacementItems = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 刷新队形摆放组的 anchoredPosition3D 值和 sizeDelta 值
        /// </summary>
        private void RefreshPlacementAnchoredPosition3DAndSizeDelta()
        {
            // Scale is updated first, because the position clamp uses the new scaled size.
            RefreshPlacementImageSizeDelta();
            RefreshPlacementImageAnchoredPosition3D();
        }

        /// <summary>
        /// 刷新摆放图的缩放值
        /// </summary>
        private void RefreshPlacementImageSizeDelta()
        {
            // The scroll value times Time.deltaTime times m_ScaleRatio is added to the scale, and
            // the result is clamped. On desktop, a ratio of 100, a scroll of 0.1 and a 0.016 s
            // frame add 0.16.
            float verticalValue = InputUtility.GetScrollValue();
            float scaleValue = PlacementImageRectTransform.localScale.x + verticalValue * Time.deltaTime * m_ScaleRatio;
            scaleValue = Mathf.Clamp(scaleValue, m_MinScaleValue, m_MaxScaleValue);

            PlacementImageRectTransform.localScale = Vector3.one * scaleValue;
        }

        /// <summary>
        /// 刷新摆放图的位置,摆放图的四边的边界不能小于安全区的边界
        /// </summary>
        private void RefreshPlacementImageAnchoredPosition3D()
        {
            // Panning adds axis input times Time.deltaTime times m_HorizontalAndVerticalRatio to
            // the image centre, which is then clamped.
            Vector3 anchoredPosition3D = PlacementImageRectTransform.anchoredPosition3D;

            Vector2 position = InputUtility.GetHorizontalAndVerticalValue(1);
            anchoredPosition3D.x += position.x * Time.deltaTime * m_HorizontalAndVerticalRatio;
            anchoredPosition3D.y += position.y * Time.deltaTime * m_HorizontalAndVerticalRatio;

            float scaleValue = PlacementImageRectTransform.localScale.x;
            Vector2 sizeDelta = (PlacementImageRectTransform.sizeDelta) * scaleValue;

            // Each axis is clamped between half the scaled size plus padding and the safe size
            // minus that amount, in whichever order is smaller. At scale 1 in a 1920-wide area,
            // with the 4096 image and QR padding 0, x stays between −128 and 2048, so the image
            // always covers the area.
            float padding = m_LocationMode == LocationMode.QR ? 0 : 50;
            float paddingLeftInX = sizeDelta.x / 2f + padding;
            float minLeftTopValueInX = m_SafeAreaPanelSizeDelta.x - paddingLeftInX;

            float paddingLeftInY = sizeDelta.y / 2f + padding;
            float minLeftTopValueInY = m_SafeAreaPanelSizeDelta.y - paddingLeftInY;

            float minAnchoredPosition3DInX = Mathf.Min(paddingLeftInX, minLeftTopValueInX);
            float maxAnchoredPosition3DInX = Mathf.Max(paddingLeftInX, minLeftTopValueInX);

            float minAnchoredPosition3DInY = Mathf.Min(minLeftTopValueInY, paddingLeftInY);
            float maxAnchoredPosition3DInY = Mathf.Max(minLeftTopValueInY, paddingLeftInY);

            anchoredPosition3D.x = Mathf.Clamp(anchoredPosition3D.x, minAnchoredPosition3DInX, maxAnchoredPosition3DInX);
            anchoredPosition3D.y = Mathf.Clamp(anchoredPosition3D.y, minAnchoredPosition3DInY, maxAnchoredPosition3DInY);

            PlacementImageRectTransform.anchoredPosition3D = anchoredPosition3D;
        }



        /// <summary>
        /// 显示或者关闭无人机摆放(DanceStepInfo必须为最新值,可为null)
        /// </summary>
        private void ShowOrHideQRPlacementItems()
        {
            // The QR guard is the same as the station one: nothing is placed unless the drone
            // count matches the positions and the ids.
            int droneNumber = m_DanceStepInfo.dronenum;
            if (droneNumber <= 0 || m_Positions == null || m_Positions.Length != droneNumber || m_DanceStep.DanceStepId == null || m_DanceStep.DanceStepId.Length != droneNumber)
            {
                return;
            }

            // Inactive children are included so earlier items are reused; the split between
            // reusing and shutting down follows the same rule as in station mode.
            m_PlacementItems = m_PlacementItemsParent.GetComponentsInChildren<PlacementItem>(true);

            int placementItemsLength = m_PlacementItems.Length;
            if (placementItemsLength <= droneNumber)
            {
                ShowQRPlacementItems(placementItemsLength, droneNumber);
            }
            else
            {
                HideQRPlacementItems(placementItemsLength, droneNumber);
            }
        }

        /// <summary>
        /// 显示二维码摆放
        /// </summary>
        /// <param name="placementItemsLength">器材摆放的长度</param>
        /// <param name="droneNumber">无人机编号</param>
        private void ShowQRPlacementItems(int placementItemsLength, int droneNumber)
        {
            // Developer mode is read once and handed to each item.
            bool isDeveloperMode = (GameEntry.DroneMgr && GameEntry.DroneMgr.DeveloperMode);
            for (ushort i = 0; i < droneNumber; i++)
            {
                int id = m_DanceStep.DanceStepId[i];
                Vector3 position = m_Positions[i];

                // QR placement maps coordinates directly, with no division by plane spacing: x =
                // 102 + pos.x × 480, so a drone at x = 1.5 sits at 822 px.
                float x = m_OriginalPosition.x + position.x * m_Space.x;
                float y = m_OriginalPosition.y + position.y * m_Space.y;
                Vector2 newAnchorredPosition = new Vector2(x, y);

                // Existing items are repositioned; past their count, new items are instantiated
                // under the parent and named with a three-digit id.
                if (i < placementItemsLength)
                {
                    // 刷新位置即可
                    m_PlacementItems[i].Initialize(id, newAnchorredPosition, m_PlacementItemSize, position, isDeveloperMode);
                    m_PlacementItems[i].name = string.Format("PlacementItem@{0:D3}", id);
                }
                else
                {
                    // 需要实例化位置
                    PlacementItem placementItem = Instantiate(m_PlacementItemPrefab, m_PlacementItemsParent);
                    placementItem.name = string.Format("PlacementItem@{0:D3}", id);
                    placementItem.Initialize(id, newAnchorredPosition, m_PlacementItemSize, position, isDeveloperMode);
                }
            }

            // The array is re-read so later lookups and Shutdown cover the items just created.
            m_PlacementItems = m_PlacementItemsParent.GetComponentsInChildren<PlacementItem>(true);
        }

        /// <summary>
        /// 隐藏二维码摆放(这里只需要刷新位置)
        /// </summary>
        /// <param name="placementItemsLength">器材摆放的长度</param>
        /// <param name="droneNumber">无人机编号</param>
        private void HideQRPlacementItems(int placementItemsLength, int droneNumber)
        {
            // The first droneNumber items get the same direct mapping as ShowQRPlacementItems, and
            // each item beyond that count is shut down.
            bool isDeveloperMode = (GameEntry.DroneMgr && GameEntry.DroneMgr.DeveloperMode);
            for (ushort i = 0; i < placementItemsLength; i++)
            {
                if (i < droneNumber)
                {
                    // 刷新位置即可
                    int id = m_DanceStep.DanceStepId[i];
                    Vector3 position = m_Positions[i];

                    float sizeX = m_OriginalPosition.x + position.x * m_Space.x;
                    float sizeY = m_OriginalPosition.y + position.y * m_Space.y;
                    Vector2 newAnchorredPosition = new Vector2(sizeX, sizeY);

                    m_PlacementItems[i].Initialize(id, newAnchorredPosition, m_PlacementItemSize, position, isDeveloperMode);
                    m_PlacementItems[i].name = string.Format("PlacementItem@{0:D3}", id);
                }
                else
                {
                    // 关闭多余的节点
                    m_PlacementItems[i].Shutdown();
                }
            }
        }
    }
}
