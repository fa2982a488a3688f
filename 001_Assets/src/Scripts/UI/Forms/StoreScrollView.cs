/*
 * Relays the events of recycled StoreItem cells to four events on the list itself, so a listener
 * subscribes once rather than to each cell. Each time a cell is rebound, UpdateCell hooks the
 * list's handlers to that cell's events and then fills the cell with its DanceStepInfo. Each
 * handler re-raises its arguments unchanged and does nothing when no one listens.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 舞步库的循环滚动列表,转发单元格的事件给舞步库界面
    /// </summary>
    public class StoreScrollView : CircularScrollView<StoreItem, DanceStepInfo>
    {
        public event StoreItem.CloseStoreFormDelegate CloseStoreFormEvent = null;
        public event StoreItem.RefreshPlacementPanelDelegate RefreshPlacementPanelEvent = null;
        public event StoreItem.RefreshGIFRawImageDelegate RefreshGIFRawImageEvent = null;
        public event StoreItem.RefreshDanceStepInfosDelegate RefreshDanceStepInfosEvent = null;

        protected override void UpdateCell(StoreItem cell, DanceStepInfo data)
        {
            // Removing before adding keeps exactly one subscription per event however often a cell
            // is reused; removing a handler that is not attached does nothing.
            cell.CloseStoreFormEvent -= OnCloseStoreForm;
            cell.CloseStoreFormEvent += OnCloseStoreForm;
            cell.RefreshPlacementPanelEvent -= OnRefreshPlacementPanel;
            cell.RefreshPlacementPanelEvent += OnRefreshPlacementPanel;
            cell.RefreshGIFRawImageEvent -= OnRefreshGIFRawImage;
            cell.RefreshGIFRawImageEvent += OnRefreshGIFRawImage;
            cell.RefreshDanceStepInfosEvent -= OnRefreshDanceStepInfos;
            cell.RefreshDanceStepInfosEvent += OnRefreshDanceStepInfos;
            cell.Initialize(data);
        }

        private void OnCloseStoreForm(bool ignoreFade, float duration)
        {
            CloseStoreFormEvent?.Invoke(ignoreFade, duration);
        }

        private void OnRefreshPlacementPanel(string danceStepFolderPath, StoreMode storeMode, DanceStepInfo danceStepInfo, TextAlignment alignment)
        {
            RefreshPlacementPanelEvent?.Invoke(danceStepFolderPath, storeMode, danceStepInfo, alignment);
        }

        private void OnRefreshGIFRawImage(bool active, string gifFilePath)
        {
            RefreshGIFRawImageEvent?.Invoke(active, gifFilePath);
        }

        private void OnRefreshDanceStepInfos()
        {
            RefreshDanceStepInfosEvent?.Invoke();
        }
    }
}
