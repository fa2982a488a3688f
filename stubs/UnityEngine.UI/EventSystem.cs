// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, EventSystem, BaseEventData, PointerEventData, RaycastResult.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        // Object each pointer is over, as the input driver reports it through ExecuteEvents (pointer down sets it, up clears it).
        internal static readonly Dictionary<int, GameObject> s_PointerOver = new Dictionary<int, GameObject>();

        GameObject m_Selected;
        bool m_SelectionGuard;

        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        public GameObject currentSelectedGameObject => m_Selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            m_SelectionGuard = true;
            if (selected == m_Selected) { m_SelectionGuard = false; return; }
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
            m_Selected = selected;
            ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        /// <summary>
        /// Only a pointer held down over an active object counts, and a pointer with any id does,
        /// unlike Unity, where this overload asks about the mouse pointer and is true while it
        /// merely hovers over an event system object.
        /// </summary>
        public bool IsPointerOverGameObject()
        {
            foreach (var kv in s_PointerOver)
                if (kv.Value != null && kv.Value.activeInHierarchy) return true;
            return false;
        }

        // Nothing is drawn, so the hit list is the object the pointer is reported over (topmost first).
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var kv in s_PointerOver)
                if (kv.Value != null && kv.Value.activeInHierarchy)
                    raycastResults.Add(new RaycastResult { gameObject = kv.Value });
        }

        protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }
    }

    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        // Screen space overlay: events carry no camera.
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
    }

    public struct RaycastResult
    {
        GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
    }
}
