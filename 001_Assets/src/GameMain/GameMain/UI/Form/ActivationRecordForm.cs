/*
 * Lists activation records from a fixed in-memory array by filling the ActivationRecordItem
 * children under m_Parent. Each open stops any refresh coroutine, hides the refreshing panel and
 * rebinds items to records. It reuses existing children, instantiates more when there are fewer
 * children than records, and hides surplus ones. OnClose shuts down the items collected on open
 * and drops the array, so the next open queries the children again.
 */
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using CommunicationMgr;
using UnityEngine.Networking;

namespace GameMain
{
    public class ActivationRecordForm : UGuiForm
    {
        [SerializeField]private Button m_ReturnButton = null;
        [SerializeField]private Button m_RefreshButton = null;

        [Header("激活记录")]
        [SerializeField]private Transform m_Parent = null;
        [SerializeField]private ActivationRecordItem m_ActivationRecordItemPrefab = null;
        private ActivationRecordItem[] m_ActivationRecordItems = null;

        [Header("刷新面板")]
        [SerializeField]private RectTransform m_RefreshingPanel = null;
        private Coroutine m_RefreshingCoroutine = null;

        /// <summary>
        /// Fixed set of three records shown in array order; entry i is displayed with order number
        /// i + 1.
        /// </summary>
        private readonly ActivationRecordInfo[] m_ActivationRecordInfos = new ActivationRecordInfo[]
        {
            new ActivationRecordInfo(){SNCode = "1905F092025080500001", Status = 1, Millisecond = 1755499829156},
            new ActivationRecordInfo(){SNCode = "1905F092025080500001", Status = 0, Millisecond = 1755492600000},
            new ActivationRecordInfo(){SNCode = "1905F092025080500001", Status = 1, Millisecond = 1755486935101},
        };

        
        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
            
            ButtonsAddListener();
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);

            ShowOrHideRefreshingPanel(false);
            // StopCoroutine is skipped when nothing is running. The field is cleared either way,
            // so OnClose and later opens see no coroutine.
            if (m_RefreshingCoroutine != null)
            {
                StopCoroutine(m_RefreshingCoroutine);
            }
            m_RefreshingCoroutine = null;

            ShowOrHideActivationRecordItems();
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);

            ShowOrHideRefreshingPanel(false);
            if (m_RefreshingCoroutine != null)
            {
                StopCoroutine(m_RefreshingCoroutine);
            }
            m_RefreshingCoroutine = null;
            // The null check covers closing before any items were collected.
            for (int i = 0; m_ActivationRecordItems != null && i < m_ActivationRecordItems.Length; i++)
            {
                m_ActivationRecordItems[i].Shutdown();
            }
            m_ActivationRecordItems = null;
        }

        private void ButtonsAddListener()
        {
            m_ReturnButton.onClick.AddListener(OnReturnButtonClickEvent);
            m_RefreshButton.onClick.AddListener(OnRefreshButtonClickEvent);
        }

        private void OnReturnButtonClickEvent()
        {
            Close(true, 0.3f);
        }

        private void OnRefreshButtonClickEvent()
        {
            
        }

        private void ShowOrHideRefreshingPanel(bool active)
        {
            // SetActive is called only when the state actually changes.
            if (m_RefreshingPanel.gameObject.activeSelf != active)
            {
                m_RefreshingPanel.gameObject.SetActive(active);
            }
        }

        private void ShowOrHideActivationRecordItems()
        {
            if (m_Parent)
            {
                // Includes inactive children, so items hidden or instantiated during earlier opens
                // are found again. m_Parent must be set, because the array is read below without a
                // check.
                m_ActivationRecordItems = m_Parent.GetComponentsInChildren<ActivationRecordItem>(true);
            }
            int itemsLength = m_ActivationRecordItems.Length;
            int infosLength = m_ActivationRecordInfos.Length;
            // Equal counts take the show path, which reuses every child and instantiates none. For
            // example, 2 children and 3 records reuse both children and create one item, while 5
            // children and 3 records fill three and hide two.
            if (itemsLength <= infosLength)
            {
                ShowActivationRecordItems(itemsLength, infosLength);
            }
            else
            {
                HideActivationRecordItems(itemsLength, infosLength);
            }
        }

        private void ShowActivationRecordItems(int itemsLength, int infosLength)
        {
            for (int i = 0; i < infosLength; i++)
            {
                int order = i + 1;
                if (i < itemsLength)
                {
                    m_ActivationRecordItems[i].gameObject.SetActive(true);
                    m_ActivationRecordItems[i].Initialize(order, m_ActivationRecordInfos[i]);
                }
                else
                {
                    // The new item is not added to m_ActivationRecordItems; the next open's
                    // GetComponentsInChildren picks it up.
                    ActivationRecordItem item = Instantiate<ActivationRecordItem>(m_ActivationRecordItemPrefab, m_Parent);
                    item.Initialize(order, m_ActivationRecordInfos[i]);
                }
            }
        }

        private void HideActivationRecordItems(int itemsLength, int infosLength)
        {
            for (int i = 0; i < itemsLength; i++)
            {
                int order = i + 1;
                if (i < infosLength)
                {
                    m_ActivationRecordItems[i].gameObject.SetActive(true);
                    m_ActivationRecordItems[i].Initialize(order, m_ActivationRecordInfos[i]);
                }
                else
                {
                    // Items beyond the record count are hidden and shut down.
                    m_ActivationRecordItems[i].gameObject.SetActive(false);
                    m_ActivationRecordItems[i].Shutdown();
                }
            }
        }
    }
}
