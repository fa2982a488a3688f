// Stand-in for the drone: its laser. The app turns the infrared receiver on or off (plane_command_t cmd 7 type 1/2, the
// "reserve" laser) and fires single shots (type 0); Drone.OnPlaneCommand keeps that state. A person's typed `hit SN`
// stands for another drone's shot landing on this one: the receiver reports it as plane_ack_extend_t cmd 7,
// extend "<attackerSN>-<hits taken>", as the app's battle screen reads it.
using System.Text;
using MAVLink;

namespace DroneStandIn
{
    public partial class Drone
    {
        private int m_HitsTaken;

        public string Hit(string attackerSN)
        {
            mavlink_plane_ack_extend_t ack;
            lock (Lock)
            {
                if (m_Client == null) return "not linked: hit not reported";
                if (!State.Laser) return "laser receiver off: hit not reported";
                m_HitsTaken++;
                ack = new mavlink_plane_ack_extend_t(0, State.Id, PlaneCmd.Laser, 0, 1, Encoding.UTF8.GetBytes($"{attackerSN}-{m_HitsTaken}"));
            }
            Send(ack);
            return $"hit by {attackerSN} reported ({m_HitsTaken} taken)";
        }
    }
}
