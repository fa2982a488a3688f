/*
 * Displays one course level as a node on a level-select map. Initialized reads the level's number
 * from its asset name, shows the number within its chapter, counter-scales the two connector lines
 * against the canvas and wires the button. Clicking a locked level opens a tip; clicking an
 * unlocked one writes the asset ID to the "CurrentLevelId" setting and then notifies the
 * SelectForm. UpdateBorder shows border anchors according to the TriangleBorder flags.
 * UpdateLineRectTransform draws an L-shaped, two-segment line from one anchor to an end point.
 */
using UnityEngine;
using UnityEngine.UI;
using GameFramework;
using UnityGameFramework.Runtime;
using Aliyun.OSS.Util;
using LevelProgramming;

namespace GameMain
{
    /// <summary>
    /// 课程列表项(关卡)
    /// </summary>
    public class LevelItem : MonoBehaviour
    {
        #region 私有变量
        //关卡窗体
        private SelectForm m_SelectForm;
        //关卡挑战子流程
        private ProcedureSelection m_ProcedureSelection;
        #endregion

        #region 序列化字段
        /// <summary>
        /// 关卡编号
        /// </summary>
        [SerializeField]
        [Tooltip("关卡编号")]
        private int m_LevelId = 1;
        
        /// <summary>
        /// 关卡编号文本
        /// </summary>
        [SerializeField]
        private Text m_LevelIdText;
        //是否解锁
        private bool m_Unlocked;
        /// <summary>
        /// 关卡按钮
        /// </summary>
        [SerializeField]
        private Button m_LevelButton;
        /// <summary>
        /// 关卡的星数
        /// </summary>
        [SerializeField]
        private Image m_StarsImage;
        /// <summary>
        /// 线的图片
        /// </summary>
        [Space(5f)]
        [SerializeField]
        private RectTransform m_Line01RectTransform;
        /// <summary>
        /// 线的图片
        /// </summary>
        [SerializeField]
        private RectTransform m_Line02RectTransform;
        /// <summary>
        /// 方位
        /// </summary>
        [Space(5f)]
        [SerializeField]
        private TriangleBorder m_TriangleBorder;
        /// <summary>
        /// 左边方位
        /// </summary>
        [SerializeField]
        private Image m_LeftBorderImage;
        /// <summary>
        /// 右边方位
        /// </summary>
        [SerializeField]
        private Image m_RightBorderImage;
        /// <summary>
        /// 下边的方位
        /// </summary>
        [SerializeField]
        private Image m_DownBorderImage;
        #endregion
        /// <summary>
        /// Exposed so the owning map can lay out the lines and anchors.
        /// </summary>
        public RectTransform Line01RectTransform => m_Line01RectTransform;
        public RectTransform Line02RectTransform => m_Line02RectTransform;
        public TriangleBorder TriangleBorder
        {
            get => m_TriangleBorder;
            set => m_TriangleBorder = value;
        }
        public Transform LeftBorder => m_LeftBorderImage.transform;
        public Transform RightBorder=> m_RightBorderImage.transform;
        public Transform DownBorder => m_DownBorderImage.transform;

        /// <summary>
        /// 初始化课程关卡列表
        /// </summary>
        public void Initialized(SelectForm selectForm,Sprite levelSprite, Sprite starSprite, int chapterId, string levelAssetName, bool unlocked)
        {
            m_SelectForm = selectForm;
            if(selectForm!=null) m_ProcedureSelection = selectForm.ProcedureSelection;
            // Example: asset ID 2005 in chapter 2 gives 2005 % 2000 = 5 on screen, while m_LevelId
            // keeps 2005. chapterId must not be 0, because % by zero throws.
            int assetId = RegexUtility.GetIntValue(levelAssetName);
            m_LevelId = assetId;
            int levelId = assetId % (chapterId * 1000);
            m_LevelIdText.text = Utility.Text.Format("{0}", levelId);
            m_Unlocked = unlocked;
            m_StarsImage.overrideSprite = starSprite;
            if (selectForm == null || selectForm.Canvas == null)
            {
                // Without a form canvas, the nearest parent Canvas is used; if there is none, the
                // lines keep their scale.
                Canvas canvas = GetComponentInParent<Canvas>();
                if (canvas != null)
                {
                    float scaleFactor = 1f / canvas.transform.localScale.x;
                    // The lines are scaled by the inverse of the canvas x scale, so a canvas scale
                    // of 0.5 makes them 2.
                    m_Line02RectTransform.localScale = m_Line01RectTransform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
                }
            }
            else
            {
                float scaleFactor = 1f / selectForm.Canvas.transform.localScale.x;
                m_Line02RectTransform.localScale = m_Line01RectTransform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            }
                //关卡按钮
            m_LevelButton.image.overrideSprite = levelSprite;
            // Cleared first because Initialized can run again on the same item.
            m_LevelButton.onClick.RemoveAllListeners();
            m_LevelButton.onClick.AddListener(OnLevelButtonClickEvent);
        }
        /// <summary>
        /// 课程关卡按钮点击事件
        /// </summary>
        private void OnLevelButtonClickEvent()
        {
            if (!m_Unlocked) //先判断关卡是否解锁
            {
                // A locked level writes no setting; without a SelectForm there is no procedure, so
                // nothing happens.
                m_ProcedureSelection?.OpenLevelTipsForm(100008);
                return;
            }
            // The setting is written before the form is notified.
            GameEntry.Setting.SetInt("CurrentLevelId", m_LevelId);
            // Unity's bool check also treats a destroyed form as absent.
            if (m_SelectForm)
            {
                m_SelectForm.OnLevelButtonClickEvent();
            }
        }
        /// <summary>
        /// 更新边界
        /// </summary>
        public void UpdateBorder()
        {
            // TriangleBorder is combined with |. Each mix of the three sides maps to its images,
            // and any other value, including none, hides all three.
            switch (m_TriangleBorder)
            {
                case TriangleBorder.LeftBorder:
                    ShowOrHideBorder(true, false, false);
                    break;

                case TriangleBorder.RightBorder:
                    ShowOrHideBorder(false, true, false);
                    break;

                case TriangleBorder.DownBorder:
                    ShowOrHideBorder(false, false, true);
                    break;

                case TriangleBorder.LeftBorder | TriangleBorder.RightBorder:
                    ShowOrHideBorder(true, true, false);
                    break;

                case TriangleBorder.LeftBorder | TriangleBorder.DownBorder:
                    ShowOrHideBorder(true, false, true);
                    break;

                case TriangleBorder.RightBorder | TriangleBorder.DownBorder:
                    ShowOrHideBorder(false, true, true);
                    break;

                case TriangleBorder.LeftBorder | TriangleBorder.RightBorder | TriangleBorder.DownBorder:
                    ShowOrHideBorder(true, true, true);
                    break;

                default:
                    ShowOrHideBorder(false, false, false);
                    break;
            }
        }
        /// <summary>
        /// 显示或隐藏边框
        /// </summary>
        private void ShowOrHideBorder(bool showLeftBorder, bool showRightBorder, bool showDownBorder)
        {
            m_LeftBorderImage.gameObject.SetActive(showLeftBorder);
            m_RightBorderImage.gameObject.SetActive(showRightBorder);
            m_DownBorderImage.gameObject.SetActive(showDownBorder);
        }
        /// <summary>
        /// 更新线条RectTransform
        /// </summary>
        public void UpdateLineRectTransform(TriangleBorder triangleBorder01, TriangleBorder triangleBorder02, Vector3 endPoint)
        {
            // Picks the start anchor; any other value, including a combined one, falls back to the
            // right border.
            Vector3 originPoint = triangleBorder01 switch
            {
                TriangleBorder.LeftBorder => m_LeftBorderImage.rectTransform.position,
                TriangleBorder.RightBorder => m_RightBorderImage.rectTransform.position,
                TriangleBorder.DownBorder => m_DownBorderImage.rectTransform.position,
                _ => m_RightBorderImage.rectTransform.position,
            };
            // The two segments meet at the turning point, each with its own offset and length
            // change.
            Vector2 turningPoint = GetTurningPoint(triangleBorder01, triangleBorder02, originPoint, endPoint, out var offset1, out var offset2, out var extendedLength1, out var extendedLength2);
            UpdateImagePosition(m_Line01RectTransform, turningPoint, originPoint, offset1, extendedLength1);
            UpdateImagePosition(m_Line02RectTransform, turningPoint, endPoint, offset2, extendedLength2);
        }
        /// <summary>
        /// 获取转折点
        /// </summary>
        private Vector2 GetTurningPoint(TriangleBorder triangleBorder01, TriangleBorder triangleBorder02, Vector2 originPoint, Vector2 endPoint, out Vector2 line01Offset, out Vector2 line02Offset, out float line01ExtendedLengthValue, out float line02ExtendedLengthValue)
        {
            // These defaults mean no shift and no length change for any pair not listed.
            line01Offset = line02Offset = Vector2.zero;
            line01ExtendedLengthValue = line02ExtendedLengthValue = 0f;
            if (triangleBorder01 == TriangleBorder.RightBorder)
            {
                if (triangleBorder02 == TriangleBorder.LeftBorder)
                {
                    // Right to left: if the origin is not above the end, the line goes vertical
                    // first, turning at (origin.x, end.y); otherwise it goes horizontal first,
                    // turning at (end.x, origin.y).
                    if (originPoint.y <= endPoint.y)
                    {
                        // 2.5 is half of the default 5-unit line width, and -5 is the full width.
                        line01Offset = new Vector2(0, 2.5f);
                        line02ExtendedLengthValue = -5f;
                        return new Vector2(originPoint.x, endPoint.y);
                    }
                    line02Offset = new Vector2(0, 2.5f);
                    line01ExtendedLengthValue = -5f;
                    return new Vector2(endPoint.x, originPoint.y);
                }
                else if (triangleBorder02 == TriangleBorder.DownBorder)
                {
                    // Right to down: horizontal first, then down to the end point.
                    line02Offset = new Vector2(0, -2.5f);
                    line01ExtendedLengthValue = -5f;
                    return new Vector2(endPoint.x, originPoint.y);
                }
            }
            else if (triangleBorder01 == TriangleBorder.DownBorder && triangleBorder02 == TriangleBorder.LeftBorder)
            {
                // Down to left: vertical first, then horizontal.
                line01Offset = new Vector2(0, 2.5f);
                line02Offset = new Vector2(-2.5f, 0);
                return new Vector2(originPoint.x, endPoint.y);
            }
            // Every other pair goes vertical first and then horizontal.
            return new Vector2(originPoint.x, endPoint.y);
        }
        /// <summary>
        /// 更新图片位置
        /// </summary>
        private void UpdateImagePosition(RectTransform rectTransform, Vector2 turningPoint, Vector2 point, Vector2 linePositionOffset, float lineExtendedLengthValue, float lineWidth = 5f)
        {
            // Measures the segment's angle against Vector2.left; rotating by its negative lays the
            // rect's width axis along the segment. For example, a vertical segment gets ±90°.
            float rotationAngle = Vector2.SignedAngle(turningPoint - point, Vector2.left);
            // Centred halfway between the two points, then shifted by the offset.
            Vector2 linePosition = (point + turningPoint) / 2 + linePositionOffset;
            Quaternion quaternion = Quaternion.AngleAxis(-rotationAngle, Vector3.forward);
            rectTransform.SetPositionAndRotation(linePosition, quaternion);

            // Example: from (0,0) to (0,10) with an extension of -5 gives a 5 by 5 rect.
            float length = Vector2.Distance(point, turningPoint) + lineExtendedLengthValue;
            rectTransform.sizeDelta = new Vector2(length, lineWidth);
        }
    }
}
