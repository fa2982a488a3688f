/*
 * Shows a selectable band entry. Initialize stores the band number and shows it after a localized
 * label, and a click raises SelectBandButtonClickEvent with that number. OnUpdate colours the text
 * cyan when it matches the selected band and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class StationBandItem : MonoBehaviour
    {
        public delegate void SelectBandButtonClickDelegate(int band);

        public event SelectBandButtonClickDelegate SelectBandButtonClickEvent;

        [SerializeField] private Button m_BackgroundButton;
        [SerializeField] private Text m_StationBandText;

        [SerializeField] private int m_Band;

        private void Awake()
        {
            m_BackgroundButton.onClick.AddListener(OnSelectBandButtonClickEvent);
        }
        private void OnSelectBandButtonClickEvent()
        {
            SelectBandButtonClickEvent?.Invoke(m_Band);
        }

        public void Initialize(int band)
        {
            m_Band = band;
            m_StationBandText.text = string.Format("{0}{1}",GameEntry.Localization.GetString("63210"), band.ToString()); 
            
        }

        public void OnUpdate(int selectedBand)
        {
            bool isSelected = m_Band == selectedBand;
            m_StationBandText.color = isSelected ? new Color(134/255.0f, 244 / 255.0f, 222 / 255.0f) : Color.white;
        }

        public void Shutdown()
        {
            m_Band = 0;
            m_StationBandText.text = null;
            // All subscribers are dropped here, so a reused item must be subscribed again.
            SelectBandButtonClickEvent = null;
        }
    }
}
