/*
 * A scroll item that writes its data's Index into its label before base initialisation, and asks
 * the assigned DynamicScrollRect to focus on it.
 */
using DynamicScrollRect;
using DynamicScrollRect.Internal;
using TMPro;
using UnityEngine;

public class ScrollItemDefault : ScrollItem<ScrollItemData>
{
    [SerializeField]
    private DynamicScrollRect.DynamicScrollRect _dynamicScroll;

    [SerializeField]
    private TextMeshProUGUI _text;

    public void FocusOnItem()
    {
        _dynamicScroll.StartFocus(this);
    }

    protected override void InitItemData(ScrollItemData data)
    {
        _text.SetText(data.Index.ToString());

        base.InitItemData(data);
    }
}
