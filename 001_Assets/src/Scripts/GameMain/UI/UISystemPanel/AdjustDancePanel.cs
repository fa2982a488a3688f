/*
 * Auto-land toggle panel: each press flips the flag, restyles the button, saves the flag in
 * settings and sends an enable or disable battery formation command. Initialized must be called to
 * load the saved flag, which defaults to on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameMain
{
    public class AdjustDancePanel : MonoBehaviour
    {
        [SerializeField] private Sprite m_ToggleOnSprite = null;
        [SerializeField] private Sprite m_ToggleOffSprite = null;
        [SerializeField] private Button m_AutoLandButton = null;
        private bool m_AutoLand = false;

        private DroneManager DroneManager
        {
            get
            {
                return GameEntry.DroneMgr;
            }
        }

        private void Awake()
        {
            m_AutoLandButton.onClick.AddListener(OnAutoLandButtonClickEvent);
        }

        /// <summary>
        /// The flag is saved before the command is sent and does not depend on how the send turns
        /// out.
        /// </summary>
        private void OnAutoLandButtonClickEvent()
        {
            m_AutoLand = !m_AutoLand;
            UpdateToggleButtonSprite(m_AutoLandButton, m_AutoLand);

            GameEntry.Setting.SetBool("AutoLand", m_AutoLand);
            GameEntry.Setting.Save();

            // Both ids are passed unchanged to the formation command builders below.
            DroneManager.GetZeroLinkedPlaneAndStartEndId(out ushort linkedPlaneId, out ushort linkedPlaneEndId);

            MAVLink.mavlink_formation_cmd_t formationCmdTuple = m_AutoLand ? CommunicationMgr.MavLink.GetFormationCmd_ENABLE_BATTERY_FS(linkedPlaneId, linkedPlaneEndId)
                : CommunicationMgr.MavLink.GetFormationCmd_DISABLE_BATTERY_FS(linkedPlaneId, linkedPlaneEndId);
            DroneManager.TCP_GroupCastML(formationCmdTuple, true);
        }

        /// <summary>
        /// Needs exactly two Text children, inactive ones included; otherwise it logs an error and
        /// leaves the button unchanged. When on, the first label turns half-transparent white and
        /// the second takes the dark colour; off swaps the two.
        /// </summary>
        private void UpdateToggleButtonSprite(Button button, bool toggleOn)
        {
            Text[] textArray = button.GetComponentsInChildren<Text>(true);
            if (textArray == null || textArray.Length != 2)
            {
                Debug.LogError(string.Format("{0}中不存在两个Text!", button.name));
                return;
            }
            if (toggleOn)
            {
                button.image.overrideSprite = m_ToggleOnSprite;
                textArray[0].color = new Color(1, 1, 1, 0.5019608f);
                textArray[1].color = new Color(0.145098f, 0.1490196f, 0.2117647f);
            }
            else
            {
                button.image.overrideSprite = m_ToggleOffSprite;
                textArray[0].color = new Color(0.145098f, 0.1490196f, 0.2117647f);
                textArray[1].color = new Color(1, 1, 1, 0.5019608f);
            }
        }

        public void Initialized()
        {
            m_AutoLand = GameEntry.Setting.GetBool("AutoLand", true);
            UpdateToggleButtonSprite(m_AutoLandButton, m_AutoLand);
        }

        public void OnUpdate()
        {
        }

        public void Shutdown()
        {
        }
    }
}
