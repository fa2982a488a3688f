/*
 * In Awake, caps the frame rate at 60, builds _itemCount ScrollItemData entries indexed 0 upward,
 * and hands the list to the scroll content.
 */
using UnityEngine;
using System.Collections.Generic;
using DynamicScrollRect;

public class DemoUI : MonoBehaviour
{
    [SerializeField]
    private int _itemCount = 50;
    [SerializeField]
    private ScrollContent _content;

    private void Awake()
    {
        Application.targetFrameRate = 60;

        List<ScrollItemData> dataList = new List<ScrollItemData>();
        for(int i = 0; i < _itemCount; i++)
        {
            dataList.Add(new ScrollItemData(i));
        }

        _content.InitScrollContent(dataList);
    }
}
