// Stand-in for the DynamicScrollRect package's items: ScrollItemData, ScrollItem<T> and the internal base ScrollItem.
using UnityEngine;

namespace DynamicScrollRect
{
    public class ScrollItemData
    {
        public int Index { get; private set; }
        public ScrollItemData(int index) { Index = index; }
    }

    // An item object of the list; shows the data it is given (items are reused for other data while scrolling).
    public abstract class ScrollItem<T> : Internal.ScrollItem where T : ScrollItemData
    {
        protected virtual void InitItemData(T data) { Index = data.Index; }

        internal override void InitItem(ScrollItemData data) => InitItemData((T)data);
    }
}

namespace DynamicScrollRect.Internal
{
    public abstract class ScrollItem : MonoBehaviour
    {
        public int Index { get; set; }
        internal RectTransform RectTransform => transform as RectTransform;
        internal abstract void InitItem(ScrollItemData data);
    }
}
