// Stand-in for Unity's UnityEngine.UI layout and canvas helpers: LayoutGroup, VerticalLayoutGroup, GridLayoutGroup (settings held,
// no layout pass runs), AspectRatioFitter (one side follows the other) and CanvasScaler (keeps its root canvas sized to the screen;
// the reference resolution is held).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }
        [SerializeField] AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] float m_AspectRatio = 1f;
        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; UpdateRect(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; UpdateRect(); } }

        protected override void OnEnable() { base.OnEnable(); UpdateRect(); }

        // One side of the rect follows the other through the ratio.
        void UpdateRect()
        {
            if (!IsActive() || m_AspectRatio <= 0f) return;
            var rt = (RectTransform)transform;
            if (m_AspectMode == AspectMode.WidthControlsHeight)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
            else if (m_AspectMode == AspectMode.HeightControlsWidth)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
        }
    }

    // Constant pixel size: scale factor 1, applied to a root canvas every frame.
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }

        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.isRootCanvas) canvas.scaleFactor = m_ScaleFactor;
        }
    }
}
