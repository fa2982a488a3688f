// Stand-in for the DynamicScrollRect package's ScrollContent: a recycled list. It clones the template item only as
// many times as fit in the viewport (plus one spare on each side; all of them when the viewport has no size),
// lays them out one after another and, as the content scrolls, moves the items that left the view to the indexes
// that came in and gives them their data.
using System;
using System.Collections.Generic;
using UnityEngine;
using ScrollItemBase = DynamicScrollRect.Internal.ScrollItem;

namespace DynamicScrollRect
{
    public class ScrollContent : MonoBehaviour
    {
        [SerializeField] DynamicScrollRect _dynamicScrollRect;
        [SerializeField] ScrollItemBase _referenceItem;      // template; the first ScrollItem child when not set
        [SerializeField] float _spacing;

        readonly List<ScrollItemBase> _items = new List<ScrollItemBase>();
        List<ScrollItemData> _data = new List<ScrollItemData>();
        int _first = -1;

        RectTransform Rect => transform as RectTransform;
        bool Vertical => _dynamicScrollRect == null || _dynamicScrollRect.vertical || !_dynamicScrollRect.horizontal;

        float ItemLength
        {
            get
            {
                var rt = _referenceItem ? _referenceItem.RectTransform : null;
                if (rt == null) return 0f;
                var size = rt.rect.size;
                if (size == Vector2.zero) size = rt.sizeDelta;
                return Vertical ? size.y : size.x;
            }
        }

        float ViewLength
        {
            get
            {
                if (_dynamicScrollRect == null) return 0f;
                var vp = _dynamicScrollRect.viewport ? _dynamicScrollRect.viewport : _dynamicScrollRect.transform as RectTransform;
                if (vp == null) return 0f;
                var size = vp.rect.size;
                if (size == Vector2.zero) size = vp.sizeDelta;
                return Vertical ? size.y : size.x;
            }
        }

        float Step => ItemLength + _spacing;

        public void InitScrollContent(List<ScrollItemData> contentDatum)
        {
            if (_dynamicScrollRect == null) _dynamicScrollRect = GetComponentInParent<DynamicScrollRect>();
            if (_referenceItem == null)
                foreach (Transform child in transform)
                {
                    var item = child.GetComponent<ScrollItemBase>();
                    if (item != null && !_items.Contains(item)) { _referenceItem = item; break; }
                }
            if (_referenceItem == null) throw new InvalidOperationException("ScrollContent '" + name + "' has no reference item to clone");
            if (_referenceItem.transform.parent == transform) _referenceItem.gameObject.SetActive(false);

            _data = new List<ScrollItemData>(contentDatum ?? new List<ScrollItemData>());
            float view = ViewLength, step = Step;
            int pool = view > 0f && step > 0f ? Math.Min(_data.Count, (int)Math.Ceiling(view / step) + 2) : _data.Count;

            while (_items.Count > pool) { var it = _items[_items.Count - 1]; _items.RemoveAt(_items.Count - 1); Destroy(it.gameObject); }
            while (_items.Count < pool)
            {
                var clone = Instantiate(_referenceItem.gameObject, transform);
                clone.SetActive(true);
                _items.Add(clone.GetComponent<ScrollItemBase>());
            }

            var rt = Rect;
            if (rt != null)
            {
                float length = Math.Max(0f, _data.Count * step - _spacing);
                var sd = rt.sizeDelta;
                if (Vertical) sd.y = length; else sd.x = length;
                rt.sizeDelta = sd;
                rt.anchoredPosition = Vector2.zero;
            }
            _first = -1;
            for (int i = 0; i < _items.Count; i++) _items[i].Index = -1;
            Refresh();
        }

        // Anchored position the content takes to bring the item with this index to the start of the view.
        internal Vector2 FocusPosition(int index)
        {
            float max = Math.Max(0f, _data.Count * Step - _spacing - ViewLength);
            float offset = Math.Max(0f, Math.Min(index * Step, max));
            var p = Rect != null ? Rect.anchoredPosition : Vector2.zero;
            if (Vertical) p.y = offset; else p.x = -offset;
            return p;
        }

        void LateUpdate() => Refresh();

        internal void Refresh()
        {
            if (_items.Count == 0) return;
            float step = Step;
            float offset = 0f;
            if (Rect != null) offset = Vertical ? Rect.anchoredPosition.y : -Rect.anchoredPosition.x;
            int first = step > 0f ? (int)Math.Floor(offset / step) - 1 : 0;
            first = Math.Max(0, Math.Min(first, _data.Count - _items.Count));
            if (first == _first) return;
            _first = first;

            var free = new List<ScrollItemBase>();
            var shown = new HashSet<int>();
            foreach (var it in _items)
            {
                if (it.Index >= first && it.Index < first + _items.Count && !shown.Contains(it.Index)) shown.Add(it.Index);
                else free.Add(it);
            }
            for (int index = first; index < first + _items.Count; index++)
            {
                if (shown.Contains(index)) continue;
                var it = free[0];
                free.RemoveAt(0);
                var rt = it.RectTransform;
                if (rt != null) rt.anchoredPosition = Vertical ? new Vector2(0f, -index * step) : new Vector2(index * step, 0f);
                it.InitItem(_data[index]);
                it.Index = index;
            }
        }
    }
}
