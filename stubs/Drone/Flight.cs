// Stand-in for the drone: its flight (motors, one-key take-off and landing, the sticks, special motions, line walking,
// colour tracking, the single program's block commands) and its calibrations (accelerometer, level, compass), reported
// the way the app reads them:
// report_stats_t.drone_status (0 standby, 2 motors idle, 3 hovering, 4 taking off, 5 flying, 6 landing, 9 return landing,
// as SingleForm and the dictionary read it), report_flight_data_t (height and TOF distance in cm, speeds),
// formation_cmd_ack_t results (1 done; 241 height out of 0.5-3 m, 242 not high enough, as AerialForm reads them;
// 0 refused; 0xff busy, as DeviationForm reads it) and statustext_t for each calibration step. A block command (program
// mode over the TCP link while the app's heartbeat says it is programming) flies the same way: acked 1 when taken, then
// 255 once flown or not flown (241/242 for a stunt's height), as the programming screen reads it.
using System;
using System.Net;
using System.Text;
using MAVLink;

namespace DroneStandIn
{
    public partial class Drone
    {
        // drone_status values
        public const byte Locked = 0, MotorsIdle = 2, Hovering = 3, TakingOff = 4, Flying = 5, Landing = 6, LowBatteryLanding = 9;
        public const byte CriticalBattery = 10; // the app warns and lands at or below this (DroneManager)
        private const double ClimbRate = 50, MaxStickRate = 100; // cm/s
        private const double MotionSeconds = 3, LineWalkSpeed = 50; // a special motion's time; line walking in cm/s
        public const byte ProgramMode = 1, AppProgramming = 1, BlockTaken = 1, BlockDone = 255;

        public byte FlightStatus { get; private set; } = Locked;
        public double Height { get; private set; } // cm
        private double m_TargetHeight, m_VelX, m_VelY, m_VelZ, m_Yaw, m_X, m_Y;
        private mavlink_manual_control_t m_Sticks;
        private DateTime m_SticksTime;
        private mavlink_formation_cmd_t m_Motion; // the motion in progress (a special motion, a move, a block's take-off or landing), acked when done
        private EndPoint m_MotionReplyTo;
        private bool m_MotionBlock;
        private double m_MotionVx, m_MotionVy, m_MotionVz, m_MotionYawRate, m_MotionLeft; // cm/s, degrees/s; seconds still to fly
        private bool m_LineWalking, m_Tracking;
        private double m_LineLeft; // cm of line still ahead
        private uint[] m_Target; // the colour target in the camera's view (x, y, w, h), null when none
        private byte m_TrackFunId;
        private bool m_AccCalibrating, m_MagCalibrating;
        private int m_AccSides;
        private DateTime m_LevelDone; // level calibration ends at this time

        #region messages from the app
        private void OnSticks(mavlink_manual_control_t t)
        {
            lock (Lock)
            {
                if (t.x != m_Sticks.x || t.y != m_Sticks.y || t.z != m_Sticks.z || t.r != m_Sticks.r)
                    Log($"sticks: forward {t.x} right {t.y} throttle {t.z} yaw {t.r}");
                m_Sticks = t;
                m_SticksTime = DateTime.Now;
            }
        }

        private bool IsProgramBlock(mavlink_formation_cmd_t t, bool udp) => t.mode == ProgramMode && !udp && AppMode == AppProgramming;

        // a block command: the flight's own; the others (lights, avoidance...) are taken and done at once
        private void OnProgramBlock(mavlink_formation_cmd_t t, EndPoint replyTo)
        {
            if (OnFlightCommand(t, replyTo, true)) return;
            Log($"program block {(MAV_FORM_CMD)t.cmd} params {t.param1},{t.param2},{t.param3},{t.param4} xyz {t.x},{t.y},{t.z} (token {t.token}) -> ack result {BlockTaken}, {BlockDone}");
            Send(new mavlink_formation_cmd_ack_t(t.token, State.Id, t.cmd, BlockTaken, t.mode), replyTo);
            Send(new mavlink_formation_cmd_ack_t(t.token, State.Id, t.cmd, BlockDone, t.mode), replyTo);
        }

        // the formation commands of the flight and the calibrations; false for those this part does not take
        private bool OnFlightCommand(mavlink_formation_cmd_t t, EndPoint replyTo, bool block = false)
        {
            var cmd = (MAV_FORM_CMD)t.cmd;
            byte result;
            string what;
            bool later = false; // acked when the motion is done
            lock (Lock)
            {
                switch (cmd)
                {
                    case MAV_FORM_CMD.CMD_ARM:
                        result = State.Battery <= CriticalBattery ? (byte)0 : FlightStatus == Locked ? (byte)1 : (byte)0;
                        if (result == 1) FlightStatus = MotorsIdle;
                        what = result == 1 ? "motors armed (idle)" : $"arm refused: {Refusal()}";
                        break;
                    case MAV_FORM_CMD.CMD_DISARM:
                        what = Height > 0 ? $"motors locked (emergency stop) at {Height:F0} cm: fell to the ground" : "motors locked";
                        Stop(Locked);
                        result = 1;
                        break;
                    case MAV_FORM_CMD.CMD_TAKEOFF:
                    case MAV_FORM_CMD.CMD_ONEKEY_TAKEOFF:
                        bool canTakeOff = State.Battery > CriticalBattery && (FlightStatus == Locked || FlightStatus == MotorsIdle);
                        result = canTakeOff ? (byte)1 : (byte)0;
                        if (canTakeOff)
                        {
                            m_TargetHeight = t.param1 > 0 ? t.param1 : 100;
                            FlightStatus = TakingOff;
                            if (block) later = StartMotion(t, replyTo, true, double.MaxValue);
                        }
                        what = canTakeOff ? $"taking off to {m_TargetHeight} cm" : $"take-off refused: {Refusal()}";
                        break;
                    case MAV_FORM_CMD.CMD_LAND:
                        result = Height > 0 ? (byte)1 : (byte)0;
                        if (result == 1) BeginLanding();
                        if (result == 1 && block) later = StartMotion(t, replyTo, true, double.MaxValue);
                        what = result == 1 ? $"landing from {Height:F0} cm" : "land refused: on the ground";
                        break;
                    case MAV_FORM_CMD.CMD_CIRCLE:
                    case MAV_FORM_CMD.CMD_FLIP:
                    case MAV_FORM_CMD.CMD_VERTICAL_CIRCLE:
                    case MAV_FORM_CMD.CMD_YAW_TURN:
                    case MAV_FORM_CMD.CMD_CURVE_FLIGHT:
                    case MAV_FORM_CMD.CMD_BOUNCE:
                        // not in the air: 242 (fly higher first); outside 0.5-3 m: 241; else done when the motion ends
                        result = !Airborne() || m_Motion.cmd != 0 ? (byte)242 : Height < 50 || Height > 300 ? (byte)241 : (byte)1;
                        if (result == 1) later = StartMotion(t, replyTo, block, MotionSeconds);
                        what = result == 1 ? $"{cmd} started at {Height:F0} cm" : $"{cmd} refused at {Height:F0} cm, {StatusName(FlightStatus)}";
                        break;
                    case MAV_FORM_CMD.CMD_HOLD:
                    case MAV_FORM_CMD.CMD_UP_DOWN:
                    case MAV_FORM_CMD.CMD_FORWARD_BACK:
                    case MAV_FORM_CMD.CMD_LEFT_RIGHT:
                    case MAV_FORM_CMD.CMD_ROTATE_L_R:
                    case MAV_FORM_CMD.CMD_STRAIGHT_FLIGHT:
                        // hold param1.param2 s; up/down, forward/back, left/right param2 cm at param1 cm/s; turn param2 degrees
                        // at param1 degrees/s; straight to (x, y) at height z at param1 cm/s
                        result = Airborne() && m_Motion.cmd == 0 ? (byte)1 : (byte)0;
                        if (result == 1)
                        {
                            double speed = t.param1 > 0 ? t.param1 : 50, dist = t.param2;
                            double dx = t.x - m_X, dy = t.y - m_Y, dz = t.z - Height, d = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                            double seconds = cmd == MAV_FORM_CMD.CMD_HOLD ? t.param1 + t.param2 / 10.0
                                : cmd == MAV_FORM_CMD.CMD_STRAIGHT_FLIGHT ? d / speed : Math.Abs(dist) / speed;
                            later = StartMotion(t, replyTo, block, seconds);
                            double v = seconds > 0 ? 1 / seconds : 0;
                            m_MotionVz = cmd == MAV_FORM_CMD.CMD_UP_DOWN ? dist * v : cmd == MAV_FORM_CMD.CMD_STRAIGHT_FLIGHT ? dz * v : 0;
                            m_MotionVx = cmd == MAV_FORM_CMD.CMD_FORWARD_BACK ? dist * v : cmd == MAV_FORM_CMD.CMD_STRAIGHT_FLIGHT ? dx * v : 0;
                            m_MotionVy = cmd == MAV_FORM_CMD.CMD_LEFT_RIGHT ? dist * v : cmd == MAV_FORM_CMD.CMD_STRAIGHT_FLIGHT ? dy * v : 0;
                            m_MotionYawRate = cmd == MAV_FORM_CMD.CMD_ROTATE_L_R ? dist * v : 0;
                            what = $"{cmd} params {t.param1},{t.param2} xyz {t.x},{t.y},{t.z}: {seconds:F1} s from {Height:F0} cm";
                        }
                        else what = $"{cmd} refused: {StatusName(FlightStatus)}{(m_Motion.cmd != 0 ? ", busy" : "")}";
                        break;
                    case MAV_FORM_CMD.CMD_ENTER_CALACC:
                        result = OnGround() ? (byte)1 : (byte)0xff;
                        if (result == 1)
                        {
                            m_AccCalibrating = true;
                            m_AccSides = 0;
                        }
                        what = result == 1 ? "accelerometer calibration: place the drone on each side (typed: side N)" : "accelerometer calibration refused: flying";
                        if (result == 1) StatusText(38, "acc_cal_hold_still");
                        break;
                    case MAV_FORM_CMD.CMD_EXIT_CALACC:
                        m_AccCalibrating = false;
                        result = 1;
                        what = "accelerometer calibration left";
                        break;
                    case MAV_FORM_CMD.CMD_ENTER_CALLEVEL:
                        result = OnGround() ? (byte)1 : (byte)0xff;
                        if (result == 1)
                        {
                            m_LevelDone = DateTime.Now.AddSeconds(2);
                            StatusText(140, "level_cal_start");
                        }
                        what = result == 1 ? "level calibration started" : "level calibration refused: busy flying";
                        break;
                    case MAV_FORM_CMD.CMD_EXIT_CALLEVEL:
                    case MAV_FORM_CMD.CMD_CLEAR_CALLEVEL:
                        m_LevelDone = default;
                        result = 1;
                        what = cmd == MAV_FORM_CMD.CMD_CLEAR_CALLEVEL ? "level calibration cleared" : "level calibration left";
                        break;
                    case MAV_FORM_CMD.CMD_ENTER_CALMAG:
                        result = OnGround() ? (byte)1 : (byte)0xff;
                        m_MagCalibrating = result == 1;
                        what = result == 1 ? "compass calibration: turn the drone level, then upright (typed: turn level|upright)" : "compass calibration refused: flying";
                        if (result == 1) StatusText(5, "mag_cal_turn_level");
                        break;
                    case MAV_FORM_CMD.CMD_EXIT_CALMAG:
                        m_MagCalibrating = false;
                        result = 1;
                        what = "compass calibration left";
                        break;
                    default:
                        return false;
                }
            }
            string by = block ? "program block " : "";
            if (later)
            {
                Log($"{by}{what} (token {t.token}) -> ack result {(block ? BlockTaken + ", " + BlockDone : "1")} when done");
                if (block) Send(new mavlink_formation_cmd_ack_t(t.token, State.Id, t.cmd, BlockTaken, t.mode), replyTo);
                return true;
            }
            if (block && result != 241 && result != 242) result = BlockDone;
            Log($"{by}{what} (token {t.token}) -> ack result {result}");
            Send(new mavlink_formation_cmd_ack_t(t.token, State.Id, t.cmd, result, t.mode), replyTo);
            return true;
        }

        // a motion acked when done (called under Lock); true
        private bool StartMotion(mavlink_formation_cmd_t t, EndPoint replyTo, bool block, double seconds)
        {
            if (t.cmd != (byte)MAV_FORM_CMD.CMD_ONEKEY_TAKEOFF && t.cmd != (byte)MAV_FORM_CMD.CMD_TAKEOFF && t.cmd != (byte)MAV_FORM_CMD.CMD_LAND) FlightStatus = Flying;
            m_Motion = t;
            m_MotionReplyTo = replyTo;
            m_MotionBlock = block;
            m_MotionLeft = seconds;
            m_MotionVx = m_MotionVy = m_MotionVz = m_MotionYawRate = 0;
            return true;
        }

        // the motion ends, done or broken off: 1 / 0 as the driving screen reads it, 255 for a block either way
        private void EndMotion(bool done)
        {
            if (m_Motion.cmd == 0) return;
            byte result = m_MotionBlock ? BlockDone : done ? (byte)1 : (byte)0;
            Log($"{(m_MotionBlock ? "program block " : "")}{(MAV_FORM_CMD)m_Motion.cmd} (token {m_Motion.token}) {(done ? "done" : "broken off")} at {Height:F0} cm -> ack result {result}");
            Send(new mavlink_formation_cmd_ack_t(m_Motion.token, State.Id, m_Motion.cmd, result, m_Motion.mode), m_MotionReplyTo);
            m_Motion = default;
        }

        private void OnLineWalking(mavlink_line_walking_t t, EndPoint replyTo)
        {
            lock (Lock)
            {
                // function 0 start, 1 pause, 2 go on, 10 stop
                if (t.fun_id == 0 && Airborne())
                {
                    m_LineWalking = true;
                    m_LineLeft = t.dist == uint.MaxValue ? 300 : t.dist;
                    FlightStatus = Flying;
                    Log($"line walking: following the line (colour {t.way_color}) for {m_LineLeft} cm");
                    return;
                }
                if (t.fun_id == 0) Log($"line walking refused: {StatusName(FlightStatus)}");
                else if (t.fun_id == 10 && m_LineWalking) Log("line walking stopped by the app");
                else { Log($"line walking function {t.fun_id}"); return; }
                if (t.fun_id == 10 && m_LineWalking) EndLineWalking(1);
                else Send(new mavlink_line_walking_t { fun_id = 0, result = 0 }, replyTo);
            }
        }

        private void OnColorTrack(mavlink_color_track_target_t t)
        {
            lock (Lock)
            {
                if (t.fun_id == 3)
                {
                    m_Tracking = false;
                    Log("colour tracking stopped");
                    return;
                }
                if (!m_Tracking) Log($"colour tracking started: target {(m_Target == null ? "not in view" : string.Join(",", m_Target))}");
                m_Tracking = Airborne();
                m_TrackFunId = t.fun_id;
                SendTrackedTarget();
            }
        }

        // the target's place in the 640x360 picture, each tick while tracking; all zero when it is not in view
        private void SendTrackedTarget()
        {
            uint[] r = m_Target ?? new uint[4];
            Send(new mavlink_color_track_target_ret_t { fun_id = m_TrackFunId, rect_x = r[0], rect_y = r[1], rect_w = r[2], rect_h = r[3] });
        }
        #endregion

        #region flight
        // each report tick: the flight moves on by dt seconds
        private void FlightTick(double dt)
        {
            lock (Lock)
            {
                m_VelX = m_VelY = m_VelZ = 0;
                switch (FlightStatus)
                {
                    case TakingOff:
                        Climb(Math.Min(ClimbRate * dt, m_TargetHeight - Height));
                        if (Height >= m_TargetHeight)
                        {
                            FlightStatus = Hovering;
                            Log($"hovering at {Height:F0} cm");
                            EndMotion(true);
                        }
                        break;
                    case Landing:
                    case LowBatteryLanding:
                        Climb(-Math.Min(ClimbRate * dt, Height));
                        if (Height > 0) break;
                        if (m_Motion.cmd == (byte)MAV_FORM_CMD.CMD_LAND) EndMotion(true);
                        Stop(Locked, "landed, motors locked");
                        break;
                    case Hovering:
                    case Flying:
                        bool sticks = (DateTime.Now - m_SticksTime).TotalSeconds < 0.5 && (m_Sticks.x != 0 || m_Sticks.y != 0 || m_Sticks.z != 0 || m_Sticks.r != 0);
                        if (sticks)
                        {
                            // x forward, y right, z throttle, r yaw: each -1000..1000
                            Climb(m_Sticks.z / 1000.0 * MaxStickRate * dt);
                            m_VelX = m_Sticks.x / 1000.0 * MaxStickRate;
                            m_VelY = m_Sticks.y / 1000.0 * MaxStickRate;
                            m_X += m_VelX * dt;
                            m_Y += m_VelY * dt;
                            m_Yaw = (m_Yaw + m_Sticks.r / 1000.0 * 90 * dt + 360) % 360;
                        }
                        if (m_LineWalking)
                        {
                            m_VelX = LineWalkSpeed;
                            m_LineLeft -= LineWalkSpeed * dt;
                            if (m_LineLeft <= 0)
                            {
                                Log("line walking: end of the line reached");
                                EndLineWalking(1);
                            }
                        }
                        else if (m_Motion.cmd != 0)
                        {
                            double step = Math.Min(dt, m_MotionLeft);
                            m_MotionLeft -= step;
                            Climb(m_MotionVz * step);
                            m_X += m_MotionVx * step;
                            m_Y += m_MotionVy * step;
                            m_VelX += m_MotionVx;
                            m_VelY += m_MotionVy;
                            m_Yaw = (m_Yaw + m_MotionYawRate * step + 360) % 360;
                            if (m_MotionLeft <= 0) EndMotion(true);
                        }
                        if (m_Tracking) SendTrackedTarget();
                        FlightStatus = sticks || m_LineWalking || m_Tracking || m_Motion.cmd != 0 ? Flying : Hovering;
                        if (Height <= 0) Stop(Locked, "touched down by the sticks, motors locked");
                        break;
                }
                if (Airborne() && State.Battery <= CriticalBattery && ((State.Param2 >> 8) & 0xff) != 0)
                {
                    Log($"battery {State.Battery}%: landing by itself");
                    BeginLanding();
                    FlightStatus = LowBatteryLanding;
                }
                if (m_LevelDone != default && DateTime.Now >= m_LevelDone)
                {
                    m_LevelDone = default;
                    bool ok = (State.SensorsHealth & DroneState.Imu) == DroneState.Imu;
                    StatusText(ok ? (ushort)141 : (ushort)142, ok ? "level_cal_ok" : "level_cal_failed");
                }
            }
        }

        private void Climb(double cm)
        {
            Height = Math.Max(0, Height + cm);
            m_VelZ = cm / 0.2;
        }

        private void BeginLanding()
        {
            EndMotion(false);
            if (m_LineWalking) EndLineWalking(0);
            FlightStatus = Landing;
        }

        private void Stop(byte status, string why = null)
        {
            m_Tracking = false;
            if (m_LineWalking) EndLineWalking(0);
            EndMotion(false);
            Height = 0;
            FlightStatus = status;
            if (why != null) Log(why);
        }

        // the line walking ends (1 reached the end or stopped, 0 broken off): the app reads fun_id 0 with result 0 or 1
        private void EndLineWalking(byte result)
        {
            m_LineWalking = false;
            Send(new mavlink_line_walking_t { fun_id = 0, result = result });
        }

        private bool Airborne() => FlightStatus == Hovering || FlightStatus == Flying;

        private bool OnGround() => Height <= 0 && (FlightStatus == Locked || FlightStatus == MotorsIdle);

        private string Refusal() => State.Battery <= CriticalBattery ? $"battery {State.Battery}% critical" : StatusName(FlightStatus);

        private static string StatusName(byte status) => status switch
        {
            Locked => "standby, motors locked", MotorsIdle => "motors idle", Hovering => "hovering", TakingOff => "taking off",
            Flying => "flying", Landing => "landing", LowBatteryLanding => "landing on low battery", _ => "status " + status
        };

        private mavlink_report_flight_data_t FlightData()
        {
            lock (Lock)
            {
                return new mavlink_report_flight_data_t
                {
                    x = (short)Math.Round(m_X), y = (short)Math.Round(m_Y), z = (short)Math.Round(Height), distance = (short)Math.Round(Height), baro_alt = (float)(Height / 100),
                    vel_x = (short)m_VelX, vel_y = (short)m_VelY, vel_z = (short)m_VelZ, yaw = (short)(m_Yaw * 100),
                };
            }
        }

        private void StatusText(ushort id, string text)
        {
            var bytes = new byte[50];
            Encoding.UTF8.GetBytes(text, 0, Math.Min(text.Length, 50), bytes, 0);
            Log($"statustext {id} \"{text}\"");
            Send(new mavlink_statustext_t { id = id, text = bytes, severity = 6 });
        }
        // a step the app must see apart from the one just before it (it reads the latest each frame)
        private void StatusTextLater(ushort id, string text) =>
            new System.Threading.Thread(() => { System.Threading.Thread.Sleep(500); StatusText(id, text); }) { IsBackground = true }.Start();
        #endregion

        #region typed input (a person's hands on the drone)
        public const string FlightHelp =
            "          side 0-5 (accelerometer: the drone laid on that side) | turn level|upright|fail (compass) | target X Y W H | target none";

        public string FlightInput(string[] w)
        {
            lock (Lock)
            {
                switch (w[0])
                {
                    case "side":
                        {
                            int side = int.Parse(w[1]);
                            if (!m_AccCalibrating) return "not calibrating the accelerometer";
                            if ((State.SensorsHealth & DroneState.Imu) != DroneState.Imu || side < 0 || side > 5)
                            {
                                m_AccCalibrating = false;
                                StatusText(41, "acc_cal_failed");
                                return "accelerometer calibration failed";
                            }
                            StatusText(39, $"acc_cal_side_{side}_ok");
                            m_AccSides |= 1 << side;
                            if (m_AccSides != 0x3f) return $"side {side} done";
                            m_AccCalibrating = false;
                            StatusTextLater(40, "acc_cal_passed");
                            return "accelerometer calibrated";
                        }
                    case "turn":
                        if (!m_MagCalibrating) return "not calibrating the compass";
                        if (w[1] == "fail" || (State.SensorsHealth & DroneState.Magnetometer) == 0)
                        {
                            m_MagCalibrating = false;
                            StatusText(51, "mag_cal_failed");
                            return "compass calibration failed";
                        }
                        if (w[1] == "level")
                        {
                            StatusText(4, "mag_cal_level_ok");
                            return "level turn done";
                        }
                        if (w[1] != "upright") throw new FormatException();
                        m_MagCalibrating = false;
                        StatusText(50, "mag_cal_passed");
                        return "compass calibrated";
                    case "target":
                        m_Target = w[1] == "none" ? null : new[] { uint.Parse(w[1]), uint.Parse(w[2]), uint.Parse(w[3]), uint.Parse(w[4]) };
                        return m_Target == null ? "no target in view" : $"target at {w[1]},{w[2]} size {w[3]}x{w[4]}";
                    case "flight":
                        return $"{StatusName(FlightStatus)} (drone_status {FlightStatus}), height {Height:F0} cm, at {m_X:F0},{m_Y:F0}, yaw {m_Yaw:F0}";
                    default:
                        return null;
                }
            }
        }
        #endregion
    }
}
