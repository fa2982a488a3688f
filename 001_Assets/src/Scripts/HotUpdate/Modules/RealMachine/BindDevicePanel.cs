/*
 * Holds serialized references for a device-binding panel with a scroll list and close, cancel and
 * confirm buttons. The scroll item and data classes add nothing to their DynamicScrollRect bases.
 */
using DynamicScrollRect;
using GameFramework;
using GameFramework.Event;
using UnityEngine;
using UnityEngine.UI;

namespace Modules.RealMachine
{
    // 指定绑定的设备
    public class BindDevicePanel : MonoBehaviour
    {
        [SerializeField] ScrollContent m_ScrollContent;
        [SerializeField] Image m_Icon;
        [SerializeField] Button m_CloseButton;
        [SerializeField] Button m_CancelButton;
        [SerializeField] Button m_SureButton;
    }

    public class BindDeviceScrollItem : ScrollItem<BindDeviceScrollItemData>
    {

    }

    public class BindDeviceScrollItemData : ScrollItemData
    {
        public BindDeviceScrollItemData(int index) : base(index)
        {
        }
    }
}
