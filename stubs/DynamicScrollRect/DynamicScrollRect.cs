// Stand-in for the DynamicScrollRect package's DynamicScrollRect: a ScrollRect whose content is a ScrollContent.
using UnityEngine.UI;
using ScrollItemBase = DynamicScrollRect.Internal.ScrollItem;

namespace DynamicScrollRect
{
    public class DynamicScrollRect : ScrollRect
    {
        // Scrolls the content so that the item comes to the start of the view.
        public void StartFocus(ScrollItemBase item)
        {
            if (item == null) return;
            var sc = content != null ? content.GetComponent<ScrollContent>() : GetComponentInChildren<ScrollContent>(true);
            if (sc == null) return;
            StopMovement();
            var rt = sc.transform as UnityEngine.RectTransform;
            if (rt != null) rt.anchoredPosition = sc.FocusPosition(item.Index);
            sc.Refresh();
        }
    }
}
