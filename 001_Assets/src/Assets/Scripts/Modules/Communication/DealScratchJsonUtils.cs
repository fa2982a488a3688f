/*
 * Turns block-based JSON programs into motion steps on a DanceGeneratedUtils builder, and
 * separately checks such programs and estimates how many frames they run. A program is a "blocks"
 * object whose entries link to each other through "next" keys and start at the block with opcode
 * event_whenflagclicked. genrateAllDance and generateDance index every block by key, walk the
 * chain from that start block, and expand control_repeat bodies by recursion. Each other opcode
 * goes to a deal* handler that reads inputs and fields and calls the builder, in most cases
 * followed by an LED call. checkCreateConditions and checkGroupCreateConditions walk the same
 * chains but record one position code per block and add frame costs from the *Frame helpers into
 * totalFrame. The singleton's fields (currentShape, danceDroneZ, droneX/Y/Z, droneSpeed,
 * totalFrame) carry state between blocks and between calls, so results depend on what ran before
 * on the same instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Modules.Communication {
    /// <summary>
    /// Reached through Instance, so every caller shares one set of shape, position, speed and
    /// frame-count fields. checkCreateConditions resets only totalFrame for each target, so droneX,
    /// droneY, droneZ and droneSpeed carry over from one target to the next and from one call to
    /// the next.
    /// </summary>
    public class DealScratchJsonUtils {

        /// <summary>
        /// Created on the first read of Instance and reused by every later call.
        /// </summary>
        private static DealScratchJsonUtils _instance;

        public static DealScratchJsonUtils Instance {
            get {
                if (_instance == null) {
                    _instance = new DealScratchJsonUtils();
                }

                return _instance;
            }
        }

        #region dance

        /// <summary>
        /// 初始化无人机默认形状
        /// </summary>
        private int currentShape = 3;

        /// <summary>
        /// Shape codes shared by currentShape and the SHAPE field of a group transform block. The
        /// starting value 3 of currentShape is ROW, and genrateAllDance sets it back to ROW when it
        /// finds the start block, so each group build starts from the row formation.
        /// </summary>
        public const int CIRCLE   = 0;
        public const int SQUARE   = 1;
        public const int SHURIKEN = 2;
        public const int ROW      = 3;
        public const int ARROW    = 4;

        /// <summary>
        /// 无人机速度
        /// </summary>
        private float droneSpeed = 1f;

        /// <summary>
        /// 无人机在10秒舞蹈时的位置
        /// </summary>
        public float danceDroneZ = 0;

        /// <summary>
        /// Position tracked by the free-mode checks, in block values divided by 100 (an input of
        /// 150 becomes 1.5). dealCoordinatePosition sets X and Y, takeoff sets Z to 1, and the
        /// move, bounce and goto frame helpers update them as they price each block.
        /// </summary>
        private float droneX = 0;
        private float droneY = 0;
        private float droneZ = 0;

        /// <summary>
        /// Height change per frame used by dealBounceFrame: a bounce height of 0.5 divided by 0.01
        /// gives 50 frames each way, 100 in all.
        /// </summary>
        public const double BOUNCESPEED = 0.01;


        /// <summary>
        /// 总舞蹈时间
        /// </summary>
        private long totalFrame = 0;

        /// <summary>
        /// 将json形式脚本转换为舞蹈步骤
        /// </summary>
        public DanceGeneratedUtils genrateAllDance(JObject itemObject) {
            // Returns null unless a blocks object exists and its serialized text contains the
            // start opcode anywhere; the text test is only a quick filter, and the loop below
            // still has to find a block whose opcode matches exactly.
            JObject blocksObj = itemObject.optJObject("blocks");
            if (blocksObj == null || !blocksObj.ToString().Contains("event_whenflagclicked")) {
                return null;
            }

            // Drone type 3 gets a dance range of 8, every other type 30; the same split gives
            // maxHeight in the free-mode frame helpers.
            int droneType = UserUtils.getDroneType();

            // Every property of blocks is indexed by key so "next" and SUBSTACK references can be
            // followed. If several blocks carry the start opcode, the last one enumerated becomes
            // the entry point, and each match also resets currentShape to ROW.
            var block         = blocksObj.Properties().GetEnumerator();
            var nameBlocksMap = new Dictionary<string, JObject>();
            var firstBlockId  = (string) null;
            while (block.MoveNext()) {
                var _key        = block.Current.Name;
                // The direct cast throws if a block value is not a JSON object, while
                // generateDance and the checks read blocks with optJObject instead.
                var _blockValue = (JObject) blocksObj[_key];
                nameBlocksMap.Add(_key, _blockValue);
                string opcode = _blockValue.optString("opcode");
                if ("event_whenflagclicked".Equals(opcode)) {
                    firstBlockId = _key;
                    currentShape = ROW;
                }
            }

            if (!string.IsNullOrEmpty(firstBlockId)) {
                var firstObj = nameBlocksMap.get(firstBlockId);
                var s        = new DanceGeneratedUtils();
                // The range is set before any step is added so that every motion the handlers add
                // is built with it.
                s.setDanceRange(droneType == 3 ? 8f : 30f);
                // Each pass dispatches the current block and then moves to its next key. The loop
                // condition itself requires a non-empty next, so a block without one ends the walk
                // before it is dispatched; generateDance instead stops only on a null block.
                while (firstObj != null && !string.IsNullOrEmpty(firstObj.optString("next"))) {
                    var curOpcode = firstObj.optString("opcode");
                    var nextKey   = firstObj.optString("next");
                    if (!string.IsNullOrEmpty(curOpcode) && !"null".Equals(curOpcode)) {
                        // Repeat blocks replay their body through dealDanceRepeat; every other
                        // opcode, including the start block itself, goes to the dispatcher, which
                        // ignores opcodes it does not know.
                        if ("control_repeat".Equals(curOpcode)) {
                            dealDanceRepeat(firstObj, s, nameBlocksMap);
                        } else {
                            dealDanceNoRepeat(curOpcode, firstObj, s, nameBlocksMap);
                        }
                    }

                    // A next value of the text "null" ends the chain the same way an empty one
                    // does.
                    if (!string.IsNullOrEmpty(nextKey) && !"null".Equals(nextKey)) {
                        firstObj = nameBlocksMap.get(nextKey);
                    } else {
                        firstObj = null;
                    }
                }

                // The builder is returned even when no handler added a step.
                return s;
            }


            // Reached only when the text mentioned the start opcode but no block matched it
            // exactly.
            return null;
        }

        /// <summary>
        /// Maps each group-dance opcode to its handler; unknown opcodes add nothing. Several
        /// handlers read and change currentShape, so the result depends on handling blocks strictly
        /// in chain order.
        /// </summary>
        private void dealDanceNoRepeat(string opcode, JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            if (opcode != null) {
                switch (opcode) {
                    case "droneDance_groupTakeOff":
                        dealDanceTakeoff(temp_object, step, m);
                        break;
                    case "droneDance_groupLanding":
                        dealDanceLanding(temp_object, step, m);
                        break;
                    case "droneDance_wave":
                        dealDanceWave(temp_object, step, m);
                        break;
                    case "droneDance_groupHovering":
                        dealDanceHovering(temp_object, step, m);
                        break;
                    case "droneDance_groupTransform":
                        dealDanceTakeOffTransform(temp_object, step, m);
                        break;
                    case "droneDance_setDanceRotate":
                        dealDanceRote(temp_object, step, m);
                        break;
                    case "droneDance_setFlyDrection":
                        dealDanceFlyDrection(temp_object, step, m);
                        break;
                    case "droneDance_groupMove":
                        dealDanceMove(temp_object, step, m);
                        break;
                    case "control_wait":
                        dealDanceWait(temp_object, step, m);
                        break;
                }
            }
        }

        /// <summary>
        /// Replays the body of a repeat block TIMES times, reading TIMES from inputs.TIMES[1][1]
        /// and the body's first key from SUBSTACK[1]. Nested repeats recurse with the same block
        /// map, so the passes multiply: a repeat of 3 inside a repeat of 4 runs its body 12 times.
        /// </summary>
        private void dealDanceRepeat(JObject repeat_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var   temp_inputs = repeat_object.optJObject("inputs");
            int   i           = 0;
            var   sub_key     = (string) null;
            if (temp_inputs != null) {
                try {
                    // A TIMES that does not parse is logged and leaves i at 0, so the whole repeat
                    // is skipped below.
                    i = int.Parse(getValue(temp_inputs, "TIMES", 1));
                    if (temp_inputs.optJArray("SUBSTACK") != null) {
                        sub_key = temp_inputs.optJArray("SUBSTACK").optString(1);
                    }
                } catch (Exception e) {
                    Debug.LogError(e.Message);
                }
            }

            // A missing body or a zero or negative count returns before any step is built.
            if (i <= 0 || sub_key == null) return;
            // The cap bounds each level, e.g. TIMES 250 runs 100 passes.
            if (i > 100) {
                i = 100;
            }

            for (int _i = 0; _i < i; _i++) {
                var temp_repeat_obj = m.get(sub_key);
                // Each pass restarts at the first body block and uses the same next-key walk as
                // genrateAllDance.
                while (temp_repeat_obj != null && !string.IsNullOrEmpty(temp_repeat_obj.optString("next"))) {
                    var _opcode  = temp_repeat_obj.optString("opcode");
                    var _nextkey = temp_repeat_obj.optString("next");
                    if (!string.IsNullOrEmpty(_opcode) && !"null".Equals(_opcode)) {
                        if ("control_repeat".Equals(_opcode)) {
                            dealDanceRepeat(temp_repeat_obj, step, m);
                        } else {
                            dealDanceNoRepeat(_opcode, temp_repeat_obj, step, m);
                        }
                    }

                    if (!string.IsNullOrEmpty(_nextkey) && !"null".Equals(_nextkey)) {
                        temp_repeat_obj = m.get(_nextkey);
                    } else {
                        temp_repeat_obj = null;
                    }
                }
            }
        }

        /// <summary>
        /// Direction 0 from fields.MODEL[0] picks the clockwise variant for the current formation
        /// and any other value the counter-clockwise one. In the ROW shape no case matches, s stays
        /// 0 and that 0 is still handed to all_op_withled. int.Parse of the field runs outside any
        /// try, so a missing MODEL field throws out of the method.
        /// </summary>
        private void dealDanceFlyDrection(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var field       = temp_object.optJObject("fields");
            var direction   = int.Parse(getValue(field, "MODEL", 0));
            var s           = 0;
            if (direction == 0) {
                switch (currentShape) {
                    case CIRCLE:
                        s = step.all_circle_cw();
                        break;
                    case SQUARE:
                        s = step.all_square_cw();
                        break;
                    case SHURIKEN:
                        s = step.all_shuriken_cw();
                        break;
                    case ARROW:
                        s = step.all_arrow_cw();
                        break;
                }
            } else {
                switch (currentShape) {
                    case CIRCLE:
                        s = step.all_circle_ccw();
                        break;
                    case SQUARE:
                        s = step.all_square_ccw();
                        break;
                    case SHURIKEN:
                        s = step.all_shuriken_ccw();
                        break;
                    case ARROW:
                        s = step.all_arrow_ccw();
                        break;
                }
            }

            // Without an LED block every dance handler falls back to mode "3" with r, g and b at
            // 0.
            if (ledColor != null) {
                step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
            } else {
                step.all_op_withled(s, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// Frame cost of a fly-direction block depends only on the formation: circle 401, square
        /// 551, shuriken 401, arrow 500, row 0. Both directions give the same values, and the MODEL
        /// field is still parsed, so a missing field throws here too.
        /// </summary>
        private int dealDanceFlyDrectionFrame(JObject temp_object) {
            var field     = temp_object.optJObject("fields");
            var direction = int.Parse(getValue(field, "MODEL", 0));
            var s         = 0;
            if (direction == 0) {
                switch (currentShape) {
                    case CIRCLE:
                        s = 30 * 10 + 101;
                        break;
                    case SQUARE:
                        s = 30 * 10 + 251;
                        break;
                    case SHURIKEN:
                        s = 401;
                        break;
                    case ARROW:
                        s = 500;
                        break;
                }
            } else {
                switch (currentShape) {
                    case CIRCLE:
                        s = 30 * 10 + 101;
                        break;
                    case SQUARE:
                        s = 30 * 10 + 251;
                        break;
                    case SHURIKEN:
                        s = 401;
                        break;
                    case ARROW:
                        s = 500;
                        break;
                }
            }

            return s;
        }

        /// <summary>
        /// 设置舞蹈旋转
        /// </summary>
        private void dealDanceRote(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            // Direction 0 turns all drones left and any other value right; the turn does not
            // depend on currentShape, and the shape is left as it was.
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var field       = temp_object.optJObject("fields");
            var direction   = int.Parse(getValue(field, "MODEL", 0));
            var s           = 0;
            if (direction == 0) {
                s = step.all_turnleft();
            } else {
                s = step.all_turnright();
            }

            if (ledColor != null) {
                step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
            } else {
                step.all_op_withled(s, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// A fixed 720 frames, whatever the direction or formation.
        /// </summary>
        private int dealDanceRoteFrame() {
            return 720;
        }


        /// <summary>
        /// The STEP input names another block, whose NUM text getValueNew returns; it is parsed as
        /// an integer and divided by 100 (150 gives 1.5). A parse failure is logged and the move is
        /// still issued with 0. Direction 0 to 5 picks up, down, front, back, left, right; other
        /// values leave s at 0.
        /// </summary>
        private void dealDanceMove(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var   temp_inputs = temp_object.optJObject("inputs");
            var   ledColor    = getColor(temp_inputs, m);
            var   s           = 0;
            var   field       = temp_object.optJObject("fields");
            var   direction   = int.Parse(getValue(field, "DIRECTION", 0));
            var   step1       = 0f;
            try {
                step1 = int.Parse(getValueNew(temp_inputs, "STEP", m)) / 100f;
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
            switch (direction) {
                case 0:
                    s = step.all_moveup(step1);
                    break;
                case 1:
                    s = step.all_movedown(step1);
                    break;
                case 2:
                    s = step.all_movefront(step1);
                    break;
                case 3:
                    s = step.all_moveback(step1);
                    break;
                case 4:
                    s = step.all_moveleft(step1);
                    break;
                case 5:
                    s = step.all_moveright(step1);
                    break;
            }

            if (ledColor != null) {
                step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
            } else {
                step.all_op_withled(s, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// Costs 30 frames per scaled unit, truncated: STEP 150 gives 1.5 and 45 frames, in any
        /// direction. Only up and down change danceDroneZ, which getLandFrame later reads to price
        /// the landing, so horizontal moves add frames without changing that estimate.
        /// </summary>
        private int dealDanceMoveFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var   temp_inputs = temp_object.optJObject("inputs");
            var   s           = 0;
            var   field       = temp_object.optJObject("fields");
            var   direction   = int.Parse(getValue(field, "DIRECTION", 0));
            var   step        = 0f;
            try {
                step = int.Parse(getValueNew(temp_inputs, "STEP", m)) / 100f;
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
            s = (int) (step * 30);
            switch (direction) {
                case 0:
                    danceDroneZ += step;
                    break;
                case 1:
                    danceDroneZ -= step;
                    break;
            }

            return s;
        }

        /// <summary>
        /// DURATION is cut to 600, and a zero, negative or unparsable value adds no step and no LED
        /// call.
        /// </summary>
        private void dealDanceHovering(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var s           = 0;
            var duration    = 0;
            try {
                duration = int.Parse(getValueNew(temp_inputs, "DURATION", m));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            if (duration > 0) {
                if (duration > 600) {
                    duration = 600;
                }
                s = step.all_waitsec(duration);
                if (ledColor != null) {
                    step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.all_op_withled(s, "3", 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Same parsing and cap as dealDanceHovering, priced at 30 frames per unit of duration, so
        /// the cost tops out at 18000.
        /// </summary>
        private int dealDanceHoveringFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var s           = 0;
            var duration    = 0;
            try {
                duration = int.Parse(getValueNew(temp_inputs, "DURATION", m));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            if (duration > 0) {
                if (duration > 600) {
                    duration = 600;
                }
                s = duration * 30;
            }

            return s;
        }


        /// <summary>
        /// Unlike hovering, the wait reads a literal number from inputs.DURATION[1][1] rather than
        /// following a block key, and it takes no LED input: the step always gets mode "3" with
        /// black.
        /// </summary>
        private void dealDanceWait(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var s           = 0;
            var duration    = 0;
            try {
                duration = int.Parse(getValue(temp_inputs, "DURATION", 1));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            if (duration > 0) {
                if (duration > 600) {
                    duration = 600;
                }
                s = step.all_waitsec(duration);
                step.all_op_withled(s, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// Same literal DURATION, cap and 30-frames-per-unit pricing as the other duration helpers,
        /// e.g. 4 gives 120.
        /// </summary>
        private int dealDanceWaitFrame(JObject temp_object) {
            var temp_inputs = temp_object.optJObject("inputs");
            var s           = 0;
            var duration    = 0;
            try {
                duration = int.Parse(getValue(temp_inputs, "DURATION", 1));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            if (duration > 0) {
                if (duration > 600) {
                    duration = 600;
                }
                s = duration * 30;
            }

            return s;
        }


        /// <summary>
        /// Only the square and row formations have a wave; in any other shape s stays 0 and the LED
        /// call is skipped. The wave does not change currentShape.
        /// </summary>
        private void dealDanceWave(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var s           = 0;
            if (currentShape == SQUARE) {
                s = step.all_square2wave();
            } else if (currentShape == ROW) {
                s = step.all_takeoff2wave();
            }

            if (s > 0) {
                if (ledColor != null) {
                    step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.all_op_withled(s, "3", 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Square costs 321 frames, row 661, and every other shape 0, matching the shapes
        /// dealDanceWave accepts.
        /// </summary>
        private int dealDanceWaveFrame() {
            var s = 0;
            if (currentShape == SQUARE) {
                s = 30 * 10 + 21;
            } else if (currentShape == ROW) {
                s = 30 * 20 + 61;
            }

            return s;
        }

        /// <summary>
        /// Picks the builder transition from currentShape to the SHAPE field, then stores the new
        /// shape. A SHAPE equal to the current one returns with nothing added. A move to ROW uses
        /// the *2landing transitions. A SHAPE outside 0 to 4 matches no branch, but it is still
        /// stored and the LED call still receives 0.
        /// </summary>
        private void dealDanceTakeOffTransform(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var field       = temp_object.optJObject("fields");
            var shape       = int.Parse(getValue(field, "SHAPE", 0));
            var s           = 0;
            if (shape != currentShape) {
                if (shape == CIRCLE) {
                    switch (currentShape) {
                        case SQUARE:
                            s = step.all_square2circle();
                            break;
                        case SHURIKEN:
                            s = step.all_shuriken2circle();
                            break;
                        case ROW:
                            s = step.all_takeoff2circle();
                            break;
                        case ARROW:
                            s = step.all_arrow2circle();
                            break;
                    }
                } else if (shape == SQUARE) {
                    switch (currentShape) {
                        case CIRCLE:
                            s = step.all_circle2square();
                            break;
                        case SHURIKEN:
                            s = step.all_shuriken2square();
                            break;
                        case ROW:
                            s = step.all_takeoff2square();
                            break;
                        case ARROW:
                            s = step.all_arrow2square();
                            break;
                    }
                } else if (shape == SHURIKEN) {
                    switch (currentShape) {
                        case CIRCLE:
                            s = step.all_circle2shuriken();
                            break;
                        case SQUARE:
                            s = step.all_square2shuriken();
                            break;
                        case ROW:
                            s = step.all_takeoff2shuriken();
                            break;
                        case ARROW:
                            s = step.all_arrow2shuriken();
                            break;
                    }
                } else if (shape == ROW) {
                    switch (currentShape) {
                        case CIRCLE:
                            s = step.all_circle2landing();
                            break;
                        case SQUARE:
                            s = step.all_square2landing();
                            break;
                        case SHURIKEN:
                            s = step.all_shuriken2landing();
                            break;
                        case ARROW:
                            s = step.all_arrow2landing();
                            break;
                    }
                } else if (shape == ARROW) {
                    switch (currentShape) {
                        case CIRCLE:
                            s = step.all_circle2arrow();
                            break;
                        case SQUARE:
                            s = step.all_square2arrow();
                            break;
                        case SHURIKEN:
                            s = step.all_shuriken2arrow();
                            break;
                        case ROW:
                            s = step.all_takeoff2arrow();
                            break;
                    }
                }

                // Stored after the switches because they select the transition from the old shape.
                currentShape = shape;
            } else {
                return;
            }

            if (ledColor != null) {
                step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
            } else {
                step.all_op_withled(s, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// Prices the same transitions as dealDanceTakeOffTransform: 60 frames for most pairs;
        /// arrow and circle 75 both ways; square and shuriken 80 both ways; square and arrow 110
        /// both ways; shuriken and arrow 120 both ways; row to arrow 80 and arrow to row 120. It
        /// also updates currentShape, and groupDanceConditions never resets it, so a check starts
        /// from the shape left by the previous build or check.
        /// </summary>
        private int dealDanceTakeOffTransformFrame(JObject temp_object) {
            var field = temp_object.optJObject("fields");
            var shape = int.Parse(getValue(field, "SHAPE", 0));
            var s     = 0;
            if (shape != currentShape) {
                if (shape == CIRCLE) {
                    switch (currentShape) {
                        case SQUARE:
                            s = 30 * 2;
                            break;
                        case SHURIKEN:
                            s = 30 * 2;
                            break;
                        case ROW:
                            s = 30 * 2;
                            break;
                        case ARROW:
                            s = 30 * 2 + 15;
                            break;
                    }
                } else if (shape == SQUARE) {
                    switch (currentShape) {
                        case CIRCLE:
                            s = 30 * 2;
                            break;
                        case SHURIKEN:
                            s = 30 * 3 - 10;
                            break;
                        case ROW:
                            s = 30 * 2;
                            break;
                        case ARROW:
                            s = 30 * 4 - 10;
                            break;
                    }
                } else if (shape == SHURIKEN) {
                    switch (currentShape) {
                        case CIRCLE:
                            s = 30 * 2;
                            break;
                        case SQUARE:
                            s = 30 * 3 - 10;
                            break;
                        case ROW:
                            s = 30 * 2;
                            break;
                        case ARROW:
                            s = 30 * 4;
                            break;
                    }
                } else if (shape == ROW) {
                    switch (currentShape) {
                        case CIRCLE:
                            s = 30 * 2;
                            break;
                        case SQUARE:
                            s = 30 * 2;
                            break;
                        case SHURIKEN:
                            s = 30 * 2;
                            break;
                        case ARROW:
                            s = 30 * 4;
                            break;
                    }
                } else if (shape == ARROW) {
                    switch (currentShape) {
                        case CIRCLE:
                            s = 30 * 2 + 15;
                            break;
                        case SQUARE:
                            s = 30 * 4 - 10;
                            break;
                        case SHURIKEN:
                            s = 30 * 4;
                            break;
                        case ROW:
                            s = 30 * 2 + 20;
                            break;
                    }
                }

                currentShape = shape;
            }

            return s;
        }

        /// <summary>
        /// From a non-row formation the method first adds the transition back to ROW, sets
        /// currentShape to ROW and calls itself; the second call takes the ROW branch and adds
        /// all_landing. The recursion is one level deep, and both steps get an LED call with the
        /// same colour. A shape outside 0 to 4 adds nothing.
        /// </summary>
        private void dealDanceLanding(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            if (currentShape == ROW) {
                var s = step.all_landing();
                if (ledColor != null) {
                    step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.all_op_withled(s, "3", 0, 0, 0);
                }
            } else if (currentShape == CIRCLE) {
                var s = step.all_circle2landing();
                if (ledColor != null) {
                    step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.all_op_withled(s, "3", 0, 0, 0);
                }

                // The shape must become ROW before the recursive call, otherwise the same branch
                // would be taken again.
                currentShape = ROW;
                dealDanceLanding(temp_object, step, m);
            } else if (currentShape == SQUARE) {
                var s = step.all_square2landing();
                if (ledColor != null) {
                    step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.all_op_withled(s, "3", 0, 0, 0);
                }

                currentShape = ROW;
                dealDanceLanding(temp_object, step, m);
            } else if (currentShape == SHURIKEN) {
                var s = step.all_shuriken2landing();
                if (ledColor != null) {
                    step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.all_op_withled(s, "3", 0, 0, 0);
                }

                currentShape = ROW;
                dealDanceLanding(temp_object, step, m);
            } else if (currentShape == ARROW) {
                var s = step.all_arrow2landing();
                if (ledColor != null) {
                    step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.all_op_withled(s, "3", 0, 0, 0);
                }

                currentShape = ROW;
                dealDanceLanding(temp_object, step, m);
            }
        }

        /// <summary>
        /// Adds 60 frames (80 from arrow) to return to the row formation, plus getLandFrame, then
        /// zeroes danceDroneZ. For example, from circle at height 2: 60 + ((2 - 1) * 30 + 50) =
        /// 140.
        /// </summary>
        private int dealDanceLandingFrame() {
            var s = 0;
            if (currentShape == ROW) {
                s = getLandFrame();
            } else if (currentShape == CIRCLE) {
                currentShape = ROW;
                s = 30 * 2 + getLandFrame();
            } else if (currentShape == SQUARE) {
                currentShape = ROW;
                s = 30 * 2 + getLandFrame();
            } else if (currentShape == SHURIKEN) {
                currentShape = ROW;
                s = 30 * 2 + getLandFrame();
            } else if (currentShape == ARROW) {
                currentShape = ROW;
                s = 30 * 2 + 20 + getLandFrame();
            }
            // Reset only after getLandFrame has read the height; a later landing without a takeoff
            // in between is then priced from height 0.
            danceDroneZ = 0;

            return s;
        }


        /// <summary>
        /// Prices the final descent from the tracked dance height: height 1 gives 50 frames and
        /// each unit above adds 30, truncated, so 2.5 gives 95. After a landing the height is 0,
        /// which gives 20.
        /// </summary>
        public int getLandFrame() {
            
            return (int) ((danceDroneZ - 1) * 30 + 50);
        }

        /// <summary>
        /// Takeoff adds all_takeoff with its LED call and leaves currentShape unchanged, so it
        /// relies on the ROW shape set when the build starts.
        /// </summary>
        private void dealDanceTakeoff(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var s           = step.all_takeoff();
            if (ledColor != null) {
                step.all_op_withled(s, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
            } else {
                step.all_op_withled(s, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// Takeoff sets the tracked dance height to 1 and costs a fixed 50 frames; later up and
        /// down moves and the landing are priced from this height.
        /// </summary>
        private int dealDanceTakeoffFrame() {
            danceDroneZ = 1;
            return 30 + 20;
        }

        #endregion


        /// <summary>
        /// 生成自由模块脚本
        /// </summary>
        /// <param name="itemObject"></param>
        /// <param name="_id"></param>
        /// <param name="isSkill"></param>
        /// <returns></returns>
        public DanceGeneratedUtils generateDance(JObject itemObject, int _id, bool isSkill = false) {
            // Unlike genrateAllDance, this method returns a builder, possibly empty, whenever the
            // start opcode appears, and its walk dispatches every block, including the last one,
            // because the loop stops only on a null block.
            JObject blocksObj   = itemObject.optJObject("blocks");
            float   droneType   = UserUtils.getDroneType();
            if (blocksObj == null || !blocksObj.ToString().Contains("event_whenflagclicked")) {
                return null;
            }

            var block         = blocksObj.Properties().GetEnumerator();
            var nameBlocksMap = new Dictionary<string, JObject>();
            var firstBlockId  = (string) null;
            while (block.MoveNext()) {
                var _key        = block.Current.Name;
                var _blockValue = blocksObj.optJObject(_key);
                nameBlocksMap.put(_key, _blockValue);
                var opcode = _blockValue.optString("opcode");
                if ("event_whenflagclicked".Equals(opcode)) {
                    firstBlockId = _key;
                }
            }

            // The builder is created before the start-key test, so a program whose text mentions
            // the start opcode without an exact match returns an empty builder rather than null.
            var s = new DanceGeneratedUtils();
            s.setDanceRange(droneType == 3 ? 8f : 30f);
            if (!string.IsNullOrEmpty(firstBlockId)) {
                var firstObj = nameBlocksMap.get(firstBlockId);

                while (firstObj != null) {
                    var curOpcode = firstObj.optString("opcode");
                    var nextKey   = firstObj.optString("next");
                    if (!string.IsNullOrEmpty(curOpcode) && !"null".Equals(curOpcode)) {
                        if ("control_repeat".Equals(curOpcode)) {
                            // _id and isSkill are passed down so that each handler tags its LED
                            // step with the id and skills can drop takeoff and landing.
                            dealNormalDanceRepeat(firstObj, s, nameBlocksMap, _id, isSkill);
                        } else {
                            dealNormalDanceNoRepeat(curOpcode, firstObj, s, nameBlocksMap, _id, isSkill);
                        }
                    }

                    if (!string.IsNullOrEmpty(nextKey) && !"null".Equals(nextKey)) {
                        firstObj = nameBlocksMap.get(nextKey);
                    } else {
                        firstObj = null;
                    }
                }
            }


            return s;
        }

        /// <summary>
        /// 处理重复指令
        /// </summary>
        /// <param name="repeat_object"></param>
        /// <param name="step"></param>
        /// <param name="m"></param>
        private void dealNormalDanceRepeat(JObject repeat_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id, bool isSkill = false) {
            // Same TIMES and SUBSTACK reading, 100-pass cap and recursion as dealDanceRepeat. Here
            // the body walk stops only on a null block, so the last body block is dispatched on
            // each pass.
            var temp_inputs = repeat_object.optJObject("inputs");
            int i = 0;
            var sub_key = (string) null;
            if (temp_inputs != null) {
                try {
                    i = int.Parse(getValue(temp_inputs, "TIMES", 1));
                    if (temp_inputs.optJArray("SUBSTACK") != null) {
                        sub_key = temp_inputs.optJArray("SUBSTACK").optString(1);
                    }
                } catch (Exception e) {
                    Debug.LogError(e.Message);
                }
            }

            if (i <= 0 || sub_key == null) return;
            if (i > 100) {
                i = 100;
            }

            for (int _i = 0; _i < i; _i++) {
                var temp_repeat_obj = m.get(sub_key);
                while (temp_repeat_obj != null) {
                    var _opcode  = temp_repeat_obj.optString("opcode");
                    var _nextkey = temp_repeat_obj.optString("next");
                    if (!string.IsNullOrEmpty(_opcode) && !"null".Equals(_opcode)) {
                        if ("control_repeat".Equals(_opcode)) {
                            dealNormalDanceRepeat(temp_repeat_obj, step, m, id, isSkill);
                        } else {
                            dealNormalDanceNoRepeat(_opcode,  temp_repeat_obj, step, m, id, isSkill);
                        }
                    }

                    if (!string.IsNullOrEmpty(_nextkey) && !"null".Equals(_nextkey)) {
                        temp_repeat_obj = m.get(_nextkey);
                    } else {
                        temp_repeat_obj = null;
                    }
                }
            }
        }

        /// <summary>
        /// 处理没有重复的形式。 存入数组
        /// </summary>
        /// <param name="opcode"></param>
        /// <param name="temp_object"></param>
        /// <param name="step"></param>
        /// <param name="m"></param>
        private  void dealNormalDanceNoRepeat(string opcode, JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int _id, bool isSkill=false) {
            // Logs every opcode it receives. With isSkill set, takeoff and landing blocks are
            // skipped, so a skill adds only the motions between them. gotoCoord goes to
            // dealCoordX, which calls a2b, and gotoCoordX goes to dealCoord, which calls flycurve.
            // Unknown opcodes, including the start block, add nothing.
            Debug.Log("opcode:"+ opcode);
            switch (opcode) {
                    case  "droneNormal_speed": dealSpeed(temp_object, step, m); break;
                    case  "droneNormal_coordinate": dealCoordinate(temp_object, step, m); break;
                    case  "droneNormal_takeOff":
                        if(!isSkill) dealTakeOff(temp_object, step, m, _id); break;
                    case  "droneNormal_landing": if(!isSkill)dealLand(temp_object, step, m, _id);  break;
                    case  "control_wait": dealWait(temp_object, step, m, _id); break;
                    case  "droneNormal_hovering": dealHovering(temp_object, step, m, _id); break;
                    case  "droneNormal_rotate": dealRotate(temp_object, step, m, _id); break;
                    case  "droneNormal_surround": dealSurround(temp_object, step, m, _id); break;
                    case  "droneNormal_move": dealMove(temp_object, step, m, _id); break;
                    case  "droneNormal_yaw": dealYaw(temp_object, step, m, _id); break;
                    case  "droneNormal_roll": dealRoll(temp_object, step, m, _id); break;
                    case  "droneNormal_bounce": dealBounce(temp_object, step, m, _id); break;
                    case  "droneNormal_gotoCoord": dealCoordX(temp_object, step, m, _id); break;
                    case  "droneNormal_gotoCoordX": dealCoord(temp_object, step, m, _id); break;
                    
                default:
                    break;
            }
        }

        /// <summary>
        /// SPEED is divided by 100 and kept between 0.1 and 1, e.g. 250 gives 1 and 5 gives 0.1. A
        /// parse failure is logged and leaves the builder's speed as it was. droneSpeed is not
        /// touched here; only the checks set it.
        /// </summary>
        private  void dealSpeed(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var speed_str   = getValueNew(temp_inputs, "SPEED", m);
            try {
                var speed_value = float.Parse(speed_str) / 100f;
                if (speed_value > 1f) {
                    speed_value = 1f;
                } else if (speed_value < 0.1f) {
                    speed_value = 0.1f;
                }

                step.setSpeed(speed_value);
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }


        /// <summary>
        /// X, Y and Z are each resolved through getValueNew and divided by 100. If any of them
        /// fails to parse as an integer, the whole block is skipped after logging, with no motion
        /// and no LED call.
        /// </summary>
        private  void dealCoordX(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var x_str       = getValueNew(temp_inputs, "X", m);
            var y_str       = getValueNew(temp_inputs, "Y", m);
            var z_str       = getValueNew(temp_inputs, "Z", m);
            try {
                var x_value = int.Parse(x_str) / 100f;
                var y_value = int.Parse(y_str) / 100f;
                var z_value = int.Parse(z_str) / 100f;
                var value1  = step.a2b(x_value, y_value, z_value);
                if (ledColor != null) {
                    step.a2bWithLed(id, value1, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.a2bWithLed(id, value1, "3", 0, 0, 0);
                }
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Prices a gotoCoord block. X and Y are kept within 5 units of the tracked position while
        /// Z is not limited, and the straight-line distance is divided by droneSpeed and multiplied
        /// by 30. From (0, 0, 1) to X 300, Y 400, Z 100 at speed 1 the distance is 5, giving 150
        /// frames. The tracked position then becomes the limited target.
        /// </summary>
        private  int dealCoordXFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var x_str       = getValueNew(temp_inputs, "X", m);
            var y_str       = getValueNew(temp_inputs, "Y", m);
            var z_str       = getValueNew(temp_inputs, "Z", m);
            var frame       = 0;
            try {
                var x_value = int.Parse(x_str) / 100f;
                var y_value = int.Parse(y_str) / 100f;
                var z_value = int.Parse(z_str) / 100f;
                if (x_value - droneX > 5) {
                    x_value = droneX + 5;
                } else if (x_value - droneX < -5) {
                    x_value = droneX - 5;
                }

                if (y_value - droneY > 5) {
                    y_value = droneY + 5;
                } else if (y_value - droneY < -5) {
                    y_value = droneY - 5;
                }

                frame = (int) (Math.Sqrt(Math.Pow(x_value - droneX, 2) + Math.Pow(y_value - droneY, 2) + Math.Pow(z_value - droneZ, 2)) / droneSpeed * 30);
                droneX = x_value;
                droneY = y_value;
                droneZ = z_value;
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            return frame;
        }

        /// <summary>
        /// Also reads fields.DIRECTION[0] and passes it to flycurve with the scaled coordinates.
        /// That int.Parse runs before the try, so a missing field throws out of the method instead
        /// of being logged.
        /// </summary>
        private  void dealCoord(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var x_str       = getValueNew(temp_inputs, "X", m);
            var y_str       = getValueNew(temp_inputs, "Y", m);
            var z_str       = getValueNew(temp_inputs, "Z", m);
            var field       = temp_object.optJObject("fields");
            var a1          = int.Parse(getValue(field, "DIRECTION", 0));
            try {
                var x_value = int.Parse(x_str) / 100f;
                var y_value = int.Parse(y_str) / 100f;
                var z_value = int.Parse(z_str) / 100f;
                var value1  = step.flycurve(x_value, y_value, z_value, a1);
                if (ledColor != null) {
                    step.flycurvewithled(id, value1, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.flycurvewithled(id, value1, "3", 0, 0, 0);
                }
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Treats the horizontal distance as a diameter: l is half of it, capped at 2.5, and the
        /// frame count is the half-circle length pi * l divided by droneSpeed, times 30, rounded
        /// up. Moving 3 units horizontally at speed 1 gives l 1.5 and ceil(141.37) = 142 frames. Z
        /// does not enter the count, but it is still stored.
        /// </summary>
        private  int dealCoordFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var x_str       = getValueNew(temp_inputs, "X", m);
            var y_str       = getValueNew(temp_inputs, "Y", m);
            var z_str       = getValueNew(temp_inputs, "Z", m);
            var frame       = 0d;
            try {
                var x_value = int.Parse(x_str) / 100f;
                var y_value = int.Parse(y_str) / 100f;
                var z_value = int.Parse(z_str) / 100f;
                var l       = Math.Sqrt(Math.Pow(x_value - droneX, 2) + Math.Pow(y_value - droneY, 2)) / 2d;
                if (l > 2.5d) {
                    l = 2.5d;
                }

                frame  = Math.Ceiling((Math.PI * l) / droneSpeed * 30);
                droneX = x_value;
                droneY = y_value;
                droneZ = z_value;
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            return (int) frame;
        }

        /// <summary>
        /// The height is an integer divided by 100 and is used only from 0.2 to 2 inclusive, e.g.
        /// 150 gives 1.5. Anything else, including a parse failure that leaves 0, adds nothing. The
        /// LED call is made only when jump returns a positive value.
        /// </summary>
        private void dealBounce(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var height      = getValueNew(temp_inputs, "Height", m);
            var height_f    = 0f;
            try {
                height_f = int.Parse(height) / 100f;
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            if (height_f >= 0.2 && height_f <= 2) {
                var temp_i = step.jump(height_f);
                if (temp_i > 0) {
                    if (ledColor != null) {
                        step.jumpWithLed(id, temp_i, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                    } else {
                        step.jumpWithLed(id, temp_i, "3", 0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Heights up to 0.25 are raised to exactly 0.25 by h + (0.05 - (h - 0.2)), so 0.2 becomes
        /// 0.25; higher heights are used as they are. The cost is that height divided by
        /// BOUNCESPEED, doubled for up and down, so 1.5 gives 150 * 2 = 300. When the tracked
        /// height plus the bounce would pass maxHeight (8 on drone type 3, else 30), the remaining
        /// room is priced instead.
        /// </summary>
        private int dealBounceFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var height      = getValueNew(temp_inputs, "Height", m);
            var maxHeight = UserUtils.getDroneType() == 3 ? 8 : 30;
            var height_f    = 0f;
            var s = 0;
            try {
                height_f = int.Parse(height) / 100f;
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            double cishu  = BOUNCESPEED;
            var    height_ = height_f > 0.25f ? height_f : height_f + (0.05f - (height_f - 0.2f));
            if (height_f >= 0.2 && height_f <= 2) {
                if (droneZ + height_ > maxHeight) {
                    s = (int) ((maxHeight - droneZ) / cishu);
                    droneZ += maxHeight;
                } else {
                    s = (int) (height_ / cishu);
                    droneZ += height_;
                }
            }
            return s*2;
        }

        /// <summary>
        /// Direction 0 to 3 picks a front, back, left or right tumble. The LED call is made for any
        /// direction, including values that matched no case and added no tumble.
        /// </summary>
        private void dealRoll(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var field       = temp_object.optJObject("fields");
            var direction   = int.Parse(getValue(field, "DIRECTION", 0));
            switch (direction) {
                case 0:
                    step.front_tumble();
                    break;
                case 1:
                    step.back_tumble();
                    break;
                case 2:
                    step.left_tumble();
                    break;
                case 3:
                    step.right_tumble();
                    break;
            }

            if (ledColor != null) {
                step.tumbleWithLed(id, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
            } else {
                step.tumbleWithLed(id, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// DEGREE is parsed as a float and used unscaled. A zero, negative or unparsable angle adds
        /// nothing. Direction 0 turns left and any other value right.
        /// </summary>
        private  void dealYaw(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var degree_str  = getValueNew(temp_inputs, "DEGREE", m);
            var field       = temp_object.optJObject("fields");
            var direction   = int.Parse(getValue(field, "DIRECTION", 0));
            var degree_f    = 0f;
            try {
                degree_f = float.Parse(degree_str);
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            if (degree_f > 0) {
                var i = 0;
                if (direction == 0) {
                    i = step.turnLeft(degree_f);
                } else {
                    i = step.turnRight(degree_f);
                }

                if (ledColor != null) {
                    step.turnWithLed(id, i, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.turnWithLed(id, i, "3", 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// One frame per degree, truncated, so 90.5 gives 90 and a parse failure gives 0; the
        /// direction is not read.
        /// </summary>
        private int dealYawFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var degree_str  = getValueNew(temp_inputs, "DEGREE", m);
            var degree_f    = 0f;
            try {
                degree_f = float.Parse(degree_str);
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            return (int) (degree_f);
        }

        /// <summary>
        /// STEP is parsed as a float here, so fractional input is accepted, then divided by 100.
        /// Unlike the dance move, a zero or failed step adds no motion and no LED call, and so does
        /// a direction outside 0 to 5, because i stays 0.
        /// </summary>
        private void dealMove(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var step_str    = getValueNew(temp_inputs, "STEP", m);
            var field       = temp_object.optJObject("fields");
            var direction   = int.Parse(getValue(field, "DIRECTION", 0));
            var step_f      = 0f;
            try {
                step_f = float.Parse(step_str) / 100f;
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            var i = 0;
            if (step_f > 0) {
                switch (direction) {
                    case 0:
                        i = step.move_up(step_f);
                        break;
                    case 1:
                        i = step.move_down(step_f);
                        break;
                    case 2:
                        i = step.move_front(step_f);
                        break;
                    case 3:
                        i = step.move_back(step_f);
                        break;
                    case 4:
                        i = step.move_left(step_f);
                        break;
                    case 5:
                        i = step.move_right(step_f);
                        break;
                }
            }

            if (i > 0) {
                if (ledColor != null) {
                    step.moveWithLed(id, i, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.moveWithLed(id, i, "3", 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Costs 30 frames per scaled unit, truncated. Vertical moves keep the tracked Z between 1
        /// and maxHeight and shrink the count to match: at Z 7.5 on drone type 3, moving up 2 gives
        /// (8 - 7.5) * 30 = 15 frames and Z 8. Front decreases Y and back increases it, left and
        /// right change X, and none of these is limited.
        /// </summary>
        private int dealMoveFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var step_str    = getValueNew(temp_inputs, "STEP", m);
            var field       = temp_object.optJObject("fields");
            var direction   = int.Parse(getValue(field, "DIRECTION", 0));
            var step_f      = 0f;
            try {
                step_f = float.Parse(step_str) / 100f;
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            var maxHeight = UserUtils.getDroneType() == 3 ? 8 : 30;
            var i = 0;
            if (step_f > 0) {
                i = (int) (step_f * 30f);
                switch (direction) {
                    case 0:
                        if (droneZ + step_f > maxHeight) {
                            i = (int)((maxHeight - droneZ) * 30f);
                            droneZ = maxHeight;
                        } else {
                            droneZ += step_f;
                        }
                        break;
                    case 1:
                        // Moving down is floored at height 1: from Z 1.5 a step of 1 costs (1.5 -
                        // 1) * 30 = 15 frames and leaves Z at 1.
                        if (droneZ - step_f < 1) {
                            i = (int) ((droneZ - 1) * 30f);
                            droneZ = 1;

                        } else {
                            droneZ -= step_f;

                        }
                        break;
                    case 2:
                        droneY -= step_f;
                        break;
                    case 3:
                        droneY += step_f;
                        break;
                    case 4:
                        droneX -= step_f;
                        break;
                    case 5:
                        droneX += step_f;
                        break;
                }
            }

            return i;
        }


        /// <summary>
        /// DIRECTION is converted to float for encircle, and RADIUS is a float divided by 100. Any
        /// parse failure, a missing DIRECTION field included, is caught here and the block adds
        /// nothing.
        /// </summary>
        private void dealSurround(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs  = temp_object.optJObject("inputs");
            var ledColor     = getColor(temp_inputs, m);
            var radius_str   = getValueNew(temp_inputs, "RADIUS", m);
            var temp_fields  = temp_object.optJObject("fields");
            var radius_float = 0f;
            try {
                float direction = int.Parse(getValue(temp_fields, "DIRECTION", 0));
                radius_float = float.Parse(radius_str) / 100f;
                if (radius_float > 0f) {
                    var i = step.encircle(radius_float, direction);
                    if (ledColor != null) {
                        step.encircleWithLed(id, i, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                    } else {
                        step.encircleWithLed(id, i, "3", 0, 0, 0);
                    }
                }
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// total / k is 2 pi r over (pi / 3) r, which is 6 for any positive radius in exact
        /// arithmetic, so the cost is about 180 frames whatever the radius; Math.Ceiling applies to
        /// the floating result. A zero, negative or unparsable radius gives 0.
        /// </summary>
        private int dealSurroundFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs  = temp_object.optJObject("inputs");
            var radius_str   = getValueNew(temp_inputs, "RADIUS", m);
            var radius_float = 0f;
            var retult       = 0;
            try {
                radius_float = float.Parse(radius_str) / 100f;
                if (radius_float > 0f) {
                    var total = 2 * Math.PI * radius_float;
                    var k     = (Math.PI / 3) * radius_float;
                    retult = (int) Math.Ceiling(total / k * 30);
                }
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            return retult;
        }


        /// <summary>
        /// COIL must parse to a positive integer. The rotation is recorded with turnWithLed, the
        /// same LED call that yaw uses.
        /// </summary>
        private void dealRotate(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var coil_i      = 0;
            try {
                coil_i = int.Parse(getValueNew(temp_inputs, "COIL", m));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            var temp_fields = temp_object.optJObject("fields");
            // This parse runs outside the try, so a missing DIRECTION field throws out of the
            // method even after a COIL failure has been logged.
            float direction = int.Parse(getValue(temp_fields, "DIRECTION", 0));
            if (coil_i > 0) {
                var i = step.selfRotate(coil_i, direction);
                if (ledColor != null) {
                    step.turnWithLed(id, i, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.turnWithLed(id, i, "3", 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// 360 frames per coil, e.g. 3 coils give 1080; the direction is not read.
        /// </summary>
        private int dealRotateFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var coil_i      = 0;
            try {
                coil_i = int.Parse(getValueNew(temp_inputs, "COIL", m));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            var   result = 0;
            if (coil_i > 0) {
                result = coil_i * 360;
            }

            return result;
        }


        /// <summary>
        /// Unlike dealDanceHovering there is no 600 cap: any positive DURATION reached through
        /// getValueNew goes to waitSec as parsed.
        /// </summary>
        private void dealHovering(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var s           = 0;
            try {
                s = int.Parse(getValueNew(temp_inputs, "DURATION", m));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            if (s > 0) {
                var temp_i = step.waitSec(s);
                if (ledColor != null) {
                    step.waitSecWithLed(id, temp_i, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
                } else {
                    step.waitSecWithLed(id, temp_i, "3", 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// 30 frames per unit of DURATION with no cap; a zero, negative or unparsable value costs
        /// nothing.
        /// </summary>
        private  int dealHoveringFrame(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            var s           = 0;
            try {
                s = int.Parse(getValueNew(temp_inputs, "DURATION", m));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            var temp_i = 0;
            if (s > 0) {
                temp_i = s * 30;
            }

            return temp_i;
        }

        /// <summary>
        /// Reads a literal DURATION from inputs.DURATION[1][1] like dealDanceWait, with no cap and
        /// no LED input, so the step always gets mode "3" with black.
        /// </summary>
        private void dealWait(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var s           = 0;
            try {
                s = int.Parse(getValue(temp_inputs, "DURATION", 1));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            if (s > 0) {
                var temp_i = step.waitSec(s);
                step.waitSecWithLed(id, temp_i, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// Same literal and 30-frames-per-unit pricing as dealWait; the checks add this cost for
        /// control_wait without adding a position code.
        /// </summary>
        private int dealWaitFrame(JObject temp_object) {
            var temp_inputs = temp_object.optJObject("inputs");
            var s           = 0;
            try {
                s = int.Parse(getValue(temp_inputs, "DURATION", 1));
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }

            var temp_i = 0;
            if (s > 0) {
                temp_i = 30 * s;
            }

            return temp_i;
        }

        /// <summary>
        /// landing takes no arguments here; its return value is passed to landingWithLed along with
        /// the id and the colour.
        /// </summary>
        private void dealLand(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            var temp_i      = step.landing();
            if (ledColor != null) {
                step.landingWithLed(id, temp_i, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
            } else {
                step.landingWithLed(id, temp_i, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// The return value of take_off is not used; takeOffWithLed receives only the id and the
        /// colour.
        /// </summary>
        private   void dealTakeOff(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m, int _id) {
            var temp_inputs = temp_object.optJObject("inputs");
            var ledColor    = getColor(temp_inputs, m);
            step.take_off();
            if (ledColor != null) {
                step.takeOffWithLed(_id, ledColor.mode, ledColor.r, ledColor.g, ledColor.b);
            } else {
                step.takeOffWithLed(_id, "3", 0, 0, 0);
            }
        }

        /// <summary>
        /// Reads two kinds of LED block; any other opcode returns null, and callers then use mode
        /// "3" with black. Both kinds take the mode from fields.MODEL[0], which may be null.
        /// </summary>
        private RGBColor dealColor(JObject led_object, Dictionary<string, JObject> m) {
            RGBColor colorStr = null;
            var      led_opcode = led_object.optString("opcode");
            var      colorValue = (string) null;
            var      model      = (string) null;
            if ("droneNormal_setLedColor".Equals(led_opcode) || "droneDance_setLedColor".Equals(led_opcode)) {
                var led_temp_inputs = led_object.optJObject("inputs");
                if (led_temp_inputs != null) {
                    var jarray = led_temp_inputs.optJArray("COLOR");
                    // The colour string sits at inputs.COLOR[1][1]; each array is length-checked
                    // before it is read.
                    if (jarray != null && jarray.Length() > 1) {
                        var jarray2 = jarray.optJSONArray(1);
                        if (jarray2 != null && jarray2.Length() > 1) {
                            colorValue = jarray2.optString(1);
                        }
                    }
                }

                var led_temp_fields = led_object.optJObject("fields");
                if (led_temp_fields != null) {
                    var jarray = led_temp_fields.optJArray("MODEL");
                    if (jarray != null && jarray.Length() > 0) {
                        model = jarray.optString(0);
                    }
                }

                var tempColor1 = new UnityEngine.Color();
                // The boolean result is not checked, so an RGBColor is built even when the string
                // does not parse. Each 0 to 1 channel is scaled by 255 and truncated, e.g.
                // "#FF0000" gives 255, 0, 0.
                ColorUtility.TryParseHtmlString(colorValue, out tempColor1);
                colorStr      = new RGBColor();
                colorStr.mode = model;
                colorStr.r    = (int) (tempColor1.r * 0xff);
                colorStr.g    = (int) (tempColor1.g * 0xff);
                colorStr.b    = (int) (tempColor1.b * 0xff);
            } else if ("droneNormal_setLedColorX".Equals(led_opcode) || "droneDance_setLedColorX".Equals(led_opcode)) {
                var led_temp_inputs = led_object.optJObject("inputs");
                var led_field       = led_object.optJObject("fields");

                if (led_field != null) {
                    var jarray = led_field.optJArray("MODEL");
                    if (jarray != null && jarray.Length() > 0) {
                        model = jarray.optString(0);
                    }
                }

                try {
                    var r_1 = int.Parse(getValueNew(led_temp_inputs, "r", m));
                    var g_1 = int.Parse(getValueNew(led_temp_inputs, "g", m));
                    var b_1 = int.Parse(getValueNew(led_temp_inputs, "b", m));
                    colorStr      = new RGBColor();
                    colorStr.mode = model;
                    colorStr.r    = r_1;
                    colorStr.g    = g_1;
                    colorStr.b    = b_1;
                } catch (Exception e) {
                    Debug.LogError(e.Message);
                }
            }

            return colorStr;
        }

        /// <summary>
        /// X and Y go to setInitPosition as raw integers, not divided by 100, with Z 0.
        /// dealCoordinatePosition in the checks stores the same inputs divided by 100.
        /// </summary>
        private void dealCoordinate(JObject temp_object, DanceGeneratedUtils step, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            if (temp_inputs != null) {
                var x_str = getValueNew(temp_inputs, "X", m);
                var y_str = getValueNew(temp_inputs, "Y", m);
                try {
                    var x_value = int.Parse(x_str);
                    var y_value = int.Parse(y_str);
                    step.setInitPosition(x_value, y_value, 0d);
                } catch (Exception e) {
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Updates only the tracked X and Y that the goto frame helpers start from; Z keeps its
        /// value.
        /// </summary>
        private void dealCoordinatePosition(JObject temp_object, Dictionary<string, JObject> m) {
            var temp_inputs = temp_object.optJObject("inputs");
            if (temp_inputs != null) {
                var x_str = getValueNew(temp_inputs, "X", m);
                var y_str = getValueNew(temp_inputs, "Y", m);
                try {
                    var x_value = int.Parse(x_str);
                    var y_value = int.Parse(y_str);
                    droneX = x_value / 100f;
                    droneY = y_value / 100f;
                } catch (Exception e) {
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Looks up the block a key names and returns its NUM field text. The result is an empty
        /// string when the block is missing and null when the block has no NUM field, and int.Parse
        /// and float.Parse throw on both, which the callers' try blocks catch.
        /// </summary>
        public string getValueByKey(string key, Dictionary<string, JObject> m) {
            var obj   = m.get(key);
            var value = "";
            if (obj != null) {
                value = dealValue(obj);
            }

            return value;
        }

        /// <summary>
        /// Returns fields.NUM[0] of the block whatever its opcode, or null when there is no such
        /// field.
        /// </summary>
        private string dealValue(JObject value_object) {
            var result = (string) null;
            var value_opcode = value_object.optString("opcode");
            var field_object = value_object.optJObject("fields");
            if (field_object != null) {
                var jarray = field_object.optJArray("NUM");
                if (jarray != null && jarray.Length() > 0) {
                    result = jarray.optString(0);
                }
            }

            return result;
        }

        /// <summary>
        /// Item 1 of the LED input names the colour block; that key is looked up in the map and the
        /// block is decoded by dealColor. A null input, a short array, an empty key or an unknown
        /// key gives null.
        /// </summary>
        public RGBColor getColor(JObject input_object, Dictionary<string, JObject> m) {
            RGBColor color = null;
            if (input_object != null) {
                var jarray = input_object.optJArray("LED");
                var key    = (string) null;
                if (jarray != null && jarray.Length() > 1) {
                    key = jarray[1].ToString();
                }

                if (!string.IsNullOrEmpty(key)) {
                    var obj = m.get(key);
                    if (obj != null) {
                        color = dealColor(obj, m);
                    }
                }
            }

            return color;
        }


        /// <summary>
        /// Reads a literal from a nested input array. Index 1 returns input[key][1][1], so [1, [4,
        /// "10"]] gives "10"; index 0 returns input[key][0], so ["2", null] gives "2". Any other
        /// index, a missing key or a short array returns null.
        /// </summary>
        public string getValue(JObject input_object, string key, int index) {
            var result = (string) null;
            if (input_object != null) {
                var jarray = input_object.optJArray(key);
                if (index == 1) {
                    if (jarray != null && jarray.Length() > index) {
                        var jarray2 = jarray.optJSONArray(index);
                        if (jarray2 != null && jarray2.Length() > index) {
                            result = jarray2.optString(index);
                        }
                    }
                } else if (index == 0) {
                    if (jarray != null && jarray.Length() > index) {
                        result = jarray.optString(index);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike getValue, this treats input[key][1] as the key of another block and returns that
        /// block's NUM text through getValueByKey, so ["1", "abc"] reads the NUM field of block
        /// abc.
        /// </summary>
        public string getValueNew(JObject input_object, string key, Dictionary<string, JObject> m) {
            var result = (string) null;
            if (input_object != null) {
                var jarray = input_object.optJArray(key);
                if (jarray != null && jarray.Length() > 1) {
                    result = jarray.optString(1);
                }
            }

            return getValueByKey(result, m);
        }

        /// <summary>
        /// Checks each non-stage target in order: totalFrame is reset, unitDanceConditions walks
        /// the target, and the longest frame count seen so far is kept with its target's name. The
        /// first target whose code is not 1 ends the scan, returning that target's name and code.
        /// Otherwise the result has code 1, an empty name and the longest duration.
        /// </summary>
        public ResultCondition checkCreateConditions(JArray targets_arry) {
            var max_time = 0L;
            var name     = "";
            for (var index = 0; index < targets_arry.Length(); index++) {
                totalFrame = 0;
                var item = targets_arry.optJSONObject(index);
                if (!item.optBoolean("isStage")) {
                    var result = unitDanceConditions(item);
                    // The longest duration is updated before the failure test, so a failing target
                    // can still be the one reported as longest.
                    if (totalFrame > max_time) {
                        max_time = totalFrame;
                        name     = item.optString("name");
                    }

                    if (result != 1) {
                        return new ResultCondition(item.optString("name"), result, max_time, name);
                    }
                }
            }

            return new ResultCondition("", 1, max_time, name);
        }

        /// <summary>
        /// Walks one target like generateDance, collecting one position code per block (1
        /// coordinate, 2 takeoff, 3 other motion, 4 landing) and adding frame costs to totalFrame.
        /// Returns 2 without the start opcode; 4, 5 or 6 when no coordinate, takeoff or landing was
        /// seen; 10 unless the only landing is last; 8 unless the only coordinate is first; 9
        /// unless the only takeoff is second; otherwise 1. So [1, 2, 3, 3, 4] passes and [2, 1, 3,
        /// 4] gives 8.
        /// </summary>
        private int unitDanceConditions(JObject itemObject) {
            JObject blocksObj = itemObject.optJObject("blocks");
            if (blocksObj == null || !blocksObj.ToString().Contains("event_whenflagclicked")) {
                return 2;
            }

            var block         = blocksObj.Properties().GetEnumerator();
            var nameBlocksMap = new Dictionary<string, JObject>();
            var firstBlockId  = (string) null;
            while (block.MoveNext()) {
                var _key        = block.Current.Name;
                var _blockValue = (JObject) blocksObj.optJObject(_key);
                nameBlocksMap.put(_key, _blockValue);
                var opcode = _blockValue.optString("opcode");
                if ("event_whenflagclicked".Equals(opcode)) {
                    firstBlockId = _key;
                }
            }

            var currentPositions = new List<int>();
            if (!string.IsNullOrEmpty(firstBlockId)) {
                var firstObj = nameBlocksMap.get(firstBlockId);

                while (firstObj != null) {
                    var curOpcode = firstObj.optString("opcode");
                    var nextKey   = firstObj.optString("next");
                    if (!string.IsNullOrEmpty(curOpcode) && !"null".Equals(curOpcode)) {
                        if ("control_repeat".Equals(curOpcode)) {
                            dealRepeatConditions(firstObj, currentPositions, nameBlocksMap);
                        } else {
                            dealNoRepeatConditions(curOpcode, currentPositions, firstObj, nameBlocksMap);
                        }
                    }

                    if (!string.IsNullOrEmpty(nextKey) && !"null".Equals(nextKey)) {
                        firstObj = nameBlocksMap.get(nextKey);
                    } else {
                        firstObj = null;
                    }
                }
            }

            // Requiring a 1, a 2 and a 4 also means the list holds at least three entries, so the
            // index reads below stay in range.
            if (!currentPositions.Contains(1)) {
                return 4;
            }

            if (!currentPositions.Contains(2)) {
                return 5;
            }

            if (!currentPositions.Contains(4)) {
                return 6;
            }

            // IndexOf finds the first 4, so a landing anywhere before the last position fails even
            // if the list also ends with one.
            if (currentPositions[currentPositions.Count - 1] != 4 || currentPositions.IndexOf(4) != currentPositions.Count - 1) {
                return 10;
            }

            if (currentPositions[0] != 1 || currentPositions.LastIndexOf(1) != 0) {
                return 8;
            }

            // Takeoff must come straight after the coordinate; a wait adds no code and may sit
            // between them.
            if (currentPositions[1] != 2 || currentPositions.LastIndexOf(2) != 1) {
                return 9;
            }

            return 1;
        }

        /// <summary>
        /// Expands repeats up to 100 passes like the builders, so a block inside the body adds its
        /// code and its frames once per pass. A takeoff or landing inside a repeat of 2 or more
        /// therefore appears more than once and fails the order checks with 9 or 10.
        /// </summary>
        private void dealRepeatConditions(JObject repeat_object, List<int> positionOpcode, Dictionary<string, JObject> m) {
            var temp_inputs = repeat_object.optJObject("inputs");
            int i = 0;
            var sub_key = (string) null;
            if (temp_inputs != null) {
                try {
                    i = int.Parse(getValue(temp_inputs, "TIMES", 1));
                    if (temp_inputs.optJArray("SUBSTACK") != null) {
                        sub_key = temp_inputs.optJArray("SUBSTACK").optString(1);
                    }
                } catch (Exception e) {
                    Debug.LogError(e.Message);
                }
            }

            if (i <= 0 || sub_key == null) return;
            if (i > 100) {
                i = 100;
            }

            for (int _i = 0; _i < i; _i++) {
                var temp_repeat_obj = m.get(sub_key);
                while (temp_repeat_obj != null) {
                    var _opcode  = temp_repeat_obj.optString("opcode");
                    var _nextkey = temp_repeat_obj.optString("next");
                    if (!string.IsNullOrEmpty(_opcode) && !"null".Equals(_opcode)) {
                        if ("control_repeat".Equals(_opcode)) {
                            dealRepeatConditions(temp_repeat_obj, positionOpcode, m);
                        } else {
                            dealNoRepeatConditions(_opcode, positionOpcode, temp_repeat_obj, m);
                        }
                    }

                    if (!string.IsNullOrEmpty(_nextkey) && !"null".Equals(_nextkey)) {
                        temp_repeat_obj = m.get(_nextkey);
                    } else {
                        temp_repeat_obj = null;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a position code and a frame cost for each free-mode opcode and updates the tracked
        /// position and speed that later frame helpers read. Speed blocks add no code and only set
        /// droneSpeed, kept between 0.1 and 1 as in dealSpeed, with parse errors ignored. The start
        /// block and unknown opcodes add nothing.
        /// </summary>
        private void dealNoRepeatConditions(string opcode, List<int> positionOpcode, JObject temp_object, Dictionary<string, JObject> m) {
            if (opcode != null) {
                switch (opcode) {
                    case "event_whenflagclicked":
                        break;
                    //速度
                    case "droneNormal_speed":
                        var temp_speed_inputs = temp_object.optJObject("inputs");
                        var speed_str         = getValueNew(temp_speed_inputs, "SPEED", m);
                        try {
                            var speed_value = float.Parse(speed_str) / 100f;
                            if (speed_value > 1f) {
                                speed_value = 1f;
                            } else if (speed_value < 0.1f) {
                                speed_value = 0.1f;
                            }

                            droneSpeed = speed_value;
                        } catch (Exception) {
                        }

                        break;
                    //等待
                    case "control_wait":
                        // Waits add frames but no position code, so they may appear anywhere in
                        // the order.
                        totalFrame += dealWaitFrame(temp_object);
                        break;
                    //定位
                    case "droneNormal_coordinate":
                        //如果上一次也是定位，则忽略，只取最后一个定位
                        if (positionOpcode.Count != 0 && positionOpcode[positionOpcode.Count - 1] == 1) {
                            break;
                        }

                        // Only the first coordinate in a run of consecutive ones is recorded and
                        // updates droneX and droneY, because later ones break before reaching this
                        // line.
                        positionOpcode.Add(1);
                        dealCoordinatePosition(temp_object, m);
                        break;
                    //起飞
                    case "droneNormal_takeOff":
                        positionOpcode.Add(2);
                        // Takeoff costs a fixed 45 frames.
                        totalFrame += 30 * 1 + 15;
                        // 起飞后默认高度为1米
                        droneZ = 1;
                        break;
                    //降落
                    case "droneNormal_landing":
                        positionOpcode.Add(4);

                        // Landing is priced from the tracked height truncated to whole units: 30
                        // frames per unit above 1 plus 45, so droneZ 3.7 gives (3 - 1) * 30 + 45 =
                        // 105. droneZ is not reset afterwards.
                        totalFrame += ((long) droneZ - 1) * 30 + 45;

                        break;
                    //悬停
                    case "droneNormal_hovering":
                        positionOpcode.Add(3);
                        totalFrame += dealHoveringFrame(temp_object, m);
                        break;
                    //旋转
                    case "droneNormal_rotate":
                        positionOpcode.Add(3);
                        totalFrame += dealRotateFrame(temp_object, m);
                        break;
                    //环绕
                    case "droneNormal_surround":
                        positionOpcode.Add(3);
                        totalFrame += dealSurroundFrame(temp_object, m);
                        break;
                    //移动
                    case "droneNormal_move":
                        positionOpcode.Add(3);
                        totalFrame += dealMoveFrame(temp_object, m);
                        break;
                    //偏移
                    case "droneNormal_yaw":
                        positionOpcode.Add(3);
                        totalFrame += dealYawFrame(temp_object, m);
                        break;
                    //翻滚
                    case "droneNormal_roll":
                        // A roll costs a fixed 90 frames in any direction.
                        totalFrame += 30 * 3;
                        positionOpcode.Add(3);
                        break;
                    //上下跳
                    case "droneNormal_bounce":
                        totalFrame += dealBounceFrame(temp_object, m);
                        positionOpcode.Add(3);
                        break;
                    //坐标飞行
                    case "droneNormal_gotoCoord":
                        // gotoCoord is priced as a straight line and gotoCoordX as a half circle;
                        // each helper then moves the tracked position to its target.
                        totalFrame += dealCoordXFrame(temp_object, m);
                        positionOpcode.Add(3);
                        break;
                    case "droneNormal_gotoCoordX":
                        totalFrame += dealCoordFrame(temp_object, m);
                        positionOpcode.Add(3);
                        break;
                }
            }
        }

        /// <summary>
        /// 多机编队检查编程
        /// </summary>
        /// <param name="targets_arry"></param>
        /// <returns></returns>
        public ResultCondition checkGroupCreateConditions(JArray targets_arry) {
            // Only stage targets are checked, the opposite of checkCreateConditions. totalFrame is
            // reset per stage target, and the returned total is the one for the failing target or
            // for the last stage checked. If no target is a stage, totalFrame is not reset and the
            // result carries whatever earlier calls left in it.
            for (var index = 0; index < targets_arry.Length(); index++) {
                var item = targets_arry.optJSONObject(index);
                if (item.optBoolean("isStage")) {
                    totalFrame = 0;
                    var result = groupDanceConditions(item);
                    if (result != 1) {
                        return new ResultCondition(item.optString("name"), result, totalFrame);
                    }
                }
            }

            return new ResultCondition("", 1, totalFrame);
        }

        /// <summary>
        /// Walks the stage's blocks with the same next-key loop as genrateAllDance, collecting
        /// codes 1 takeoff, 2 other motion and 3 landing. Returns 2 without the start opcode, 3
        /// with no takeoff, 4 with no landing, 6 unless the only landing is last, 5 unless the only
        /// takeoff is first, otherwise 1. So [1, 2, 2, 3] passes and [1, 3, 2, 3] gives 6.
        /// </summary>
        private int groupDanceConditions(JObject itemObject) {
            JObject blocksObj = itemObject.optJObject("blocks");
            if (blocksObj == null || !blocksObj.ToString().Contains("event_whenflagclicked")) {
                return 2;
            }

            var block         = blocksObj.Properties().GetEnumerator();
            var nameBlocksMap = new Dictionary<string, JObject>();
            var firstBlockId  = (string) null;
            while (block.MoveNext()) {
                var _key        = block.Current.Name;
                var _blockValue = blocksObj.optJObject(_key);
                nameBlocksMap.put(_key, _blockValue);
                var opcode = _blockValue.optString("opcode");
                if ("event_whenflagclicked".Equals(opcode)) {
                    firstBlockId = _key;
                }
            }

            var currentPositions = new List<int>();
            if (!string.IsNullOrEmpty(firstBlockId)) {
                // Neither currentShape nor danceDroneZ is reset before this walk, so the frame
                // helpers start from the values left by the previous build or check.
                var firstObj = nameBlocksMap.get(firstBlockId);
                while (firstObj != null && !string.IsNullOrEmpty(firstObj.optString("next"))) {
                    var curOpcode = firstObj.optString("opcode");
                    var nextKey   = firstObj.optString("next");
                    if (!string.IsNullOrEmpty(curOpcode) && !"null".Equals(curOpcode)) {
                        if ("control_repeat".Equals(curOpcode)) {
                            dealRepeatGroupConditions(firstObj, currentPositions, nameBlocksMap);
                        } else {
                            dealNoRepeatGroupConditions(curOpcode, currentPositions, firstObj, nameBlocksMap);
                        }
                    }

                    if (!string.IsNullOrEmpty(nextKey) && !"null".Equals(nextKey)) {
                        firstObj = nameBlocksMap.get(nextKey);
                    } else {
                        firstObj = null;
                    }
                }
            }

            if (!currentPositions.Contains(1)) {
                return 3;
            }

            if (!currentPositions.Contains(3)) {
                return 4;
            }

            // Requiring both a 1 and a 3 above keeps this index read and the one below in range.
            if (currentPositions[currentPositions.Count - 1] != 3 || currentPositions.IndexOf(3) != currentPositions.Count - 1) {
                return 6;
            }

            if (currentPositions[0] != 1 || currentPositions.LastIndexOf(1) != 0) {
                return 5;
            }


            return 1;
        }

        /// <summary>
        /// Same repeat expansion, 100-pass cap and next-key loop condition as dealDanceRepeat,
        /// adding codes and frames once per pass instead of building steps.
        /// </summary>
        private void dealRepeatGroupConditions(JObject repeat_object, List<int> positionOpcode, Dictionary<string, JObject> m) {
            var temp_inputs = repeat_object.optJObject("inputs");
            int i = 0;
            var sub_key = (string) null;
            if (temp_inputs != null) {
                try {
                    i = int.Parse(getValue(temp_inputs, "TIMES", 1));
                    if (temp_inputs.optJArray("SUBSTACK") != null) {
                        sub_key = temp_inputs.optJArray("SUBSTACK").optString(1);
                    }
                } catch (Exception e) {
                    Debug.LogError(e.Message);
                }
            }

            if (i <= 0 || sub_key == null) return;
            if (i > 100) {
                i = 100;
            }

            for (int _i = 0; _i < i; _i++) {
                var temp_repeat_obj = m.get(sub_key);
                while (temp_repeat_obj != null && !string.IsNullOrEmpty(temp_repeat_obj.optString("next"))) {
                    var _opcode  = temp_repeat_obj.optString("opcode");
                    var _nextkey = temp_repeat_obj.optString("next");
                    if (!string.IsNullOrEmpty(_opcode) && !"null".Equals(_opcode)) {
                        if ("control_repeat".Equals(_opcode)) {
                            dealRepeatGroupConditions(temp_repeat_obj, positionOpcode, m);
                        } else {
                            dealNoRepeatGroupConditions(_opcode, positionOpcode, temp_repeat_obj, m);
                        }
                    }

                    if (!string.IsNullOrEmpty(_nextkey) && !"null".Equals(_nextkey)) {
                        temp_repeat_obj = m.get(_nextkey);
                    } else {
                        temp_repeat_obj = null;
                    }
                }
            }
        }

        /// <summary>
        /// Waits add frames but no code. Every other group opcode adds its code and the cost from
        /// the matching *Frame helper. Several of those helpers also change currentShape or
        /// danceDroneZ, so the checks must visit blocks in the same order as the builder for the
        /// costs to follow the shapes the builder would pass through.
        /// </summary>
        private void dealNoRepeatGroupConditions(string opcode, List<int> positionOpcode, JObject temp_object, Dictionary<string, JObject> m) {
            if (opcode != null) {
                switch (opcode) {
                    case "control_wait":
                        totalFrame += dealDanceWaitFrame(temp_object);
                        break;
                    //起飞
                    case "droneDance_groupTakeOff":
                        positionOpcode.Add(1);
                        // Sets the tracked dance height to 1 before any move or landing in the
                        // program is priced.
                        totalFrame += dealDanceTakeoffFrame();
                        break;

                    //降落
                    case "droneDance_groupLanding":
                        positionOpcode.Add(3);
                        // Landing also sets currentShape to ROW and zeroes danceDroneZ, so blocks
                        // after it are priced from the row formation at height 0.
                        totalFrame += dealDanceLandingFrame();
                        break;
                    //波动
                    case "droneDance_wave":
                        positionOpcode.Add(2);
                        totalFrame += dealDanceWaveFrame();
                        break;
                    //悬停
                    case "droneDance_groupHovering":
                        totalFrame += dealDanceHoveringFrame(temp_object, m);
                        positionOpcode.Add(2);
                        break;

                    //编队变换
                    case "droneDance_groupTransform":
                        totalFrame += dealDanceTakeOffTransformFrame(temp_object);
                        positionOpcode.Add(2);
                        break;
                    //旋转
                    case "droneDance_setDanceRotate":
                        positionOpcode.Add(2);
                        totalFrame += dealDanceRoteFrame();
                        break;
                    //翻转
                    case "droneDance_setFlyDrection":
                        positionOpcode.Add(2);
                        totalFrame += dealDanceFlyDrectionFrame(temp_object);

                        break;
                    //移动
                    case "droneDance_groupMove":
                        positionOpcode.Add(2);
                        totalFrame += dealDanceMoveFrame(temp_object, m);
                        break;
                }
            }
        }
    }
}
