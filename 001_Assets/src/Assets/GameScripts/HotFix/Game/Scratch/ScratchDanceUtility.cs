/*
 * Turns a block-based drone program stored as JSON into dance steps and, on a separate path,
 * checks such programs and estimates their length in frames. Both paths work the same way. They
 * index every block of a target by its key, find the block whose opcode is event_whenflagclicked
 * and follow each block's "next" key, expanding control_repeat bodies up to 100 times.
 * GenerateDance hands each block to a handler that calls ScratchDanceInfo motion methods and their
 * matching LED methods. CheckCreateConditions hands each block to a counterpart that returns a
 * frame estimate and records an order code for the take-off and landing checks. The estimation
 * path keeps a simulated drone position and a running frame total in static fields, and most
 * motion handlers set the static ScratchDanceInfo.Speed, so calls share state rather than being
 * independent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace GameMain
{
    /// <summary>
    /// 乐高程序工具类
    /// <para> 将存放乐高程序的json数据转为舞步 </para>
    /// </summary>
    public class ScratchDanceUtility
    {
        /// <summary>
        /// 生成舞步
        /// </summary>
        public static ScratchDanceInfo GenerateDance(JObject itemObject, int id)
        {
            // Stays null until the flag check passes; the early return below yields default, which
            // is also null because this type accepts null.
            ScratchDanceInfo item = null;
            JObject blockObject = itemObject.OptJObject("blocks");
            // The test is textual over the whole serialized blocks object, so the string appearing
            // anywhere lets the method go on. When no block actually has that opcode, parentKey
            // stays null and a ScratchDanceInfo carrying only the id is returned.
            if (blockObject == null || !(blockObject.ToString()).Contains("event_whenflagclicked")) return default;
            var blocks = blockObject.Properties().GetEnumerator();
            // Index of every block by its key, so "next", SUBSTACK and linked-input keys can be
            // resolved during the walk and inside the value helpers.
            Dictionary<string, JObject> dict = new Dictionary<string, JObject>();
            string parentKey = null;
            while (blocks.MoveNext())
            {
                var name = blocks.Current.Name;
                JObject obj = blockObject.OptJObject(name);
                dict.Put(name, obj);
                // If several blocks carry the flag opcode, the last one enumerated wins, so only
                // one script per target is turned into steps.
                if (obj.OptString("opcode") == "event_whenflagclicked")
                {
                    parentKey = name;
                }
            }
            item = new ScratchDanceInfo();
            // The same id is also passed to every LED call made while building this dance.
            item.DanceStepID = id;
            if (!string.IsNullOrEmpty(parentKey))
            {
                var parentObject = dict.Get(parentKey);
                // Walks the top-level chain, where each block names its successor in "next". The
                // walk ends on a missing or empty key, on the literal text "null", or on a key
                // that resolves to no block. The flag block itself goes to the non-repeat handler,
                // which has no case for it and ignores it.
                while (parentObject != null)
                {
                    var opcode = parentObject.OptString("opcode");
                    var nextKey = parentObject.OptString("next");
                    if (!string.IsNullOrEmpty(opcode) && opcode != "null")
                    {
                        // Repeat blocks are expanded inline by recursion, so the resulting step
                        // list holds every repetition rather than a loop marker.
                        if (opcode == "control_repeat")
                        {
                            DealNormalDanceRepeat(parentObject, item, dict, id);
                        }
                        else
                        {
                            DealNormalDanceNoRepeat(opcode, parentObject, item, dict, id);
                        }
                    }
                    if (!string.IsNullOrEmpty(nextKey) && nextKey != "null")
                    {
                        parentObject = dict.Get(nextKey);
                    }
                    else
                    {
                        parentObject = null;
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// 处理常规舞步 重复执行指令
        /// </summary>
        private static void DealNormalDanceRepeat(JObject repeatObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Expands a control_repeat block into the step list. TIMES is read inline from
            // inputs.TIMES[1][1] and the first body block's key from inputs.SUBSTACK[1]; e.g.
            // "TIMES": [1, [6, "3"]] gives 3 passes over the body.
            JObject inputObject = repeatObject.OptJObject("inputs");
            int times = 0;
            string substackKey = null;
            if (inputObject != null)
            {
                // A missing or non-integer TIMES makes int.Parse throw. The error is only logged,
                // times stays 0 and substackKey stays unset, so the guard below drops the whole
                // repeat.
                try
                {
                    times = int.Parse(GetValue(inputObject, "TIMES"));
                    if (inputObject.OptJArray("SUBSTACK") != null)
                    {
                        substackKey = inputObject.OptJArray("SUBSTACK").OptString(1);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
            // Zero or negative counts and an empty body add nothing.
            if (times <= 0 || substackKey == null) return;
            // Caps the expansion at 100 passes. Nested repeats multiply, so 100 inside 100 walks
            // the inner body 10,000 times. DealRepeatConditions applies the same cap, so the frame
            // estimate counts the same passes.
            if (times > 100) times = 100;
            for (int i = 0; i < times; i++)
            {
                // Each pass restarts from the body's first block and follows "next" to the end of
                // the body, recursing for nested repeats exactly as the top-level walk in
                // GenerateDance does.
                var parentObject = dict.Get(substackKey);
                while (parentObject != null)
                {
                    var opcode = parentObject.OptString("opcode");
                    var nextKey = parentObject.OptString("next");
                    if (!string.IsNullOrEmpty(opcode) && opcode != "null")
                    {
                        if (opcode == "control_repeat")
                        {
                            DealNormalDanceRepeat(parentObject, step, dict, id);
                        }
                        else
                        {
                            DealNormalDanceNoRepeat(opcode, parentObject, step, dict, id);
                        }
                    }
                    if (!string.IsNullOrEmpty(nextKey) && nextKey != "null")
                    {
                        parentObject = dict.Get(nextKey);
                    }
                    else
                    {
                        parentObject = null;
                    }
                }
            }
        }

        /// <summary>
        /// 处理常规舞步 非重复执行指定
        /// </summary>
        private static void DealNormalDanceNoRepeat(string opcode, JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Routes one block to its handler. Each motion exists under a droneNormal_ and a
            // flightOperation_ opcode, and both go to the same handler. Unknown opcodes, including
            // event_whenflagclicked, fall through and add no step.
            switch (opcode)
            {
                // Take-off coordinate blocks set the start position instead of appending a move,
                // which is why this handler gets no id.
                case "droneNormal_coordinate":
                case "flightOperation_coordinate":
                    DealCoordinate(itemObject, step, dict);
                    break;
                case "droneNormal_takeOff":
                case "flightOperation_takeOff":
                    DealTakeOff(itemObject, step, dict, id);
                    break;
                case "droneNormal_landing":
                case "flightOperation_landing":
                    DealLand(itemObject, step, dict, id);
                    break;
                case "control_wait":
                    DealWait(itemObject, step, id);
                    break;
                case "droneNormal_hovering":
                case "flightOperation_hovering":
                    DealHovering(itemObject, step, dict, id);
                    break;
                case "droneNormal_move":
                case "flightOperation_move":
                    DealMove(itemObject, step, dict, id);
                    break;
                case "droneNormal_yaw":
                case "flightOperation_yaw":
                    DealYaw(itemObject, step, dict, id);
                    break;
                case "droneNormal_bounce":
                case "flightOperation_bounce":
                    DealBounce(itemObject, step, dict, id);
                    break;
                case "droneNormal_surround":
                case "flightOperation_surround":
                    DealSurround(itemObject, step, dict, id);
                    break;
                case "droneNormal_rotate":
                case "flightOperation_rotate":
                    DealRotate(itemObject, step, dict, id);
                    break;
                // gotoCoord is flown as a straight move through DealCoord and gotoCoordX as a
                // curve through DealCoordX. The estimator pairs them the same way:
                // DealCoordXFrame's straight distance for gotoCoord and DealCoordFrame's arc for
                // gotoCoordX.
                case "droneNormal_gotoCoord":
                case "flightOperation_gotoCoord":
                    DealCoord(itemObject, step, dict, id);
                    break;
                case "droneNormal_gotoCoordX":
                case "flightOperation_gotoCoordX":
                    DealCoordX(itemObject, step, dict, id);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 处理积木 坐标飞行 持续时间 
        /// </summary>
        private static void DealCoord(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Straight flight to an absolute point. X, Y, Z and SPEED each come from a linked
            // number block through GetValueNew, and the LED colour comes from a linked colour
            // block through GetColor.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            string paramX = GetValueNew(dicObject, "X", dict);
            string paramY = GetValueNew(dicObject, "Y", dict);
            string paramZ = GetValueNew(dicObject, "Z", dict);
            double speed = 1;
            // SPEED is a percentage, so 50 becomes 0.5. If it is missing or not an integer, the
            // parse throws, the error is logged and the default of 1 is kept.
            string paramS = GetValueNew(dicObject, "SPEED", dict);
            try
            {
                speed = int.Parse(paramS) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            //设置速度
            ScratchDanceInfo.Speed = 1.0d * speed;
            // ScratchDanceInfo.Speed has just been assigned before MoveStraight is called and
            // stays set afterwards. Yaw, rotate, bounce and hover handlers do not assign it, so
            // they leave the last value in place.
            try
            {
                // Coordinates are whole numbers scaled by 1/100, e.g. 250 becomes 2.5. A decimal
                // such as "2.5" makes int.Parse throw; the error is logged and no step is added.
                float x = int.Parse(paramX) / 100f;
                float y = int.Parse(paramY) / 100f;
                float z = int.Parse(paramZ) / 100f;
                // The frame count returned by the move is handed to the matching LED call for the
                // same block.
                int frame = step.MoveStraight(x, y, z);
                if (color != null)
                {
                    step.MoveStraightWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
                }
                else
                {
                    // Without a linked colour block the step still gets an LED entry, using the
                    // "LightOff" type and zero RGB.
                    step.MoveStraightWithLed(id, frame, "LightOff", 0, 0, 0);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Simulated drone position used only by the frame estimators during CheckCreateConditions.
        /// Take-off coordinate blocks set X and Y, take-off sets Z to 1, and the move,
        /// coordinate-flight and bounce estimates update them. They are never reset between targets
        /// or calls, so a target starts from wherever earlier blocks left them.
        /// </summary>
        private static float m_DroneX = 0;
        private static float m_DroneY = 0;
        private static float m_DroneZ = 0;
        /// <summary>
        /// Fixed speed used by the coordinate estimators: distance is divided by it and multiplied
        /// by 30 to give frames.
        /// </summary>
        private readonly static float m_DroneSpeed = 1;
        /// <summary>
        /// Frame estimate for the straight gotoCoord move. It parses the target like DealCoord,
        /// clamps the X and Y change to 5 units either way from the simulated position (Z is not
        /// clamped), then converts the 3D distance at m_DroneSpeed to frames at 30 per unit,
        /// truncating. Example: from (0, 0, 1) to X=300, Y=400, Z=100 gives (3, 4, 1), distance 5
        /// and 150 frames.
        /// </summary>
        private static int DealCoordXFrame(JObject itemObject, Dictionary<string, JObject> dict)
        {
            JObject dicObject = itemObject.OptJObject("inputs");
            string paramX = GetValueNew(dicObject, "X", dict);
            string paramY = GetValueNew(dicObject, "Y", dict);
            string paramZ = GetValueNew(dicObject, "Z", dict);
            double speed = 1;
            string paramS = GetValueNew(dicObject, "SPEED", dict);
            try
            {
                // The parsed speed only updates ScratchDanceInfo.Speed; the frame formula below
                // uses the fixed m_DroneSpeed instead.
                speed = int.Parse(paramS) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            //设置速度
            ScratchDanceInfo.Speed = 1.0d * speed;
            int frame = 0;
            float x;
            float y;
            float z;
            try
            {
                x = int.Parse(paramX) / 100f;
                y = int.Parse(paramY) / 100f;
                z = int.Parse(paramZ) / 100f;
                // Clamp example: from X = 1, a target of 9 is cut to 6, and the clamped value is
                // also what the simulated position moves to.
                if (x - m_DroneX > 5) x = m_DroneX + 5;
                else if (x - m_DroneX < -5) x = m_DroneX - 5;
                if (y - m_DroneY > 5) y = m_DroneY + 5;
                else if (y - m_DroneY < -5) y = m_DroneY - 5;
                frame = (int)(Math.Sqrt(Math.Pow(x - m_DroneX,2) +
                                Math.Pow(y - m_DroneY,2) +
                                 Math.Pow(z - m_DroneZ,2)) / m_DroneSpeed * 30);
                // The position is only updated after all three coordinates parse, so a bad input
                // leaves it unchanged and the method returns 0 frames.
                m_DroneX = x;
                m_DroneY = y;
                m_DroneZ = z;

            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            return frame;
        }

        /// <summary>
        /// 处理积木 曲线飞行 持续时间
        /// </summary>
        private static void DealCoordX(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {

            // Curved flight to an absolute point. It takes the same inputs as DealCoord plus a
            // DIRECTION field, which is passed to Curve as text.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            double speed = 1;
            string paramS = GetValueNew(dicObject, "SPEED", dict);
            try
            {
                speed = int.Parse(paramS) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            //设置速度
            ScratchDanceInfo.Speed = 1.0d * speed;
            string paramX = GetValueNew(dicObject, "X", dict);
            string paramY = GetValueNew(dicObject, "Y", dict);
            string paramZ = GetValueNew(dicObject, "Z", dict);
            // Fields hold plain values, so GetValue with index 0 reads the first element of
            // fields.DIRECTION instead of looking up a linked block.
            string paramD = GetValue(itemObject.OptJObject("fields"), "DIRECTION", 0);
            try
            {
                // Same integer-times-1/100 scaling as DealCoord; a non-integer coordinate drops
                // the step with only a log message.
                float x = int.Parse(paramX) / 100f;
                float y = int.Parse(paramY) / 100f;
                float z = int.Parse(paramZ) / 100f;
                int frame = step.Curve(x, y, z, paramD);
                if (color != null)
                {
                    step.CurveWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
                }
                else
                {
                    step.CurveWithLed(id, frame, "LightOff", 0, 0, 0);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// 处理积木 坐标飞行 持续时间
        /// </summary>
        private static int DealCoordFrame(JObject itemObject, Dictionary<string, JObject> dict)
        {
            // Frame estimate for the curved gotoCoordX move, treating the path as a half circle
            // over the horizontal distance. The radius is half that distance, capped at 2.5, and
            // frames are ceil(π × radius / m_DroneSpeed × 30). Example: from (0, 0) to (4, 0)
            // gives radius 2, about 188.5 and so 189 frames; any distance of 5 or more gives 236.
            JObject dicObject = itemObject.OptJObject("inputs");
            double speed = 1;
            string paramS = GetValueNew(dicObject, "SPEED", dict);
            try
            {
                speed = int.Parse(paramS) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            //设置速度
            ScratchDanceInfo.Speed = 1.0d * speed;
            string paramX = GetValueNew(dicObject, "X", dict);
            string paramY = GetValueNew(dicObject, "Y", dict);
            string paramZ = GetValueNew(dicObject, "Z", dict);
            int frame = 0;
            float x;
            float y;
            float z;
            try
            {
                x = int.Parse(paramX) / 100f;
                y = int.Parse(paramY) / 100f;
                z = int.Parse(paramZ) / 100f;
                var angle = Math.PI;
                // Z does not enter the arc length, although it is still stored as the new
                // simulated height.
                var dis = Math.Sqrt(Math.Pow(x - m_DroneX,2) +
                                Math.Pow(y - m_DroneY,2)) / 2;
                if (dis > 2.5)
                {
                    dis = 2.5;
                }
                frame = (int)(Math.Ceiling(angle * dis / m_DroneSpeed * 30));
                m_DroneX = x;
                m_DroneY = y;
                m_DroneZ = z;

            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            return frame;
        }

        /// <summary>
        /// 处理积木 上下弹跳 持续时间
        /// </summary>
        private static void DealBounce(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Bounce in place. LOOPS is a whole count and HEIGHT a percentage of one unit, so 50
            // becomes 0.5. LOOPS is parsed first in the same try block, so a bad LOOPS also leaves
            // height at 0 and the block is skipped.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            string paramL = GetValueNew(dicObject, "LOOPS", dict);
            string paramH = GetValueNew(dicObject, "HEIGHT", dict);
            int loop = 1;
            float height = 0;
            try
            {
                loop = int.Parse(paramL);
                height = int.Parse(paramH) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            // Only heights from 0.2 to 2 inclusive (inputs 20 to 200) produce a bounce. Anything
            // else adds nothing and logs nothing.
            if (height >= 0.2f && height <= 2)
            {
                int frame = step.Bounce(loop, height);
                // The LED entry is added only when Bounce reports a positive frame count.
                if (frame > 0)
                {
                    if (color != null)
                    {
                        step.BounceWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
                    }
                    else
                    {
                        step.BounceWithLed(id, frame, "LightOff", 0, 0, 0);
                    }
                }
            }


        }

        /// <summary>
        /// 处理积木 上下弹跳 持续时间
        /// </summary>
        private static int DealBounceFrame(JObject itemObject, Dictionary<string, JObject> dict)
        {
            // Frame estimate for a bounce at 0.01 units per frame. The climb is counted once and
            // then doubled on return for the way back down.
            JObject dicObject = itemObject.OptJObject("inputs");
            string paramH = GetValueNew(dicObject, "HEIGHT", dict);
            float max_height = 30;
            float height = 0;
            int frame = 0;
            try
            {
                height = int.Parse(paramH) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            float speed = 0.01f;
            // Heights at or below 0.25 are raised to 0.25, because height + (0.05 − (height −
            // 0.2)) simplifies to 0.25. So inputs of 20 and 25 both estimate as 0.25, while 50
            // stays 0.5.
            float singleHeight = height > 0.25 ? height : (height + (0.05f - (height - 0.2f)));
            // Uses the same 0.2 to 2 range as DealBounce, so out-of-range heights estimate 0
            // frames and leave the simulated height alone.
            if (height >= 0.2f && height <= 2)
            {
                // Near the 30-unit ceiling the climb is shortened to the room left above the
                // current simulated height.
                if (m_DroneZ + singleHeight > max_height)
                {
                    frame = (int)((max_height - m_DroneZ) / speed);
                    m_DroneZ += max_height;
                }
                else
                {
                    // Example: a height of 0.5 gives about 50 frames up, and the method returns
                    // about 100 for up and down.
                    frame = (int)((singleHeight) / speed);
                    m_DroneZ += singleHeight;
                }

            }
            return frame * 2;

        }

        /// <summary>
        /// 处理积木 偏航左右 持续时间
        /// </summary>
        private static void DealYaw(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Turns on the spot by DEGREE, which comes from a linked number block and may be
            // fractional. The DIRECTION field value "clockwise" turns right; any other value,
            // including a missing one, turns left.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            string paramA = GetValueNew(dicObject, "DEGREE", dict);
            string paramD = GetValue(itemObject.OptJObject("fields"), "DIRECTION", 0);
            float angle = 0;
            try
            {
                angle = float.Parse(paramA);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            // Zero, negative or unparsable angles add no step.
            if (angle > 0)
            {
                int frame;
                if (paramD == "clockwise")
                {
                    frame = step.TurnRight(angle);
                }
                else
                {
                    frame = step.TurnLeft(angle);
                }
                if (color != null)
                {
                    step.TurnWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
                }
                else
                {
                    step.TurnWithLed(id, frame, "LightOff", 0, 0, 0);
                }
            }

        }

        /// <summary>
        /// 处理积木 偏航左右 持续时间
        /// </summary>
        private static int DealYawFrame(JObject itemObject, Dictionary<string, JObject> dict)
        {
            // Frame estimate for a yaw: one frame per degree with the fraction truncated, so 90.7
            // degrees counts 90 frames. The DIRECTION field does not affect the count.
            JObject dicObject = itemObject.OptJObject("inputs");
            string paramA = GetValueNew(dicObject, "DEGREE", dict);
            float angle = 0;
            try
            {
                angle = float.Parse(paramA);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            int frame;
            frame = (int)angle;
            return frame;
        }

        /// <summary>
        /// 处理积木 向前移动 持续时间
        /// </summary>
        private static void DealMove(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Relative move along one axis. STEP is a linked number taken as a percentage, so 150
            // becomes 1.5. DIRECTION is a field whose text must match a BlockDirection member
            // name.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            string paramS = GetValueNew(dicObject, "STEP", dict);
            string d = GetValue(itemObject.OptJObject("fields"), "DIRECTION", 0);
            // If the text does not parse, TryParse leaves paramD at its default,
            // BlockDirection.Up, so the move is made upward.
            Enum.TryParse(d, out BlockDirection paramD);
            float height = 0;
            try
            {
                height = float.Parse(paramS) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            // Speed defaults to 1 as in the coordinate handlers; SPEED = 80 gives 0.8.
            var speed = 1.0;
            string paramX = GetValueNew(dicObject, "SPEED", dict);
            try
            {
                speed = int.Parse(paramX) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            //设置速度
            ScratchDanceInfo.Speed = 1.0d * speed;
            int frame = 0;
            // Non-positive or unparsable distances leave frame at 0, and the check below then
            // skips the LED entry as well.
            if (height > 0)
            {
                switch (paramD)
                {
                    case BlockDirection.Up:
                        frame = step.MoveUp(height, false);
                        break;
                    case BlockDirection.Down:
                        frame = step.MoveDown(height, false);
                        break;
                    case BlockDirection.Forward:
                        frame = step.MoveFront(height);
                        break;
                    case BlockDirection.Back:
                        frame = step.MoveBack(height);
                        break;
                    case BlockDirection.Left:
                        frame = step.MoveLeft(height);
                        break;
                    case BlockDirection.Right:
                        frame = step.MoveRight(height);
                        break;
                    default:
                        break;
                }
            }

            if (frame > 0)
            {
                if (color != null)
                {
                    step.MoveWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
                }
                else
                {
                    step.MoveWithLed(id, frame, "LightOff", 0, 0, 0);
                }
            }

        }

        /// <summary>
        /// 处理积木 向前移动 持续时间
        /// </summary>
        private static int DealMoveFrame(JObject itemObject, Dictionary<string, JObject> dict)
        {
            // Frame estimate for a relative move at 30 frames per unit of distance, truncated, so
            // STEP 150 gives 45 frames. Vertical moves keep the simulated height between 1 and 30;
            // horizontal moves only shift the simulated X or Y.
            JObject dicObject = itemObject.OptJObject("inputs");
            string paramS = GetValueNew(dicObject, "STEP", dict);
            string d = GetValue(itemObject.OptJObject("fields"), "DIRECTION", 0);
            Enum.TryParse(d, out BlockDirection paramD);
            float height = 0;
            try
            {
                height = float.Parse(paramS) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            var speed = 1.0;
            string paramX = GetValueNew(dicObject, "SPEED", dict);
            try
            {
                speed = int.Parse(paramX) / 100f;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            //设置速度
            ScratchDanceInfo.Speed = 1.0d * speed;
            float max_height = 30;
            int frame = 0;
            if (height > 0)
            {
                frame = (int)(height * 30);
                switch (paramD)
                {
                    case BlockDirection.Up:
                        // Example: at height 29.5 an upward move of 1 is cut to 0.5, giving 15
                        // frames, and the height becomes exactly 30.
                        if (m_DroneZ + height > max_height)
                        {
                            frame = (int)((max_height - m_DroneZ) * 30);
                            m_DroneZ = max_height;
                        }
                        else
                        {
                            m_DroneZ += height;
                        }
                        break;
                    case BlockDirection.Down:
                        // Downward moves stop at 1, the height that take-off sets. From 3, a move
                        // down of 5 counts (3 − 1) × 30 = 60 frames.
                        if (m_DroneZ - height < 1)
                        {
                            frame = (int)((m_DroneZ - 1) * 30);
                            m_DroneZ = 1;
                        }
                        else
                        {
                            m_DroneZ -= height;
                        }
                        break;
                    // Forward lowers simulated Y and Back raises it; Left lowers X and Right
                    // raises it. These shifts become the starting point for later
                    // coordinate-flight estimates.
                    case BlockDirection.Forward:
                        m_DroneY -= height;
                        break;
                    case BlockDirection.Back:
                        m_DroneY += height;
                        break;
                    case BlockDirection.Left:
                        m_DroneX -= height;
                        break;
                    case BlockDirection.Right:
                        m_DroneX += height;
                        break;
                    default:
                        break;
                }
            }
            return frame;

        }

        /// <summary>
        /// 处理积木 环形飞行 持续时间
        /// </summary>
        private static void DealSurround(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Circles with the given RADIUS, a percentage of one unit. The whole block, including
            // reading the DIRECTION field, runs in one try, so any parse error drops the step with
            // a log message.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            string paramS = GetValueNew(dicObject, "RADIUS", dict);
            JObject fieldsObj = itemObject.OptJObject("fields");
            try
            {
                string paramD = GetValue(fieldsObj, "DIRECTION", 0);
                float radius = float.Parse(paramS) / 100f;
                if (radius > 0)
                {
                    int frame = step.Surround(radius, paramD);
                    if (color != null)
                    {
                        step.CircleWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
                    }
                    else
                    {
                        step.CircleWithLed(id, frame, "LightOff", 0, 0, 0);
                    }
                }

            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

        }

        /// <summary>
        /// 处理积木 环形飞行 持续时间
        /// </summary>
        private static int DealSurroundFrame(JObject itemObject, Dictionary<string, JObject> dict)
        {
            // Frame estimate for a circle: the circumference divided by a speed of one sixth of
            // the circumference per time unit, times 30. The radius cancels, so in exact
            // arithmetic every positive radius gives 6 × 30 = 180 frames before the ceiling is
            // applied to the floating-point result.
            JObject dicObject = itemObject.OptJObject("inputs");
            string paramS = GetValueNew(dicObject, "RADIUS", dict);
            int frame = 0;
            try
            {
                float radius = float.Parse(paramS) / 100f;
                if (radius > 0)
                {
                    double l = Math.PI * 2 * radius;
                    double speed = Math.PI * 2 / 6 * radius;
                    frame = (int)(Math.Ceiling(l / speed * 30));
                }

            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            return frame;

        }

        /// <summary>
        /// 处理积木 绕圈飞行 持续时间
        /// </summary>
        private static void DealRotate(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Spins in place CIRCLE whole turns, read from a linked number block. The DIRECTION
            // field is passed to SelfRotate as text, and the light entry uses TurnWithLed, the
            // same call as yaw.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            int circle = 0;
            try
            {
                circle = int.Parse(GetValueNew(dicObject, "CIRCLE", dict));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            string d = GetValue(itemObject.OptJObject("fields"), "DIRECTION", 0);
            if (circle > 0)
            {
                int frame = step.SelfRotate(circle, d);
                if (color != null)
                {
                    step.TurnWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
                }
                else
                {
                    step.TurnWithLed(id, frame, "LightOff", 0, 0, 0);
                }
            }

        }

        /// <summary>
        /// 处理积木 绕圈飞行 持续时间
        /// </summary>
        private static int DealRotateFrame(JObject itemObject, Dictionary<string, JObject> dict)
        {
            // Counts 360 frames per turn, matching the one-frame-per-degree yaw estimate. 2 turns
            // give 720 frames; zero or bad input gives 0.
            JObject dicObject = itemObject.OptJObject("inputs");
            int circle = 0;
            try
            {
                circle = int.Parse(GetValueNew(dicObject, "CIRCLE", dict));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            int frame = 0;
            if (circle > 0)
            {
                frame = circle * 360;
            }
            return frame;

        }

        /// <summary>
        /// 处理飞行等待
        /// </summary>
        private static void DealHovering(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Hovers for DURATION, which comes from a linked number block and may be fractional.
            // Non-positive or unparsable values add no step.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            float time = 0;
            try
            {
                time = float.Parse(GetValueNew(dicObject, "DURATION", dict));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            if (time > 0)
            {
                int frame = step.WaitSeconds(time);
                if (color != null)
                {
                    step.WaitSecondsWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
                }
                else
                {
                    step.WaitSecondsWithLed(id, frame, "LightOff", 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// 处理飞行等待 持续时间
        /// </summary>
        private static int DealHoveringFrame(JObject itemObject, Dictionary<string, JObject> dict)
        {
            // Frame estimate at 30 frames per unit of DURATION, rounded down: 1.5 gives 45 frames,
            // and 0 or a bad value gives 0.
            JObject dicObject = itemObject.OptJObject("inputs");
            float time = 0;
            try
            {
                time = float.Parse(GetValueNew(dicObject, "DURATION", dict));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            int frame = 0;
            if (time > 0)
            {
                frame = Mathf.FloorToInt(time * 30);
            }
            return frame;
        }

        /// <summary>
        /// 处理等待
        /// </summary>
        private static void DealWait(JObject itemObject, ScratchDanceInfo step, int id)
        {
            // Handles control_wait. Its DURATION is read inline through GetValue
            // (inputs.DURATION[1][1]) rather than from a linked number block. No colour input is
            // read, so the step always gets a "LightOff" LED entry.
            JObject dicObject = itemObject.OptJObject("inputs");
            float time = 0;
            try
            {
                time = float.Parse(GetValue(dicObject, "DURATION"));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            if (time > 0)
            {
                int frame = step.WaitSeconds(time);
                step.WaitSecondsWithLed(id, frame, "LightOff", 0, 0, 0);
            }
        }

        /// <summary>
        /// 处理等待 持续时间
        /// </summary>
        private static int DealWaitFrame(JObject itemObject)
        {
            // Same 30-frames-per-unit estimate as hovering but read inline like DealWait, so 2
            // gives 60 frames.
            JObject dicObject = itemObject.OptJObject("inputs");
            float time = 0;
            try
            {
                time = float.Parse(GetValue(dicObject, "DURATION"));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            int frame = 0;
            if (time > 0)
            {
                frame = Mathf.FloorToInt(time * 30);
            }
            return frame;
        }

        /// <summary>
        /// 处理着陆
        /// </summary>
        private static void DealLand(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Landing takes no numeric input. Only the optional linked colour is read, and the
            // frame count from Landing is passed to the LED entry.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            int frame = step.Landing();
            if (color != null)
            {
                step.LandingWithLed(id, frame, color.ColorType, color.R, color.G, color.B);
            }
            else
            {
                step.LandingWithLed(id, frame, "LightOff", 0, 0, 0);
            }
        }

        /// <summary>
        /// 处理起飞
        /// </summary>
        private static void DealTakeOff(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict, int id)
        {
            // Take-off reads only the optional colour, and TakeOffWithLed is called without a
            // frame count, unlike the other LED calls.
            JObject dicObject = itemObject.OptJObject("inputs");
            RGBColor color = GetColor(dicObject, dict);
            step.TakeOff();
            if (color != null)
            {
                step.TakeOffWithLed(id, color.ColorType, color.R, color.G, color.B);
            }
            else
            {
                step.TakeOffWithLed(id, "LightOff", 0, 0, 0);
            }
        }

        /// <summary>
        /// 处理LED颜色
        /// </summary>
        private static RGBColor DealColor(JObject ledObject)
        {
            // Builds an RGBColor only from a danceGetColor block under either prefix. Any other
            // linked block yields null, which callers turn into a "LightOff" entry.
            RGBColor color = null;
            var opcode = ledObject.OptString("opcode");
            string colorValue = null;
            string type = null;
            if (opcode == "droneNormal_danceGetColor" || opcode == "flightOperation_danceGetColor")
            {
                JObject inputsObject = ledObject.OptJObject("inputs");
                if (inputsObject != null)
                {
                    // The colour text sits at inputs.COLOR[1][1], so "COLOR": [1, [9, "#FF0000"]]
                    // gives "#FF0000".
                    var colorArray = inputsObject.OptJArray("COLOR");
                    if (colorArray != null && colorArray.Length() > 1)
                    {
                        var arrayContent = colorArray.OptJsonArray(1);
                        if (arrayContent != null && arrayContent.Length() > 1)
                        {
                            colorValue = arrayContent.OptString(1);
                        }
                    }
                }
                JObject fieldsObject = ledObject.OptJObject("fields");
                if (fieldsObject != null)
                {
                    // The colour type is the first element of the TYPE field and is passed through
                    // unchanged as ColorType.
                    var fieldsObjectType = fieldsObject.OptJArray("TYPE");
                    if (fieldsObjectType != null && fieldsObjectType.Length() > 0)
                    {
                        type = fieldsObjectType.OptString(0);
                    }
                }
                // The success flag is not checked, so when the text is missing or not a valid HTML
                // colour, whatever value the call leaves in c is converted. Channels go from 0–1
                // floats to 0–255 by truncation, so "#FF0000" becomes R 255, G 0, B 0.
                ColorUtility.TryParseHtmlString(colorValue, out Color c);
                color = new RGBColor() { R = (int)((c.r) * 255), G = (int)((c.g) * 255), B = (int)((c.b) * 255), ColorType = type };
            }
            return color;
        }

        /// <summary>
        /// 处理起飞坐标
        /// </summary>
        private static void DealCoordinate(JObject itemObject, ScratchDanceInfo step, Dictionary<string, JObject> dict)
        {
            // Sets the start position from the take-off coordinate block. X and Y are passed as
            // parsed whole numbers without the 1/100 scaling used elsewhere, and Z is fixed at 0.
            // A bad value is logged and SetInitialPosition is not called.
            JObject dicObject = itemObject.OptJObject("inputs");
            if (dicObject != null)
            {
                string paramX = GetValueNew(dicObject, "X", dict);
                string paramY = GetValueNew(dicObject, "Y", dict);
                try
                {
                    var x = int.Parse(paramX);
                    var y = int.Parse(paramY);
                    step.SetInitialPosition(x, y, 0);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }
        /// <summary>
        /// Estimator counterpart of DealCoordinate. The same X and Y, scaled by 1/100 here, become
        /// the simulated start point, so 250 and −100 give 2.5 and −1. Z is left to the take-off
        /// case, which sets it to 1.
        /// </summary>
        private static void DealCoordinatePosition(JObject itemObject, Dictionary<string, JObject> dict)
        {
            JObject dicObject = itemObject.OptJObject("inputs");
            if (dicObject != null)
            {
                string paramX = GetValueNew(dicObject, "X", dict);
                string paramY = GetValueNew(dicObject, "Y", dict);
                try
                {
                    var x = int.Parse(paramX);
                    var y = int.Parse(paramY);
                    m_DroneX = x / 100f;
                    m_DroneY = y / 100f;
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// 寻找下一个键相连数值块
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="dict">索引字典</param>
        /// <returns></returns>
        public static string GetValueByKey(string key, Dictionary<string, JObject> dict)
        {
            // A missing block gives an empty string, while a block without fields.NUM gives null,
            // so callers can get either. Both make int.Parse and float.Parse throw, and the
            // handlers catch and log that.
            var vo = dict.Get(key);
            var value = "";
            if (vo != null)
            {
                value = DealValue(vo);
            }

            return value;
        }

        /// <summary>
        /// 处理数值块
        /// </summary>
        /// <param name="valueObject">数值积木</param>
        /// <returns></returns>
        private static string DealValue(JObject valueObject)
        {
            // A number block keeps its value as text in the first element of fields.NUM, so "NUM":
            // ["120", null] gives "120".
            string value = null;
            JObject fields = valueObject.OptJObject("fields");
            if (fields != null)
            {
                JArray num = fields.OptJArray("NUM");
                if (num != null && num.Length() > 0)
                {
                    value = num.OptString(0);
                }
            }
            return value;
        }

        /// <summary>
        /// 处理LED颜色 返回value值
        /// </summary>
        public static RGBColor GetColor(JObject inputObject, Dictionary<string, JObject> dict)
        {
            // The second element of inputs.LED is the key of the linked colour block, which is
            // looked up in the block index and parsed by DealColor. A missing LED input, a short
            // array or an unknown key gives null.
            RGBColor color = null;
            if (inputObject != null)
            {
                var ledArray = inputObject.OptJArray("LED");
                string key = null;
                if (ledArray != null && ledArray.Length() > 1)
                {
                    key = ledArray[1].ToString();
                }
                if (!string.IsNullOrEmpty(key))
                {
                    //获取连接的积木
                    var ledObject = dict.Get(key);
                    if (ledObject != null)
                    {
                        //处理连接的 颜色积木
                        color = DealColor(ledObject);
                    }
                }
            }

            return color;
        }

        /// <summary>
        /// 处理积木 根据参数key和校验index 返回value值
        /// </summary>
        public static string GetValue(JObject inputObject, string key, int index = 1)
        {
            // Reads an inline value. With index 1 the entry is expected as [type, [type, value]]
            // and the value is the inner array's second element: "TIMES": [1, [6, "10"]] gives
            // "10". With index 0 it is the first element: "DIRECTION": ["clockwise", null] gives
            // "clockwise". Any other index, a missing key or a too-short array gives null.
            string value = null;
            if (inputObject != null)
            {
                var inputArray = inputObject.OptJArray(key);
                if (index == 1) //取[2]， 一般key对于的值为[int,"value"]
                {
                    if (inputArray != null && inputArray.Length() > index)
                    {
                        var inputValue = inputArray.OptJsonArray(index);
                        if (inputValue != null && inputValue.Length() > index)
                        {
                            value = inputValue.OptString(index);
                        }
                    }
                }
                else if (index == 0) //取[1], 一般key对应的值为["value"]
                {
                    if (inputArray != null && inputArray.Length() > index)
                    {
                        value = inputArray.OptString(index);
                    }
                }
            }
            return value;

        }



        /// <summary>
        /// 处理积木 根据参数key,如果是数值块则取值 返回value值
        /// </summary>
        public static string GetValueNew(JObject inputObject, string key, Dictionary<string, JObject> dict)
        {
            // Reads an input that points at a separate number block. The second element of the
            // input array is taken as that block's key and resolved through GetValueByKey.
            // Example: "X": [3, "k1", [4, "0"]] with block k1 holding NUM "250" gives "250"; the
            // third element is not read here.
            string value = null;
            if (inputObject != null)
            {
                var inputArray = inputObject.OptJArray(key);
                if (inputArray != null && inputArray.Length() > 1)
                {
                    //数值块则取值
                    value = inputArray.OptString(1);
                }
            }
            return GetValueByKey(value, dict);
        }

        /// <summary>
        /// 存储总的飞行帧数
        /// </summary>
        private static long m_TotalFrame;
        /// <summary>
        /// 遍历创建条件，计算总帧数
        /// </summary>
        public static ResultCondition CheckCreateConditions(JArray targetsArray, bool singleProgram)
        {
            // Checks each non-stage target in order and keeps the largest frame total along with
            // the name of the target that produced it. The first target whose status is not Normal
            // stops the loop and is returned with its own name, its status and the maximum so far,
            // which already includes that target's frames. If all targets pass, the returned name
            // is null and the status is Normal.
            long resultMaxFrame = 0;
            string resultName = "";
            ScratchResultStatus resultStatus = ScratchResultStatus.Normal;
            for (int z = 0; z < targetsArray.Length(); z++)
            {
                // Reset per target because the frame estimators add into this static field; the
                // simulated position fields are not reset here.
                m_TotalFrame = 0;
                var itemObject = targetsArray.OptJsonObject(z);
                // Stage targets are skipped and are neither checked nor counted.
                if (itemObject.OptBoolean("isStage")) continue;
                if (resultStatus == ScratchResultStatus.Normal)
                {
                    resultStatus = UnitDanceConditions(itemObject, singleProgram);
                }
                // Strict comparison, so on equal totals the earlier target keeps the name.
                if (m_TotalFrame > resultMaxFrame)
                {
                    resultMaxFrame = m_TotalFrame;
                    resultName = itemObject.OptString("name");
                }
                if (resultStatus != ScratchResultStatus.Normal)
                {
                    return new ResultCondition(itemObject.OptString("name"), resultStatus, resultMaxFrame, resultName);
                }
            }
            return new ResultCondition(null, ScratchResultStatus.Normal, resultMaxFrame, resultName);
        }

        /// <summary>
        /// 遍历次舞步的积木 计算总帧数 生成条件
        /// </summary>
        /// <param name="singleProgram">表示是否是单独舞步，若为true，则不做起飞降落顺序校验</param>
        private static ScratchResultStatus UnitDanceConditions(JObject itemObject, bool singleProgram)
        {
            // Walks one target's script the same way as GenerateDance, but adds estimated frames
            // to m_TotalFrame instead of building steps. It also records one order code per
            // relevant block in positionOpcode: 1 take-off coordinate, 2 take-off, 3 any flight
            // move, 4 landing. Waits and the flag block add no code.
            JObject blockObject = itemObject.OptJObject("blocks");
            string keyLego = "event_whenflagclicked";
            // As in GenerateDance the test is on the serialized text, so NeedEvent is returned
            // only when the opcode string appears nowhere in the blocks.
            if (blockObject == null || !(blockObject.ToString()).Contains(keyLego))
            {
                return ScratchResultStatus.NeedEvent;
            }

            Dictionary<string, JObject> dict = new Dictionary<string, JObject>();
            string parentKey = null;
            foreach (var blocks in blockObject.Properties())
            {
                var name = blocks.Name;
                JObject obj = blockObject.OptJObject(name);
                dict.Put(name, obj);
                // The last flag block enumerated is the one walked.
                if (obj.OptString("opcode") == keyLego)
                {
                    parentKey = name;
                }
            }
            // Codes are kept in program order after repeats are expanded. For example, coordinate,
            // take-off, two moves inside a repeat of 2, then landing gives [1, 2, 3, 3, 3, 3, 4].
            List<int> positionOpcode = new List<int>();
            if (!string.IsNullOrEmpty(parentKey))
            {
                var parentObject = dict.Get(parentKey);
                // Same chain-following and termination rules as the GenerateDance walk, so both
                // paths visit the same blocks.
                while (parentObject != null)
                {
                    var opcode = parentObject.OptString("opcode");
                    var nextKey = parentObject.OptString("next");
                    if (!string.IsNullOrEmpty(opcode) && opcode != "null")
                    {
                        if (opcode == "control_repeat")
                        {
                            DealRepeatConditions(parentObject, positionOpcode, dict);
                        }
                        else
                        {
                            DealNoRepeatConditions(opcode, positionOpcode, parentObject, dict);
                        }
                    }
                    if (!string.IsNullOrEmpty(nextKey) && nextKey != "null")
                    {
                        parentObject = dict.Get(nextKey);
                    }
                    else
                    {
                        parentObject = null;
                    }
                }
            }
            /*
            * 飞机起飞条件约束，
            *1. 添加单独个舞步文件的条件约束 证明搭建
             *内部校验一：应需要必须包含起飞坐标、起飞，起飞坐标必须在起飞前面，起飞需要跟着起飞坐标。
            *2.如果是完整的乐高程序，多添加校验：飞机起飞坐标必须跟着开始键（将 “当开始被点击”已经到第一个合法指令的验证 替换为 起飞坐标必须跟着开始键）
            */
            if (singleProgram)
            {
                // A single dance file skips every ordering check, but its frames have already been
                // added to m_TotalFrame by the walk above.
                return ScratchResultStatus.Normal;
            }
            else
            {
                // The presence checks run in this order, so a program lacking several kinds of
                // block reports the coordinate first, then take-off, then landing.
                if (!positionOpcode.Contains(1) && !singleProgram)
                {
                    return ScratchResultStatus.NeedTakeOffCoordinate;
                }

                if (!positionOpcode.Contains(2))
                {
                    return ScratchResultStatus.NeedTakeOff;
                }

                if (!positionOpcode.Contains(4))
                {
                    return ScratchResultStatus.NeedLand;
                }

                // Landing must be the last code and appear only once, because the first 4 has to
                // sit at the end; [1, 2, 4, 3, 4] fails here.
                if (positionOpcode.Get(positionOpcode.Count - 1) != 4 || positionOpcode.IndexOf(4) != positionOpcode.Count - 1)
                {
                    return ScratchResultStatus.LandMustAtEnd;
                }

                // By now 1, 2 and 4 are all present, so the list has at least three entries and
                // indexes 0 and 1 exist. The coordinate must come first and appear once. A
                // coordinate directly after another coordinate code was never recorded, so only
                // separated ones fail here, such as [1, 2, 3, 1, 4].
                if (positionOpcode.Get(0) != 1 || positionOpcode.LastIndexOf(1) != 0)
                {
                    if (!singleProgram)
                    {
                        return ScratchResultStatus.TakeOffCoordinateMustBeforeTakeOff;
                    }
                }
                // Take-off must come directly after the coordinate and appear once. [1, 3, 2, 4]
                // fails here, and so does a take-off repeated by a loop, since [1, 2, 2, 4] has
                // its last 2 at index 2.
                if (positionOpcode.Get(1) != 2 || positionOpcode.LastIndexOf(2) != 1)
                {
                    if (!singleProgram)
                    {
                        return ScratchResultStatus.TakeOffMustAfterTakeOffCoordinate;
                    }
                }
                if (!(positionOpcode.Get(0) == 2) && singleProgram)
                {
                    return ScratchResultStatus.TakeOffMustAfterEvent;
                }
            }
            return ScratchResultStatus.Normal;
        }

        /// <summary>
        /// 处理重复积木 并计算总帧数
        /// </summary>
        private static void DealRepeatConditions(JObject repeatObject, List<int> positionOpcode, Dictionary<string, JObject> dict)
        {
            // Mirrors DealNormalDanceRepeat for the estimator, with the same TIMES and SUBSTACK
            // reading, the same zero guard and the same 100 cap. A repeated body therefore adds
            // its frames and codes once per pass.
            JObject inputObject = repeatObject.OptJObject("inputs");
            int times = 0;
            string substackKey = null;
            if (inputObject != null)
            {
                try
                {
                    times = int.Parse(GetValue(inputObject, "TIMES"));
                    if (inputObject.OptJArray("SUBSTACK") != null)
                    {
                        substackKey = inputObject.OptJArray("SUBSTACK").OptString(1);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
            if (times <= 0 || substackKey == null) return;
            if (times > 100) times = 100;
            for (int i = 0; i < times; i++)
            {
                // Each pass re-reads the body from its first block, so every block in it adds to
                // m_TotalFrame and positionOpcode again.
                var parentObject = dict.Get(substackKey);
                while (parentObject != null)
                {
                    var opcode = parentObject.OptString("opcode");
                    var nextKey = parentObject.OptString("next");
                    if (!string.IsNullOrEmpty(opcode) && opcode != "null")
                    {
                        if (opcode == "control_repeat")
                        {
                            DealRepeatConditions(parentObject, positionOpcode, dict);
                        }
                        else
                        {
                            DealNoRepeatConditions(opcode, positionOpcode, parentObject, dict);
                        }
                    }
                    if (!string.IsNullOrEmpty(nextKey) && nextKey != "null")
                    {
                        parentObject = dict.Get(nextKey);
                    }
                    else
                    {
                        parentObject = null;
                    }
                }
            }
        }

        /// <summary>
        /// 处理除重复以外积木 并计算总帧数
        /// </summary>
        private static void DealNoRepeatConditions(string opcode, List<int> positionOpcode, JObject itemObject, Dictionary<string, JObject> dict)
        {
            // Adds one block's frame estimate to m_TotalFrame and its order code to
            // positionOpcode. It uses the same droneNormal_/flightOperation_ opcode pairs as
            // DealNormalDanceNoRepeat.
            switch (opcode)
            {
                // The flag block is ignored and control_wait only adds frames, so neither affects
                // the order checks.
                case "event_whenflagclicked":
                    break;
                case "control_wait":
                    m_TotalFrame += DealWaitFrame(itemObject);
                    break;
                case "droneNormal_coordinate":
                case "flightOperation_coordinate":
                    // A coordinate right after another coordinate code is dropped entirely,
                    // including its position update, so the first coordinate in such a run sets
                    // the simulated start.
                    if (positionOpcode.Count > 0 && positionOpcode.Get(positionOpcode.Count - 1) == 1) break;
                    positionOpcode.Add(1);
                    DealCoordinatePosition(itemObject, dict);
                    break;
                case "droneNormal_takeOff":
                case "flightOperation_takeOff":
                    positionOpcode.Add(2);
                    // Take-off adds the fixed TakeOffFrameRate from ScratchDanceInfo and puts the
                    // simulated height at 1, the floor used by downward moves.
                    m_TotalFrame += (long)ScratchDanceInfo.TakeOffFrameRate;
                    m_DroneZ = 1;
                    break;
                case "droneNormal_landing":
                case "flightOperation_landing":
                    positionOpcode.Add(4);
                    // Landing time grows with height: the simulated height is truncated to whole
                    // units, reduced by 1 and counted at 30 frames each, plus LandingFrameRate. At
                    // 3.7 it adds (3 − 1) × 30 = 60 frames plus LandingFrameRate.
                    m_TotalFrame += (long)(((long)m_DroneZ - 1) * 30 + ScratchDanceInfo.LandingFrameRate);
                    break;
                case "droneNormal_hovering":
                case "flightOperation_hovering":
                    positionOpcode.Add(3);
                    // Every flight move records code 3; the checks only care where it falls
                    // relative to codes 1, 2 and 4.
                    m_TotalFrame += DealHoveringFrame(itemObject, dict);
                    break;
                case "droneNormal_rotate":
                case "flightOperation_rotate":
                    positionOpcode.Add(3);
                    m_TotalFrame += DealRotateFrame(itemObject, dict);
                    break;
                case "droneNormal_surround":
                case "flightOperation_surround":
                    positionOpcode.Add(3);
                    m_TotalFrame += DealSurroundFrame(itemObject, dict);
                    break;
                case "droneNormal_move":
                case "flightOperation_move":
                    positionOpcode.Add(3);
                    m_TotalFrame += DealMoveFrame(itemObject, dict);
                    break;
                case "droneNormal_yaw":
                case "flightOperation_yaw":
                    positionOpcode.Add(3);
                    m_TotalFrame += DealYawFrame(itemObject, dict);
                    break;
                case "droneNormal_bounce":
                case "flightOperation_bounce":
                    m_TotalFrame += DealBounceFrame(itemObject, dict);
                    positionOpcode.Add(3);
                    break;
                case "droneNormal_gotoCoord":
                case "flightOperation_gotoCoord":
                    m_TotalFrame += DealCoordXFrame(itemObject, dict);
                    positionOpcode.Add(3);
                    break;
                case "droneNormal_gotoCoordX":
                case "flightOperation_gotoCoordX":
                    m_TotalFrame += DealCoordFrame(itemObject, dict);
                    positionOpcode.Add(3);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 处理组合重复积木 并计算总帧数
        /// </summary>
        private static void DealRepeatGroupConditions(JObject repeatObject, List<int> positionOpcode, Dictionary<string, JObject> dict)
        {
            // Walks a repeat body the same number of times as DealRepeatConditions, with the same
            // cap, but only recurses into nested repeats and adds no frames or codes. Its loop
            // also stops at a block whose "next" is empty, so the last block of a body is not
            // visited.
            JObject inputObject = repeatObject.OptJObject("inputs");
            int times = 0;
            string substackKey = null;
            if (inputObject != null)
            {
                try
                {
                    times = int.Parse(GetValue(inputObject, "TIMES"));
                    if (inputObject.OptJArray("SUBSTACK") != null)
                    {
                        substackKey = inputObject.OptJArray("SUBSTACK").OptString(1);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
            if (times <= 0 || substackKey == null) return;
            if (times > 100) times = 100;
            for (int i = 0; i < times; i++)
            {
                var parentObject = dict.Get(substackKey);
                while (parentObject != null && !string.IsNullOrEmpty(parentObject.OptString("next")))
                {
                    var opcode = parentObject.OptString("opcode");
                    var nextKey = parentObject.OptString("next");
                    if (!string.IsNullOrEmpty(opcode) && opcode != "null")
                    {
                        if (opcode == "control_repeat")
                        {
                            DealRepeatGroupConditions(parentObject, positionOpcode, dict);
                        }

                    }
                    if (!string.IsNullOrEmpty(nextKey) && nextKey != "null")
                    {
                        parentObject = dict.Get(nextKey);
                    }
                    else
                    {
                        parentObject = null;
                    }
                }
            }
        }
        /// <summary>
        /// 移动指令方向
        /// </summary>
        private enum BlockDirection : byte
        {
            /// <summary>
            /// 上
            /// </summary>
            Up = 0,
            /// <summary>
            /// 下
            /// </summary>
            Down = 1,
            /// <summary>
            /// 左
            /// </summary>
            Left = 2,
            /// <summary>
            /// 右
            /// </summary>
            Right = 3,
            /// <summary>
            /// 前
            /// </summary>
            Forward = 4,
            /// <summary>
            /// 后
            /// </summary>
            Back = 5,
        }
    }

}
