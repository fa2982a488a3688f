/*
 * Base battle screen that sends laser commands to the linked plane through TCPSendPlaneCommand and
 * turns laser-hit acknowledgements into GetHit calls. OnOpen registers OnLaserHit for extended
 * acks with command 7. OnLaserHit filters and decodes those acks, then passes the plane's address
 * and the attacker text to GetHit, which subclasses override.
 */
using System;
using System.Net;
using System.Text;
using CommunicationMgr;
using MAVLink;
using UnityEngine;
using UnityEngine.UI;

namespace Modules.RealMachine
{
    /// <summary>
    /// 对战控制界面基类：血量、单发激光攻击和被击中回调
    /// </summary>
    public class BattleController : BaseController
    {
        //飞机扩展应答中被红外激光击中的命令号
        private const byte HitCmd = 7;

        [SerializeField] protected Slider m_hpslider;
        [SerializeField] protected Text hp_text;

        //最大血量
        protected int m_MaxHp;
        //当前血量
        protected int hp;

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
            m_plane_ack_extend_Listener.Listen(HitCmd, OnLaserHit);
        }

        /// <summary>
        /// 单发激光攻击
        /// </summary>
        public void Atk_SingleLaser(Action<mavlink_plane_ack_t> kaction = null)
        {
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_SingleLaser(MyPlaneid), null, kaction);
        }

        /// <summary>
        /// 连发激光
        /// </summary>
        /// <param name="frequency">频率</param>
        public void MultiLaser(byte frequency)
        {
            // The frequency travels in the command's data field with type 0;
            // Plane_Cmd_MultiLoopLaser puts the loop count in type instead.
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_MultiLaser(MyPlaneid, frequency));
        }

        /// <summary>
        /// 循环连发激光
        /// </summary>
        /// <param name="frequency">频率</param>
        /// <param name="loops">循环次数</param>
        public void Plane_Cmd_MultiLoopLaser(byte frequency, byte loops)
        {
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_MultiLoopLaser(MyPlaneid, frequency, loops));
        }

        /// <summary>
        /// 停止激光
        /// </summary>
        public void StopLaser()
        {
            TCPSendPlaneCommand(this.LinkedPlane, CommunicationMgr.MavLink.Plane_Cmd_StopLaser(MyPlaneid));
        }

        /// <summary>
        /// 被击中
        /// </summary>
        /// <param name="ep">被击中飞机的地址</param>
        /// <param name="extend">攻击方信息</param>
        protected virtual void GetHit(IPEndPoint ep, string extend)
        {
        }

        private void OnLaserHit(mavlink_plane_ack_extend_t ack)
        {
            // Ignores acks that arrive before a plane is linked and acks that carry no attacker
            // payload.
            if (!isGetPlane || ack.extend == null || ack.extend.Length == 0)
            {
                return;
            }

            IPAddress address;
            // A linked plane whose address string does not parse is ignored as well.
            if (!IPAddress.TryParse(LinkedPlane.NetDevice.IPAddressString, out address))
            {
                return;
            }

            // The endpoint carries port 0, so only its address is meaningful. Every NUL character
            // is removed after UTF-8 decoding, so three letters followed by zero bytes yield just
            // the three letters.
            GetHit(new IPEndPoint(address, 0), Encoding.UTF8.GetString(ack.extend).Replace("\0", null));
        }
    }
}
