// Stand-in for the drone: the single-drone program's block commands (formation_cmd_t in program mode over the TCP
// link while the app's heartbeat says it is programming, sent by the app's programming screen after take-off), acked as the app reads them: 1 taken, then 255 done after the time the
// drone takes for it (a second here; the flight itself is not played).
using System.Net;
using System.Threading;
using MAVLink;

namespace DroneStandIn
{
    public partial class Drone
    {
        public const byte ProgramMode = 1, AppProgramming = 1, BlockTaken = 1, BlockDone = 255;
        public const int BlockMs = 1000;

        private bool IsProgramBlock(mavlink_formation_cmd_t t, bool udp) => t.mode == ProgramMode && !udp && AppMode == AppProgramming;

        private void OnProgramBlock(mavlink_formation_cmd_t t, EndPoint replyTo)
        {
            Log($"program block {(MAV_FORM_CMD)t.cmd} params {t.param1},{t.param2},{t.param3},{t.param4} xyz {t.x},{t.y},{t.z} (token {t.token}) -> ack result {BlockTaken}, {BlockDone} after {BlockMs} ms");
            Send(new mavlink_formation_cmd_ack_t(t.token, State.Id, t.cmd, BlockTaken, t.mode), replyTo);
            new Thread(() => { Thread.Sleep(BlockMs); Send(new mavlink_formation_cmd_ack_t(t.token, State.Id, t.cmd, BlockDone, t.mode), replyTo); }) { IsBackground = true }.Start();
        }
    }
}
