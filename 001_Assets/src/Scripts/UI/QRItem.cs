/*
 * Shows a QR image labelled with one NetDevice's plane id; OnUpdate swaps the image to the green
 * or red sprite by result, and Shutdown drops the device reference.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class QRItem : MonoBehaviour
    {
        [SerializeField]
        private Image m_QRImage;

        [SerializeField]
        private Text m_PlaneIdText;

        public NetDevice NetDevice { get; private set; }

        public void Initialize(Sprite sprite, NetDevice netDevice)
        {
            NetDevice = netDevice;
            m_QRImage.overrideSprite = sprite;
            // A null device interpolates to an empty label.
            m_PlaneIdText.text = $"{NetDevice?.PlaneID}";
        }

        public void OnUpdate(bool success, Sprite greenSprite, Sprite redSprite)
        {
            m_QRImage.overrideSprite = success ? greenSprite : redSprite;
        }

        public void Shutdown()
        {
            NetDevice = null;
        }
    }
}
