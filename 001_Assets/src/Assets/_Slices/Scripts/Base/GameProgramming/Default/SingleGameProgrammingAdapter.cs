/*
 * Turns the block-programming page's function requests into drone actions and reports each block's
 * completion or result back to the page. In simulation it animates a drone transform with DOTween;
 * otherwise it sends MAVLink commands to the linked drone. OnUpdate takes one FunctionData per
 * frame, and UpdateCommands passes it through page-control, sensor, AI and per-class handlers.
 * Real-machine commands are kept in lists matched by cmd and token, so ack listeners can map
 * replies to blocks and queue results that the frame update sends. Flags set during a run let Land
 * schedule staggered cleanup calls when the run stops or the adapter shuts down.
 */
using com.zalbevia.f09.ai;
using com.zalbevia.f09.videocode;
using DG.Tweening;
using GameFramework.Event;
using GameFramework.Localization;
using LitJson;
using MAVLink;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityGameFramework.Runtime;
using Space=UnityEngine.Space;

namespace GameMain
{
    public class SingleGameProgrammingAdapter : ProgrammingAdapter
    {
        /// <summary>
        /// True until the first Playing event after a reset; only that first Playing event sends
        /// the 1001 message. Standby and Stopped set it back to true.
        /// </summary>
        private bool m_FirstPlay = true;
        /// <summary>
        /// Drone transform set by InitProgrammingAdapter. While it is null, OnUpdate leaves the
        /// function queue untouched and runs no commands.
        /// </summary>
        private Transform m_Drone = null;
        /// <summary>
        /// Laser line found among the drone's children, including inactive ones. The simulated
        /// emitter calls draw, pause and stop it.
        /// </summary>
        private LineRenderer m_LineRenderer = null;
        /// <summary>
        /// Light emission component on the drone. Simulated light blocks and pause/reset drive it.
        /// </summary>
        private EmissionComponent m_Emission = null;

        /// <summary>
        /// Delegates returned by AddMLMsgListener are kept so CreateOrDisposeAckListeners(false)
        /// can remove exactly the listeners it added.
        /// </summary>
        private UnityAction<MAVLinkMessage, EndPoint> m_QRRecogniteAck;
        private UnityAction<MAVLinkMessage, EndPoint> m_OnFormationAck;
        private UnityAction<MAVLinkMessage, EndPoint> m_OnPlaneAck;
        private UnityAction<MAVLinkMessage, EndPoint> m_OnPlaneExtendAck;
        private UnityAction<MAVLinkMessage, EndPoint> m_QROrMarkAck;
        private UnityAction<MAVLinkMessage, EndPoint> m_LineWalkingAck;
        private UnityAction<MAVLinkMessage, EndPoint> m_ColorRecognizeAck;

        /// <summary>
        /// Flight (formation) commands sent to the real drone, each paired with the block that
        /// produced it. OnFormationAck finds the entry by cmd and token to learn which block
        /// finished.
        /// </summary>
        private readonly List<FormationInfo> m_NormalFormationInfoList = new List<FormationInfo>();
        /// <summary>
        /// Formation commands whose ack reported result 240. They get a fresh token here, and
        /// RefreshAbnormalFormationInfoList resends them on a later frame.
        /// </summary>
        private readonly List<FormationInfo> m_AbnormalFormationInfoList = new List<FormationInfo>();
        /// <summary>
        /// Laser, camera and media plane commands paired with their blocks. OnPlaneAck and
        /// OnPlaneExtendAck match them on ack.
        /// </summary>
        private readonly List<MediaLaserInfo> m_MediaLaserInfoList = new List<MediaLaserInfo>();

        /// <summary>
        /// AI component fetched from the same GameObject. Pose and picture detection blocks run
        /// through it.
        /// </summary>
        private SingleProgramAI m_SingleProgramAI;

        /// <summary>
        /// Corners of the last detected picture as x1, y1, x2, y2. GetTargetPosition reports them,
        /// and Land resets them to zero.
        /// </summary>
        private readonly int[] m_IdentifyPicturePosition = new int[4];
        /// <summary>
        /// Last QR or mark result: x, y and z each multiplied by 100 and rounded, then an angle.
        /// GetQRAndDroneProperty reports it.
        /// </summary>
        private readonly float[] m_QROrMarkResult = new float[4];

        /// <summary>
        /// DOTween sequence holding the delayed real-drone setup or cleanup calls. Land kills it
        /// before building a new one, so cleanup never overlaps an older schedule.
        /// </summary>
        private Sequence m_CommandSequence;

        /// <summary>
        /// Tracks whether the drone's avoidance may differ from the AutoAvoidance setting. Land
        /// compares the two and restores the setting when they differ.
        /// </summary>
        private bool m_ModifyAvoidance;
        /// <summary>
        /// Set by any real-drone light command. Land then turns the LEDs off or restores the
        /// configured brightness.
        /// </summary>
        private bool m_ModifyFlightLight;
        /// <summary>
        /// Set when a multi-loop, single or frequency laser command is sent. It tells Land to send
        /// StopLaser.
        /// </summary>
        private bool m_MultiLoopLaser;
        /// <summary>
        /// True while a QRRecogniteDeal request is pending. OnQRRecognite clears it on a final
        /// status; otherwise Land sends a zero-duration recognition request.
        /// </summary>
        private bool m_QRRecognising;
        private Coroutine m_QRLandingCoroutine;
        /// <summary>
        /// Current step of the QR landing coroutine. Ack handlers advance it, and RunningQRLand
        /// reads it.
        /// </summary>
        private QRLandStatus m_QRLandStatus;
        /// <summary>
        /// Set by ack handlers when a QR landing step finishes. QRLanding consumes it on its next
        /// poll and acts on the new step.
        /// </summary>
        private bool m_QRLandStatusComplete;
        /// <summary>
        /// Obstacle flags read from the barrier bits of the last flight report. The report is
        /// re-read every frame in UpdateDifferentDirectionsBarriers.
        /// </summary>
        private bool m_DownBarrier;
        private bool m_RightBarrier;
        private bool m_LeftBarrier;
        private bool m_BackBarrier;
        private bool m_ForwardBarrier;
        private Coroutine m_ObstacleCoroutine;
        /// <summary>
        /// Latched recognition result. Pose, picture, QR and mark handlers set it, and
        /// GetIdentifyResult reads it and clears it.
        /// </summary>
        private bool m_IdentifyResult;
        /// <summary>
        /// Latched when another drone's laser hit is reported. HitByLaser returns it once and
        /// clears it.
        /// </summary>
        private bool m_HitByLaser;
        /// <summary>
        /// True while a recording command is active. LowMemoryWarning and Land end the recording
        /// when it is set.
        /// </summary>
        private bool m_VideoRecording;
        /// <summary>
        /// The flags from here to m_MarkRecognising record running drone-side features. Land sends
        /// the matching stop command for each one that is set.
        /// </summary>
        private bool m_QRCodeSwitchOn;
        private bool m_TrackingQR;
        private bool m_FlowLineWalking;
        private bool m_CameraLineWalking;
        private bool m_MarkRecognising;

        /// <summary>
        /// Block results ready to send to the page. Ack listeners enqueue them and
        /// UpdateScratchResultQueue sends at most one per frame. The concurrent queue lets
        /// callbacks enqueue while the frame update drains it.
        /// </summary>
        private ConcurrentQueue<FunctionReturnData> m_MsgListenerResultQueue = new ConcurrentQueue<FunctionReturnData>();
        /// <summary>
        /// Templates filled with ClassType, FuncType and sometimes EmbedId when an AI command is
        /// sent. The matching ack handler enqueues the template and resets it to default.
        /// </summary>
        private FunctionReturnData m_LineWalkingReturnData;
        private FunctionReturnData m_ColorRecognizeReturnData;
        private FunctionReturnData m_MarkFunctionReturnData;
        private FunctionReturnData m_QRFunctionReturnData;
        private FunctionReturnData m_QRRecogniteReturnData;
        /// <summary>
        /// Results from the pose and picture AI callbacks. They are kept apart from the MAVLink
        /// results and also drained one per frame.
        /// </summary>
        private ConcurrentQueue<FunctionReturnData> m_PoseAndPictureResultQueue = new ConcurrentQueue<FunctionReturnData>();

        private void InitializeAI()
        {

        }

        public override void Initialize()
        {
            // Base initialisation runs before this adapter subscribes to the run-button event and
            // registers its MAVLink listeners.
            base.Initialize();

            GameEntry.Event.Subscribe(RunningSingleButtonClickEventArgs.EventId, OnRunningSingleButtonClick);

            InitializeReadMachine();
        }

        public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // The loading timeout is checked every frame, before any command runs.
            CloseLoadingFormWhenTimeout();

            // Real-machine housekeeping runs every frame, even in simulation. It sends queued
            // results, watches memory, refreshes obstacle bits and resends abnormal commands.
            UpdateInRealMachine(elapseSeconds, realElapseSeconds);

            // Only one FunctionData is consumed per frame, so a burst of page requests is
            // processed over consecutive frames.
            if (m_FunctionDataQueue.Count <= 0 || m_Drone == null)
            {
                return;
            }

            UpdateCommands(m_Drone);
        }

        public override void Shutdown()
        {
            // Teardown order: unsubscribe, clear the shared simulation state, stop tweens, laser
            // and lights, then let ShutdownReadMachine land and restore the real drone.
            base.Shutdown();

            GameEntry.Event.Unsubscribe(RunningSingleButtonClickEventArgs.EventId, OnRunningSingleButtonClick);

            DroneProgramming.BasicFunctions.Clear();
            DroneProgramming.EmitterFunctions.Clear();

            if (m_Drone != null)
            {
                // DOKill stops every tween targeting the drone transform, so no completion
                // callback fires after shutdown.
                m_Drone.DOKill();
            }

            DroneProgramming.EmitterFunctions.StopLaser(m_LineRenderer);

            // Switches emission off with black as the colour. m_Emission is dereferenced here
            // without a null check.
            m_Emission.ShowOrHideEmission(false, Color.black);

            // Clearing the drone reference stops OnUpdate from running further commands.
            m_Drone = null;
            m_Emission = null;

            ShutdownReadMachine();
        }

        /// <summary>
        /// Reacts to the run button. Standby and Stopped reset everything and notify the page with
        /// 1002. Playing and Paused both toggle pause.
        /// </summary>
        private void OnRunningSingleButtonClick(object sender, GameEventArgs e)
        {
            RunningSingleButtonClickEventArgs ne = e as RunningSingleButtonClickEventArgs; ;
            if (ne == null)
            {
                return;
            }

            // Only FuncType is set on this default FunctionData, so the page message carries a
            // default ClassType.
            FunctionData function = default;
            ProgrammingStatus programmingStatus = ne.ProgrammingStatus;
            switch (programmingStatus)
            {
                case ProgrammingStatus.Standby:
                    m_FirstPlay = true;
                    // Standby keeps the drone where it is. Only the Stopped branch below moves it
                    // back to the origin.
                    ResetDronePerformance(ProgrammingStatus.Standby);
                    function.FuncType = 1002;
                    SendWebMessage(new FunctionReturnData { ClassType = function.ClassType, FuncType = function.FuncType });
                    // A real run is landed and cleaned up without the shutdown-only restores
                    // (video resolution, laser reception). Both run flags are then cleared so the
                    // next block picks its mode again.
                    if (IsRunRealMachine)
                    {
                        Land(false, false);
                    }
                    IsRunRealMachine = IsRunSimulation = false;
                    break;
                case ProgrammingStatus.Playing:
                    if (m_FirstPlay)
                    {
                        function.FuncType = 1001;
                        SendWebMessage(new FunctionReturnData { ClassType = function.ClassType, FuncType = function.FuncType });
                    }
                    m_FirstPlay = false;
                    // Playing and Paused call the same toggle. This stays in step only while the
                    // events alternate play and pause.
                    PlayOrPauseDronePerformance();
                    break;
                case ProgrammingStatus.Paused:
                    PlayOrPauseDronePerformance();
                    break;
                case ProgrammingStatus.Stopped:
                    m_FirstPlay = true;
                    ResetDronePerformance(ProgrammingStatus.Stopped);
                    function.FuncType = 1002;
                    SendWebMessage(new FunctionReturnData { ClassType = function.ClassType, FuncType = function.FuncType });
                    if (IsRunRealMachine)
                    {
                        // Same cleanup as Standby, but the second argument is true.
                        Land(false, true);
                    }
                    IsRunRealMachine = IsRunSimulation = false;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Closes the loading form once after m_CloseLoadingFormTimeout seconds. A default DateTime
        /// means nothing is pending. Resetting it to default before firing keeps the event from
        /// repeating, and ScratchLoadComplete clears it the same way when the page loads first.
        /// </summary>
        private void CloseLoadingFormWhenTimeout()
        {
            if (m_CloseLoadingFormDateTime == default)
            {
                return;
            }

            TimeSpan timeSpan = DateTime.Now - m_CloseLoadingFormDateTime;
            if (timeSpan.TotalSeconds > m_CloseLoadingFormTimeout)
            {
                m_CloseLoadingFormDateTime = default;
                LoadingProgressEventArgs lpe = LoadingProgressEventArgs.Create(true);
                GameEntry.Event.Fire(this, lpe);
            }
        }

        private void PlayOrPauseDronePerformance()
        {
            // DOTogglePause flips every tween on the drone transform. A second call resumes them.
            m_Drone.DOTogglePause();

            DroneProgramming.EmitterFunctions.TogglePause(m_LineRenderer);

            m_Emission.TogglePauseOrKillEmissionTween(false);
        }

        /// <summary>
        /// Drops pending blocks, stops running motion, laser and light tweens, and, on Stopped
        /// only, puts the drone back at the origin with no rotation.
        /// </summary>
        private void ResetDronePerformance(ProgrammingStatus programmingStatus)
        {
            // Queued blocks are discarded first, so nothing left from the old program runs on the
            // next frame.
            m_FunctionDataQueue.Clear();

            m_Drone.DOKill();

            if (programmingStatus == ProgrammingStatus.Stopped)
            {
                m_Drone.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            }

            DroneProgramming.EmitterFunctions.StopLaser(m_LineRenderer, null);

            m_Emission.TogglePauseOrKillEmissionTween(true);
        }

        /// <summary>
        /// Binds the drone to animate and looks up its laser line and emission component. Call it
        /// before any command, because OnUpdate skips all work while m_Drone is null.
        /// </summary>
        public override void InitProgrammingAdapter(Transform drone)
        {
            // Unity's bool conversion of an Object is false for null and for destroyed objects, so
            // a destroyed drone is also rejected.
            if (drone == false)
            {
                return;
            }
            m_Drone = drone;

            m_LineRenderer = m_Drone.GetComponentInChildren<LineRenderer>(true);

            m_Emission = m_Drone.GetComponent<EmissionComponent>();
        }

        /// <summary>
        /// Runs one dequeued block through the handlers in order: page control, sensors, AI, then
        /// the per-class run methods. A handler that returns true consumes the block.
        /// </summary>
        private void UpdateCommands(Transform drone)
        {
            FunctionData functionData = m_FunctionDataQueue.Dequeue();

            if (UpdateBlocksNumberOrBlockJsonData(functionData, out ProgrammingClassName className))
            {

            }

            else
            {
                // With no simulation flag, the first block that reaches this point switches the
                // adapter into real-machine mode until Standby or Stopped clears it.
                if (!IsRunSimulation)
                {
                    IsRunRealMachine = true;
                }
                // Each stage recomputes className from the same ClassType, so the value that
                // reaches the switch is the block's class. Embedded electromagnet and
                // steering-engine sensor blocks return false and reach the switch, which has no
                // sensor case, so they send no page reply.
                if (IsRunRealMachine ? UpdateRealMachineSensorValues(functionData, out className) : UpdateSensorValues(functionData, out className))
                {

                }

                else if (IsRunRealMachine ? UpdateRealMachineAIIntelligenceSync(functionData, out className) : UpdateSimulationAIIntelligenceSync(functionData, out className))
                {

                }

                else
                {
                    // Only basic, emitter and media classes run a command here. Any other class is
                    // dropped without a reply.
                    switch (className)
                    {
                        case ProgrammingClassName.BasicFunctions:
                            if (IsRunRealMachine)
                            {
                                RunBasicRealMachineFunction(functionData);
                            }
                            else
                            {
                                RunBasicFunction(drone, functionData);
                            }
                            break;
                        case ProgrammingClassName.EmitterFunctions:
                            if (IsRunRealMachine)
                            {
                                RunEmitterRealMachineFunction(functionData);
                            }
                            else
                            {
                                RunEmitterFunction(functionData);
                            }
                            break;
                        case ProgrammingClassName.MediaFunctions:
                            if (IsRunRealMachine)
                            {
                                RunMediaRealMachineFunction(functionData);
                            }
                            else
                            {
                                RunMediaFunction(functionData);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Handles page-control messages of the BasicFunctions class that need no drone:
        /// connection, block counts, block JSON, clear-all and load-complete. It returns true when
        /// the block is consumed. Undefined and movement types return false and flow on.
        /// </summary>
        private bool UpdateBlocksNumberOrBlockJsonData(FunctionData functionData, out ProgrammingClassName className)
        {
            className = (ProgrammingClassName)functionData.ClassType;
            if (className == ProgrammingClassName.BasicFunctions)
            {
                BasicFunctionName funcType = (BasicFunctionName)functionData.FuncType;
                switch (funcType)
                {
                    case BasicFunctionName.Undefined:
                        break;
                    case BasicFunctionName.Connected:
                        Debug.Log($"网页连接成功! {DateTime.Now:HH:mm:ss:fff}");

                        // On connection the saved or default block data and UI settings are pushed
                        // to the page.
                        SendSavedBlockJsonData();
                        return true;
                    case BasicFunctionName.BlocksNumber:
                        {
                            ModifiedBlocksEventArgs mbe = ModifiedBlocksEventArgs.Create(functionData.BlocksNumber, functionData.Data);
                            GameEntry.Event.Fire(this, mbe);
                        }
                        return true;
                    case BasicFunctionName.BlockJsonData:
                        {
                            // Replace with a null replacement removes every backslash-quote pair
                            // from the JSON before it is handed on.
                            string blockJsonData = functionData.BlockJsonData.Replace("\\'", null);
                            var e = UpdateBlockJsonDataEventArgs.Create(blockJsonData, null, functionData.SwitchOn);
                            GameEntry.Event.Fire(this, e);
                        }
                        return true;
                    case BasicFunctionName.AllCommandClear:
                        {
                            // Clear-all is turned into an event that asks listeners to bring the
                            // drone to land status.
                            AllCommandClearEventArgs ace = AllCommandClearEventArgs.Create(ProgramDroneStatus.Land);
                            GameEntry.Event.Fire(this, ace);
                        }
                        return true;
                    case BasicFunctionName.ScratchLoadComplete:
                        Debug.Log($"网页加载完成! {DateTime.Now:HH:mm:ss:fff}");
                        // The loading form is closed only if the timeout has not already closed
                        // it. Resetting the time stops CloseLoadingFormWhenTimeout from firing a
                        // second time.
                        if (m_CloseLoadingFormDateTime != default)
                        {
                            m_CloseLoadingFormDateTime = default;
                            LoadingProgressEventArgs lpe = LoadingProgressEventArgs.Create(true);
                            GameEntry.Event.Fire(this, lpe);
                        }
                        return true;
                    case BasicFunctionName.BlockPythonAndJsonData:
                        {
                            string blockJsonData = functionData.BlockJsonData.Replace("\\'", null);
                            string blockpythonData = functionData.BlockPythonData;
                            var e = UpdateBlockJsonDataEventArgs.Create(blockJsonData, blockpythonData, functionData.SwitchOn);
                            GameEntry.Event.Fire(this, e);
                        }
                        return true;
                    default:
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// 模拟模式传感器返回
        /// </summary>
        /// <param name="functionData"></param>
        /// <param name="className"></param>
        /// <returns></returns>
        private bool UpdateSensorValues(FunctionData functionData, out ProgrammingClassName className)
        {
            className = (ProgrammingClassName)functionData.ClassType;
            if (className == ProgrammingClassName.SensorValues)
            {
                SensorFunctionName funcType = (SensorFunctionName)functionData.FuncType;
                if (funcType == SensorFunctionName.EmbedElectromagnet || funcType == SensorFunctionName.EmbedSteeringEngine)
                {
                    return false;
                }

                SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = "0" });
                return true;
            }

            return false;
        }

        /// <summary>
        /// In simulation every AI block is answered at once with "0" and runs nothing.
        /// </summary>
        private bool UpdateSimulationAIIntelligenceSync(FunctionData functionData, out ProgrammingClassName className)
        {
            className = (ProgrammingClassName)functionData.ClassType;
            if (className == ProgrammingClassName.AIIntelligence)
            {
                SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = "0" });
                return true;
            }

            return false;
        }

        /// <summary>
        /// 当前积木执行完成后回传积木ID
        /// </summary>
        /// <param name="functionData"></param>
        /// <returns></returns>
        private Action OnCompleteCallback(FunctionData functionData)
        {
            return () =>
            {
                SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType });
            };
        }

        /// <summary>
        /// 模拟运行基础类API
        /// </summary>
        private void RunBasicFunction(Transform drone, FunctionData functionData)
        {
            // The DroneProgramming calls return the tween length through duration. Hovering, Flip
            // and the light block take it from the block instead.
            float duration = 0;
            Vector3 position;
            bool clockwise;
            Space space;
            DroneProgramming.Direction direction;
            BasicFunctionName funcType = (BasicFunctionName)functionData.FuncType;
            switch (funcType)
            {
                case BasicFunctionName.LaunchHeight:
                case BasicFunctionName.LaunchHeightWithClamp:
                    DroneProgramming.BasicFunctions.LaunchHeight(drone, out duration, functionData.Height, functionData.Speed, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.Land:
                case BasicFunctionName.QRLand:
                    position = drone.position;
                    // Landing is a straight drop to y = 0 below the current position.
                    position.y = 0;
                    DroneProgramming.BasicFunctions.Land(drone, position, out duration, functionData.Speed, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.Hovering:
                    duration = functionData.Duration;
                    DroneProgramming.BasicFunctions.Hovering(drone, functionData.Duration, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.RotateAroundPoint:
                    // Radius, distance and height are divided by 100 before use; for example a
                    // radius of 150 becomes 1.5 scene units.
                    functionData.Radius /= 100;
                    clockwise = functionData.ClockWise;
                    space = SpaceParse(functionData.Space);
                    DroneProgramming.BasicFunctions.RotateAroundPoint(drone, out duration, functionData.Radius, functionData.Speed, clockwise, space, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.RotateSelf:
                    clockwise = functionData.ClockWise;
                    space = SpaceParse(functionData.Space);
                    DroneProgramming.BasicFunctions.RotateSelf(drone, out duration, functionData.Loops, clockwise, space, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.MoveByDirection:
                    direction = DirectionParse(functionData.Direction);
                    functionData.Distance /= 100;
                    // Direction moves are always relative to the drone's own axes, whatever Space
                    // the block names.
                    space = Space.Self;
                    DroneProgramming.BasicFunctions.MoveByDirection(drone, direction, out duration, functionData.Distance, functionData.Speed, functionData.SpeedPercent, space, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.RotateDegrees:
                    clockwise = functionData.ClockWise;
                    space = SpaceParse(functionData.Space);
                    DroneProgramming.BasicFunctions.RotateDegrees(drone, out duration, functionData.Angle, clockwise, space, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.Flip:
                    direction = DirectionParse(functionData.Direction);
                    // Flip ignores the block's radius and uses a fixed 0.09 radius in world space.
                    functionData.Radius = 0.09f;
                    duration = functionData.Duration;
                    clockwise = functionData.ClockWise;
                    space = Space.World;
                    DroneProgramming.BasicFunctions.Flip(drone, direction, functionData.Radius, functionData.Duration, clockwise, space, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.BouncingFlight:
                    functionData.Height /= 100;
                    space = SpaceParse(functionData.Space);
                    DroneProgramming.BasicFunctions.BouncingFlight(drone, out duration, functionData.Height, functionData.Loops, functionData.Speed, space, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.MoveToPoint:
                    position = VectorParse(functionData.Position);
                    DroneProgramming.BasicFunctions.MoveToPoint(drone, position, out duration, functionData.Speed, functionData.SpeedPercent, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.MoveByEllipticCurve:
                    position = VectorParse(functionData.Position);
                    clockwise = functionData.ClockWise;
                    DroneProgramming.BasicFunctions.MoveByEllipticCurve(drone, position, out duration, functionData.Speed, functionData.SpeedPercent, clockwise, OnCompleteCallback(functionData));
                    UpdateEmbedCommands(functionData, duration);
                    break;
                case BasicFunctionName.UpdateDroneLightEffect:
                    Color color = ColorParse(functionData.LightColor);
                    LightEffectMode mode = LightEffectModeParse(functionData.LightEffectMode);
                    DroneProgramming.BasicFunctions.UpdateDroneEmissionEffect(m_Emission, color, functionData.Duration, mode);
                    // The light effect is animated for the block's duration, but the block is
                    // reported complete after 0.3 seconds, so the program does not wait for the
                    // light to finish.
                    UpdateEmbedCommands(functionData, functionData.Duration);
                    DOTweenUtility.SingleDOTweenTo(0.3f, () => OnCompleteCallback(functionData)());
                    break;
                case BasicFunctionName.SetAvoidance:
                    // Avoidance has no simulated effect, so the block only reports completion
                    // after 0.3 seconds.
                    DOTweenUtility.SingleDOTweenTo(0.3f, () => OnCompleteCallback(functionData)());
                    break;
                // These types, and any unknown type, do nothing and send no reply.
                case BasicFunctionName.SetDroneStatus:
                case BasicFunctionName.QRLandWithLimit:
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends the page its start-up data as message 1004: a language code, the WebForm's page
        /// scale, and block JSON when a saved skill should be reopened.
        /// </summary>
        private void SendSavedBlockJsonData()
        {
            string language;
            // Languages without a case fall back to "zh-cn".
            switch (GameEntry.Localization.Language)
            {
                case Language.ChineseSimplified:
                    language = "zh-cn";
                    break;
                case Language.ChineseTraditional:
                    language = "zh-tw";
                    break;
                case Language.English:
                    language = "en";
                    break;
                case Language.Russian:
                    language = "ru";
                    break;
                case Language.Japanese:
                    language = "ja";
                    break;
                case Language.Korean:
                    language = "ko";
                    break;
                default:
                    language = "zh-cn";
                    break;
            }

            // The scale is taken from the first loaded UI form whose logic is a WebForm. With none
            // loaded it stays 1.
            float webPageScale = 1;
            foreach (UIForm item in GameEntry.UI.GetAllLoadedUIForms())
            {
                if (item.Logic is WebForm webForm)
                {
                    webPageScale = webForm.WebPageScale;
                    break;
                }
            }

            string blockJsonData2 = null;

            // 未打开技能表单或者技能数据不存在时，加载默认积木
            if (!GameEntry.Setting.GetBool("OpenSkillForm", false))
            {
                // With OpenSkillForm off, BlockJsonData is null, which leaves the page with its
                // default blocks.
                FunctionReturnData frd = new FunctionReturnData { FuncType = 1004, BlockJsonData = null, Language = language, WebPageScale = $"{webPageScale}" };
                SendWebMessage(frd);
            }
            else
            {
                // Files are stored per user under the persistent data path. "NullValue" is used
                // when no UserId has been saved.
                string userId = GameEntry.Setting.GetString("UserId", "NullValue");
                string tempFilePath = $"{Application.persistentDataPath}/{userId}/TempSkillInfo.json";
                if (File.Exists(tempFilePath))
                {
                    // The temporary skill info names the block JSON file. If that file is missing,
                    // the JSON embedded in the skill info is used instead.
                    SkillInfo skillInfo = JsonMapper.ToObject<SkillInfo>(File.ReadAllText(tempFilePath, Encoding.UTF8));


                    string blockJsonPath = $"{Application.persistentDataPath}/{userId}/SingleProgram/" + "/" + skillInfo.BlockJsonFileName;
                    if (File.Exists(blockJsonPath))
                    {
                        blockJsonData2 = File.ReadAllText(blockJsonPath, Encoding.UTF8);
                    }
                    else
                    {
                        blockJsonData2 = skillInfo.BlockJsonData;
                    }
                }
                // If the temp file is missing or the JSON is empty, null is sent. Otherwise
                // backslash-quote pairs are stripped as for incoming block data.
                blockJsonData2 = string.IsNullOrEmpty(blockJsonData2) ? null : blockJsonData2.Replace("\\'", null);
                FunctionReturnData frd = new FunctionReturnData { FuncType = 1004, BlockJsonData = blockJsonData2, Language = language, WebPageScale = $"{webPageScale}" };
                SendWebMessage(frd);
            }
        }

        /// <summary>
        /// Runs the block's embedded command in simulation. EmbedId must be above 1000000, and its
        /// class comes from EmbedId / 10000 with integer division; for example 1230045 / 10000
        /// gives 123. A basic-class embed lights the drone and an emitter-class embed fires the
        /// laser, both for the parent block's duration.
        /// </summary>
        private void UpdateEmbedCommands(FunctionData functionData, float duration = 1)
        {
            if (functionData.EmbedId <= 1000000)
            {
                return;
            }

            ProgrammingClassName programmingClassName = (ProgrammingClassName)(functionData.EmbedId / 10000);
            switch (programmingClassName)
            {
                case ProgrammingClassName.BasicFunctions:
                    UpdateDroneLightEffect(functionData, duration);
                    break;
                case ProgrammingClassName.EmitterFunctions:
                    DroneProgramming.EmitterFunctions.FireLaser(m_LineRenderer, duration, functionData.LaserLoops, functionData.Frequency);
                    break;
            }
        }

        /// <summary>
        /// Parses the block's colour and light mode and applies them to the simulated emission for
        /// the given duration.
        /// </summary>
        private void UpdateDroneLightEffect(FunctionData functionData, float duration)
        {
            Color color = ColorParse(functionData.LightColor);
            LightEffectMode mode = LightEffectModeParse(functionData.LightEffectMode);
            DroneProgramming.BasicFunctions.UpdateDroneEmissionEffect(m_Emission, color, duration, mode);
        }

        /// <summary>
        /// 模拟运行发生类API
        /// </summary>
        private void RunEmitterFunction(FunctionData functionData)
        {
            EmitterFunctionName funcType = (EmitterFunctionName)functionData.FuncType;
            int loops = functionData.Loops;
            switch (funcType)
            {
                case EmitterFunctionName.SetFrequency:
                    DroneProgramming.EmitterFunctions.SetFrequency(m_LineRenderer, functionData.Frequency, OnCompleteCallback(functionData));
                    break;
                case EmitterFunctionName.FireSingleLaser:
                    DroneProgramming.EmitterFunctions.FireLaser(m_LineRenderer, OnCompleteCallback(functionData));
                    break;
                case EmitterFunctionName.StopLaser:
                    DroneProgramming.EmitterFunctions.StopLaser(m_LineRenderer, OnCompleteCallback(functionData));
                    break;
                case EmitterFunctionName.FireMultiLaser:
                default:
                    break;
            }
        }

        /// <summary>
        /// 模拟运行媒体类积木
        /// </summary>
        private void RunMediaFunction(FunctionData functionData)
        {
            MediaFunctionName funcType = (MediaFunctionName)functionData.FuncType;
            switch (funcType)
            {

                default:
                    DOTweenUtility.SingleDOTweenTo(0.3f, () => OnCompleteCallback(functionData)());
                    break;
            }
        }

        #region Real Machine

        /// <summary>
        /// Accessors over the drone manager. LinkedPlane is null when there is no manager or no
        /// linked drone, and LinkedPlaneId is then 0.
        /// </summary>
        private DroneManager DroneManager => GameEntry.DroneMgr;
        private LinkedManager LinkedManager => DroneManager.LinkedManager;
        private LinkedPlane LinkedPlane => DroneManager == null ? null : DroneManager.LinkedPlane;
        private ushort LinkedPlaneId => LinkedPlane == null ? (ushort)0 : LinkedPlane.PlaneID;
        /// <summary>
        /// True only for the middle steps of a QR landing (AlignQR, MoveDown, AlignQRAgain). While
        /// it holds, formation and QR acks drive the landing instead of completing blocks.
        /// </summary>
        private bool RunningQRLand => m_QRLandStatus != QRLandStatus.None && m_QRLandStatus != QRLandStatus.Land;

        /// <summary>
        /// Prepares real-drone support: gets the AI component, clears the command lists, takes the
        /// current avoidance setting as the baseline, registers the ack listeners and schedules the
        /// start-up drone commands.
        /// </summary>
        private void InitializeReadMachine()
        {
            if (m_SingleProgramAI == null)
            {
                m_SingleProgramAI = GetComponent<SingleProgramAI>();
            }

            m_NormalFormationInfoList.Clear();
            m_AbnormalFormationInfoList.Clear();
            m_MediaLaserInfoList.Clear();

            // Land later compares m_ModifyAvoidance with this setting to decide whether avoidance
            // needs restoring.
            m_ModifyAvoidance = GameEntry.Setting.GetBool("AutoAvoidance", false);
            m_QRLandStatus = QRLandStatus.None;

            CreateOrDisposeAckListeners(true);

            // The reserve laser is closed after a 0.2-second delay instead of straight after the
            // resolution switch, so the two commands are spaced apart.
            m_CommandSequence = DOTween.Sequence();
            LinkedManager.SwitchVideoResolution(2);

            Tween tween = DOTweenUtility.SingleDOTweenTo(0.2f, () =>
            {
                LinkedManager.OpenOrCloseReserveLaser(false);
            });
            m_CommandSequence.Join(tween);
            m_CommandSequence.Play();

            // DroneLaser is stored as false. Land(true, …) reads this setting back when it
            // restores laser reception at shutdown.
            GameEntry.Setting.SetBool("DroneLaser", false);
            GameEntry.Setting.Save();
        }

        private void UpdateInRealMachine(float elapseSeconds, float realElapseSeconds)
        {
            UpdateScratchResultQueue();

            LowMemoryWarning();

            UpdateDifferentDirectionsBarriers();

            RefreshAbnormalFormationInfoList();
        }

        /// <summary>
        /// Shutdown cleanup: land in shutdown mode, which also restores resolution and laser
        /// reception, then unregister every ack listener.
        /// </summary>
        private void ShutdownReadMachine()
        {
            Land(true, false);
            CreateOrDisposeAckListeners(false);
        }

        /// <summary>
        /// Adds or removes the seven MAVLink ack listeners. Removal passes the stored delegates, so
        /// it must follow a create call on the same instance.
        /// </summary>
        private void CreateOrDisposeAckListeners(bool create)
        {
            if (create)
            {
                m_OnFormationAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_formation_cmd_ack_t>(OnFormationAck);
                m_OnPlaneAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_plane_ack_t>(OnPlaneAck);
                m_OnPlaneExtendAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_plane_ack_extend_t>(OnPlaneExtendAck);
                m_LineWalkingAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_line_walking_t>(OnLineWalkingAck);
                m_ColorRecognizeAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_colorrecog_t>(OnColorRecognizeAck);
                m_QRRecogniteAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_qrrecognite_deal_t>(OnQRRecognite);
                m_QROrMarkAck = CommunicationMgr.MavLink.AddMLMsgListener<mavlink_camera_t>(OnQROrMarkAck);
            }
            else
            {
                CommunicationMgr.MavLink.RemoveListener<mavlink_formation_cmd_ack_t>(m_OnFormationAck);
                CommunicationMgr.MavLink.RemoveListener<mavlink_plane_ack_t>(m_OnPlaneAck);
                CommunicationMgr.MavLink.RemoveListener<mavlink_plane_ack_extend_t>(m_OnPlaneExtendAck);
                CommunicationMgr.MavLink.RemoveListener<mavlink_line_walking_t>(m_LineWalkingAck);
                CommunicationMgr.MavLink.RemoveListener<mavlink_colorrecog_t>(m_ColorRecognizeAck);
                CommunicationMgr.MavLink.RemoveListener<mavlink_qrrecognite_deal_t>(m_QRRecogniteAck);
                CommunicationMgr.MavLink.RemoveListener<mavlink_camera_t>(m_QROrMarkAck);

                m_OnFormationAck = null;
                m_OnPlaneAck = null;
                m_OnPlaneExtendAck = null;
                m_ColorRecognizeAck = null;
                m_QRRecogniteAck = null;
                m_QROrMarkAck = null;
            }
        }

        /// <summary>
        /// Sends at most one MAVLink-driven result and one AI result per frame. When a line-walking
        /// or QR-tracking block with an embedded basic (light) command finishes, CancelRGB is
        /// called after its result is sent.
        /// </summary>
        private void UpdateScratchResultQueue()
        {
            if (m_MsgListenerResultQueue.TryDequeue(out FunctionReturnData result))
            {
                SendWebMessage(result);
                AIFunctionName functionName = (AIFunctionName)result.FuncType;
                switch (functionName)
                {
                    case AIFunctionName.FlowLineWalking:
                    case AIFunctionName.CameraLineWalking:
                    case AIFunctionName.TrackingQRCode:
                        // The embedded class is EmbedId / 10000, the same rule used when the
                        // embedded command was started.
                        ProgrammingClassName className = (ProgrammingClassName)(result.EmbedId / 10000);
                        if (className == ProgrammingClassName.BasicFunctions)
                        {
                            LinkedManager.CancelRGB();
                        }
                        break;
                    default:
                        break;
                }
            }

            if (m_PoseAndPictureResultQueue.TryDequeue(out FunctionReturnData result2))
            {
                SendWebMessage(result2);
            }
        }

        /// <summary>
        /// Runs every frame. When memory runs low during a recording it shows a 2.5-second warning
        /// and sends the end-record command. Clearing m_VideoRecording makes this happen once per
        /// recording.
        /// </summary>
        private void LowMemoryWarning()
        {
            if (LinkedPlane != null && DroneManager.LowMemory && m_VideoRecording)
            {
                DateTime dateTime = DateTime.Now;
                string text = GameEntry.Localization.GetString("50113");
                GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dateTime).TotalSeconds >= 2.5d, TipItem.TipsLevel.Warning);

                mavlink_plane_command_t planeCmd = CommunicationMgr.MavLink.Plane_Cmd_VIDEO_EndRecord(LinkedPlaneId);
                LinkedPlane.TCP_SendML(planeCmd, true);
                m_VideoRecording = false;
            }
        }

        /// <summary>
        /// Decodes the obstacle bits of the latest flight report: 16 down, 8 right, 4 left, 2 back,
        /// 1 forward. For example, barrier 18 (16 + 2) sets only the down and back flags. With no
        /// linked drone all flags are false.
        /// </summary>
        private void UpdateDifferentDirectionsBarriers()
        {
            if (LinkedPlane == null)
            {
                m_DownBarrier = m_RightBarrier = m_LeftBarrier = m_BackBarrier = m_ForwardBarrier = false;
                return;
            }

            mavlink_report_flight_data_t report_Flight_Data_t = LinkedPlane.NetDevice.t206;
            m_DownBarrier = ((byte)report_Flight_Data_t.barrier & 16) == 16;
            m_RightBarrier = ((byte)report_Flight_Data_t.barrier & 8) == 8;
            m_LeftBarrier = ((byte)report_Flight_Data_t.barrier & 4) == 4;
            m_BackBarrier = ((byte)report_Flight_Data_t.barrier & 2) == 2;
            m_ForwardBarrier = ((byte)report_Flight_Data_t.barrier & 1) == 1;
        }
        /// <summary>
        /// Resends every formation command that got result 240, once per addition. The list is
        /// emptied without resending when status text 135 is shown, no drone is linked, or
        /// DroneStatus is 0 or 2.
        /// </summary>
        private void RefreshAbnormalFormationInfoList()
        {
            if (m_AbnormalFormationInfoList.Count <= 0)
            {
                return;
            }

            uint textId = GameEntry.DroneMgr.StatusTextId;

            if (textId == 135 || LinkedPlane == null || LinkedPlane.DroneStatus == 0 || LinkedPlane.DroneStatus == 2)
            {
                Debug.Log($"清空异常飞行命令信息列表内的数据,statusTextId={textId},已连接飞机={LinkedPlane == null}");
                m_AbnormalFormationInfoList.Clear();
                return;
            }

            // Iterating backwards lets RemoveAt drop each entry without shifting the entries still
            // to visit.
            for (int i = m_AbnormalFormationInfoList.Count - 1; i >= 0; i--)
            {
                mavlink_formation_cmd_t formation_Cmd_T = m_AbnormalFormationInfoList[i].FormationCmd;
                // The resent command carries the fresh token given in OnFormationAck, and the
                // normal list holds the same token, so the next ack still finds its block.
                LinkedPlane.TCP_SendML(formation_Cmd_T, true);
                Debug.Log($"向飞机重发消息并将这个消息数据从异常飞行命令信息列表内移除,index={i},cmd={formation_Cmd_T.cmd},token={formation_Cmd_T.token}");
                m_AbnormalFormationInfoList.RemoveAt(i);
            }
        }

        /// <summary>
        /// Builds the MAVLink formation command for one basic block and sends it to the linked
        /// drone. It records the command with its block so OnFormationAck can report the block when
        /// the drone acknowledges it. Blocks that build no command leave cmd at 0 and are recorded
        /// but not sent.
        /// </summary>
        private void RunBasicRealMachineFunction(FunctionData functionData)
        {
            short speed, modelId, x, y, z;
            mavlink_formation_cmd_t formation_Cmd_T = default;
            BasicFunctionName funcType = (BasicFunctionName)functionData.FuncType;
            switch (funcType)
            {
                case BasicFunctionName.LaunchHeight:
                    // Takeoff passes fixed values 100 and 0, not the block's height.
                    // LaunchHeightWithClamp below differs only in passing 2.
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_OneKeyTakeoff(100, 0, FormationCmdMode.Program, 0, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.Land:
                    Debug.Log($"调用降落功能, 降落速度: {functionData.Speed}!");
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_LAND(FormationCmdMode.Program, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.Hovering:
                    Debug.Log($"调用悬停功能, 悬停时间: {functionData.Duration}");
                    float duration = functionData.Duration;
                    // The duration is split into a whole part and a fractional part converted by
                    // DecimalPartToShort; for 2.5 the whole part is 2.
                    short int1 = (short)Mathf.FloorToInt(duration);
                    short int2 = DecimalPartToShort(duration);
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_HOLD(int1, int2, FormationCmdMode.Program, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.RotateAroundPoint:
                    // Clockwise is sent as a negative radius. The cast to short drops any
                    // fraction, so 30.7 clockwise becomes -30.
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Circle((short)(functionData.ClockWise ? -functionData.Radius : functionData.Radius), FormationCmdMode.Program, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.RotateSelf:
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Yaw_Turn((short)(functionData.ClockWise ? -functionData.Loops : functionData.Loops), FormationCmdMode.Program, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.MoveByDirection:
                    DroneProgramming.Direction direction = DirectionParse(functionData.Direction);
                    // Speed is the block speed scaled by its percent and truncated to short. The
                    // distance is sent as a magnitude, and RealMachineMoveByDirection adds the
                    // sign for the direction.
                    speed = (short)(functionData.Speed * functionData.SpeedPercent);
                    short distance = (short)Mathf.Abs(functionData.Distance);
                    Debug.Log($"调用朝向飞行功能, 移动方向:{direction}, 飞行距离:{functionData.Distance}, speed:{speed}, distance:{distance}");
                    formation_Cmd_T = RealMachineMoveByDirection(direction, distance, speed);
                    break;
                case BasicFunctionName.RotateDegrees:
                    // Clockwise rotation is sent as a negative angle, together with the block
                    // speed as a short.
                    float angle = functionData.ClockWise ? -functionData.Angle : functionData.Angle;
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_RotateL_R((short)functionData.Speed, FormationCmdMode.Program, (short)angle, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.Flip:
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Filp(RealMachineMotionParse(functionData.Direction), FormationCmdMode.Program, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.BouncingFlight:
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Bounce((short)functionData.Loops, (short)functionData.Height, FormationCmdMode.Program, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.MoveToPoint:
                    // Position must be "x,y,z" integer text. short.Parse throws on a missing part
                    // or non-numeric text.
                    string[] temp = functionData.Position.Split(',');
                    x = short.Parse(temp[0]);
                    y = short.Parse(temp[1]);
                    z = short.Parse(temp[2]);
                    speed = (short)(functionData.Speed * functionData.SpeedPercent);
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Straight_Flight(speed, FormationCmdMode.Program, x, y, z, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.MoveByEllipticCurve:
                    string[] temp2 = functionData.Position.Split(',');
                    x = short.Parse(temp2[0]);
                    y = short.Parse(temp2[1]);
                    z = short.Parse(temp2[2]);
                    bool clockwise = functionData.ClockWise;
                    speed = (short)(functionData.Speed * functionData.SpeedPercent);
                    // Clockwise curves are sent as a negative speed. modelId is fixed at 1.
                    speed = clockwise ? (short)(speed * -1) : speed;
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Curve_Flight(speed, modelId: 1, FormationCmdMode.Program, x, y, z, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.UpdateDroneLightEffect:
                    // Recording the light change lets Land restore the LED state afterwards.
                    m_ModifyFlightLight = true;
                    RealMachineColorParse(functionData.LightColor, out byte r, out byte g, out byte b);
                    MAV_RGB_STATUS status = RealMachineLightEffectModeParse(functionData.LightEffectMode);
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Set_RGB((short)functionData.Duration, FormationCmdMode.Program, r, g, b, status, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.SetAvoidance:
                    // Direction holds "avoidDirection|motion". Both parts must exist, or the index
                    // into parameters throws.
                    string[] parameters = functionData.Direction.Split("|".ToCharArray());
                    DroneProgramming.Direction setAvoidanceDirection = DirectionParse(parameters[0]);
                    DIRECTION_OF_MOTION motion = RealMachineMotionParse(parameters[1]);
                    speed = 0;
                    short distance2 = 0;
                    short heightDifference = 0;
                    // The avoid direction becomes a bit mask: forward 1, back 2, left 4, right 8,
                    // anything else 0.
                    byte avoidDirection = (byte)(setAvoidanceDirection switch
                    {
                        DroneProgramming.Direction.Forward => 1,
                        DroneProgramming.Direction.Back => 2,
                        DroneProgramming.Direction.Left => 4,
                        DroneProgramming.Direction.Right => 8,
                        _ => 0,
                    });
                    byte parameter2;
                    // The motion picks a code from 0 to 5 and decides which field carries the
                    // block's distance: forward/back (and the default) use speed, left/right use
                    // distance2, up/down use heightDifference.
                    switch (motion)
                    {
                        case DIRECTION_OF_MOTION.DIRECTION_FORWARD:
                            parameter2 = 0;
                            speed = (short)functionData.Distance;
                            break;
                        case DIRECTION_OF_MOTION.DIRECTION_BACK:
                            parameter2 = 1;
                            speed = (short)functionData.Distance;
                            break;
                        case DIRECTION_OF_MOTION.DIRECTION_LEFT:
                            parameter2 = 2;
                            distance2 = (short)functionData.Distance;
                            break;
                        case DIRECTION_OF_MOTION.DIRECTION_RIGHT:
                            parameter2 = 3;
                            distance2 = (short)functionData.Distance;
                            break;
                        case DIRECTION_OF_MOTION.DIRECTION_DOWN:
                            parameter2 = 4;
                            heightDifference = (short)functionData.Distance;
                            break;
                        case DIRECTION_OF_MOTION.DIRECTION_UP:
                            parameter2 = 5;
                            heightDifference = (short)functionData.Distance;
                            break;
                        default:
                            parameter2 = (byte)0;
                            speed = (short)functionData.Distance;
                            break;
                    }

                    // The avoid mask goes in the low byte and the motion code in the high byte;
                    // for example avoid left (4) with motion up (5) gives 4 + (5 << 8) = 1284.
                    short parameter1 = (short)((ushort)avoidDirection + ((ushort)parameter2 << 8));
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Set_Avoidance(parameter1, FormationCmdMode.Program, speed, distance2, heightDifference, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.QRLand:
                    // Only one QR landing runs at a time. A new block stops the previous coroutine
                    // first. No formation command is built here; QRLanding sends its own.
                    if (m_QRLandingCoroutine != null)
                    {
                        StopCoroutine(m_QRLandingCoroutine);
                    }
                    // Mode 1 is passed to the recognition request, and QRLandWithLimit passes 3.
                    m_QRLandingCoroutine = StartCoroutine(QRLanding(functionData, 1));
                    break;
                case BasicFunctionName.LaunchHeightWithClamp:
                    formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_OneKeyTakeoff(100, 2, FormationCmdMode.Program, 0, LinkedPlaneId, LinkedPlaneId);
                    break;
                case BasicFunctionName.QRLandWithLimit:
                    if (m_QRLandingCoroutine != null)
                    {
                        StopCoroutine(m_QRLandingCoroutine);
                    }
                    m_QRLandingCoroutine = StartCoroutine(QRLanding(functionData, 3));
                    break;
                case BasicFunctionName.AllCommandClear:
                    RealMachineAllCommandClear();
                    break;
                case BasicFunctionName.SetDroneStatus:
                default:
                    break;
            }

            // An embedded light is packed into this command's param4, while an embedded laser goes
            // out as a separate plane command.
            UpdateEmbedCommands_RealMachine(ref formation_Cmd_T, functionData);

            // Every block is recorded, including those with cmd 0, which no ack will ever match.
            m_NormalFormationInfoList.Add(new FormationInfo(formation_Cmd_T, functionData));

            if (formation_Cmd_T.cmd != 0)
            {
                // Only non-empty commands are sent. The null-conditional call skips sending when
                // no drone is linked.
                LinkedPlane?.TCP_SendML(formation_Cmd_T, true);
            }
        }
        /// <summary>
        /// Coroutine that aligns over a QR code, descends if high, realigns and lands. Each step
        /// waits for an ack handler to advance m_QRLandStatus and set m_QRLandStatusComplete. From
        /// high up the steps are AlignQR, MoveDown, AlignQRAgain, Land; from 80 or lower it starts
        /// at AlignQRAgain, so one recognition leads to Land.
        /// </summary>
        private IEnumerator QRLanding(FunctionData functionData, byte mode)
        {
            if (LinkedPlane == null)
            {
                m_QRLandStatus = QRLandStatus.None;
                yield break;
            }

            float qrRecogniteDealDuration = 5;
            // A radius under 6 falls back to a QR size of 20.
            float qrSize = functionData.Radius < 6 ? 20 : functionData.Radius;
            float angle = functionData.Angle;
            int trackingTargetType = functionData.TrackingTargetType;

            m_QRLandStatusComplete = false;
            // The starting height decides the route. Above 80 the drone first aligns, then
            // descends to 80, then aligns again.
            short z = LinkedPlane.NetDevice.t206.z;
            bool higher = z > 80;
            m_QRLandStatus = z > 80 ? QRLandStatus.AlignQR : QRLandStatus.AlignQRAgain;
            m_QRRecognising = true;
            LinkedManager.QRRecogniteDeal(qrRecogniteDealDuration, 1, qrSize, 0, trackingTargetType, mode, angle);

            WaitForSeconds waitForSeconds = new WaitForSeconds(0.01f);
            while (true)
            {
                // The landing is abandoned, with status None, if the drone unlinks or reports
                // DroneStatus 0, 2 or 4.
                if (LinkedPlane == null || LinkedPlane.DroneStatus == 0 || LinkedPlane.DroneStatus == 2 || LinkedPlane.DroneStatus == 4)
                {
                    m_QRLandStatus = QRLandStatus.None;
                    yield break;
                }

                yield return waitForSeconds;

                // Acts only after an ack has moved the status. The flag is reset at once so each
                // step is handled one time.
                if (m_QRLandStatusComplete)
                {
                    m_QRLandStatusComplete = false;
                    // Descends by the height above 80 at speed 80; for example from z = 200 it
                    // moves down 120.
                    if (higher && m_QRLandStatus == QRLandStatus.MoveDown)
                    {
                        short speed = 80;
                        short distance = (short)(z - 80);
                        mavlink_formation_cmd_t formation_Cmd_T = RealMachineMoveByDirection(DroneProgramming.Direction.Down, distance, speed);
                        LinkedPlane.TCP_SendML(formation_Cmd_T, true);
                    }

                    // The second alignment is requested only on the high route. On the low route
                    // the initial request already was the second alignment.
                    if (higher && m_QRLandStatus == QRLandStatus.AlignQRAgain)
                    {
                        m_QRRecognising = true;
                        LinkedManager.QRRecogniteDeal(qrRecogniteDealDuration, 1, qrSize, 0, trackingTargetType, mode, angle);
                    }

                    if (m_QRLandStatus == QRLandStatus.Land)
                    {
                        break;
                    }
                }
            }

            // The final land command is recorded like any block command, so its ack reports the QR
            // landing block to the page.
            mavlink_formation_cmd_t land_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_LAND(FormationCmdMode.Program, LinkedPlaneId, LinkedPlaneId);
            m_NormalFormationInfoList.Add(new FormationInfo(land_Cmd_T, functionData));
            LinkedPlane.TCP_SendML(land_Cmd_T, true);
        }

        /// <summary>
        /// Answers real-drone sensor blocks from the latest flight report or sends the matching
        /// actuator command. Every handled case replies to the page, except the embedded
        /// electromagnet and steering-engine cases, which send their command and return false
        /// without a reply.
        /// </summary>
        private bool UpdateRealMachineSensorValues(FunctionData functionData, out ProgrammingClassName className)
        {
            className = (ProgrammingClassName)(ushort)functionData.ClassType;
            if (className != ProgrammingClassName.SensorValues)
            {
                return false;
            }

            if (LinkedPlane == null)
            {
                // With no drone linked, reads reply with a null value. Embedded actuators still
                // return false and get no reply.
                SensorFunctionName funcType2 = (SensorFunctionName)functionData.FuncType;
                if (funcType2 == SensorFunctionName.EmbedElectromagnet || funcType2 == SensorFunctionName.EmbedSteeringEngine)
                {
                    return false;
                }

                SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = null });
                return true;
            }

            mavlink_report_flight_data_t t206 = LinkedPlane.NetDevice.t206;
            SensorFunctionName funcType = (SensorFunctionName)functionData.FuncType;
            short value = 0;
            switch (funcType)
            {
                case SensorFunctionName.GetAngles:
                    // VariableType 1 picks yaw, 2 pitch, anything else roll. The raw value is
                    // divided by 100 and truncated; for example yaw 12345 gives 123.
                    value = functionData.VariableType == 1 ? (short)((float)(int)t206.yaw / 100f) : functionData.VariableType == 2 ? (short)((float)(int)t206.pitch / 100f) : (short)((float)(int)t206.roll / 100f);
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.GetAcceleration:
                    // Acceleration, speed and position use the same selector: 1 for x, 2 for y,
                    // anything else z. The raw report values are sent unscaled.
                    value = functionData.VariableType == 1 ? t206.accx : functionData.VariableType == 2 ? t206.accy : t206.accz;
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.GetSpeed:
                    value = functionData.VariableType == 1 ? t206.vel_x : functionData.VariableType == 2 ? t206.vel_y : t206.vel_z;
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.GetBattery:
                    value = LinkedPlane.BatteryVolume;
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.GetObstacle:
                    // The obstacle reply comes from a coroutine one short wait later, so the
                    // barrier bits have been refreshed at least once more.
                    m_ObstacleCoroutine = StartCoroutine(GetObstacle(functionData));
                    break;
                case SensorFunctionName.GetPosition:
                    value = functionData.VariableType == 1 ? t206.x : functionData.VariableType == 2 ? t206.y : t206.z;
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.QRCodeCarpet:
                    bool qRCodeSwitchOn = functionData.SwitchOn;
                    // The switch state is remembered so Land can turn the QR code feature off
                    // again. The reply value stays 0.
                    m_QRCodeSwitchOn = qRCodeSwitchOn;
                    LinkedManager.SwitchQRCode(qRCodeSwitchOn);
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.ObstacleAvoidance:
                    bool modifyAvoidance = functionData.SwitchOn;
                    // m_ModifyAvoidance now holds the block's choice. Land compares it with the
                    // AutoAvoidance setting to decide whether to restore.
                    m_ModifyAvoidance = modifyAvoidance;
                    LinkedManager.EnableOrDisableAvoidance(modifyAvoidance);
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.LaserReception:
                    bool laserReception = functionData.SwitchOn;
                    mavlink_plane_command_t laser_Reception_t = laserReception ? CommunicationMgr.MavLink.Plane_Cmd_OpenReserveLaser(LinkedPlaneId) : CommunicationMgr.MavLink.Plane_Cmd_CloseReserveLaser(LinkedPlaneId);
                    LinkedPlane?.TCP_SendML(laser_Reception_t, true);
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.HitByLaser:
                    // Read-and-clear: a hit is reported once, and the latch is reset after the
                    // reply.
                    value = (m_HitByLaser ? ((short)1) : ((short)0));
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    m_HitByLaser = false;
                    break;
                case SensorFunctionName.EmbedElectromagnet:
                    bool embedElectromagnetSwitch = functionData.EmbedSwitchOn;
                    // The same clamp/electromagnet command carries different type codes: 4 or 3
                    // for the magnet switch, 2 with an angle for the steering engine, 1 or 0 for
                    // the engine switch.
                    mavlink_plane_command_t embedElectromagnetCommand = CommunicationMgr.MavLink.Plane_Cmd_CLAMP_ELECTROMAGNET(embedElectromagnetSwitch ? (byte)4 : (byte)3, 0, LinkedPlaneId);
                    LinkedPlane?.TCP_SendML(embedElectromagnetCommand, true);
                    // Returning false lets the block continue through UpdateCommands, which sends
                    // no reply for the sensor class.
                    return false;
                case SensorFunctionName.EmbedSteeringEngine:
                    mavlink_plane_command_t embedSteeringEngineCommand = CommunicationMgr.MavLink.Plane_Cmd_CLAMP_ELECTROMAGNET(2, (ushort)functionData.EmbedAngle, LinkedPlaneId);
                    LinkedPlane?.TCP_SendML(embedSteeringEngineCommand, true);
                    return false;
                case SensorFunctionName.Electromagnet:
                    bool modifyEletromagnetSwitch = functionData.SwitchOn;
                    mavlink_plane_command_t eletromagnetCommand = CommunicationMgr.MavLink.Plane_Cmd_CLAMP_ELECTROMAGNET(modifyEletromagnetSwitch ? (byte)4 : (byte)3, 0, LinkedPlaneId);
                    LinkedPlane?.TCP_SendML(eletromagnetCommand, true);
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.SteeringEngine:
                    mavlink_plane_command_t steeringEngineCommand = CommunicationMgr.MavLink.Plane_Cmd_CLAMP_ELECTROMAGNET(2, (ushort)functionData.Angle, LinkedPlaneId);
                    LinkedPlane?.TCP_SendML(steeringEngineCommand, true);
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.GetTOFAltitude:
                    value = t206.distance;
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                case SensorFunctionName.SteeringEngineSwitch:
                    bool modifySteringEngineSwitch = functionData.SwitchOn;
                    mavlink_plane_command_t steeringEngineSwitchCommand = CommunicationMgr.MavLink.Plane_Cmd_CLAMP_ELECTROMAGNET(modifySteringEngineSwitch ? (byte)1 : (byte)0, 0, LinkedPlaneId);
                    LinkedPlane?.TCP_SendML(steeringEngineSwitchCommand, true);
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
                default:
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
                    break;
            }
            return true;
        }

        /// <summary>
        /// Waits 0.01 seconds, then replies 1 or 0 from the barrier flag for the block's direction.
        /// An unrecognised direction reads the down flag.
        /// </summary>
        private IEnumerator GetObstacle(FunctionData functionData)
        {
            DroneProgramming.Direction direction = DirectionParse(functionData.Direction);

            yield return new WaitForSeconds(0.01f);

            short value = (direction == DroneProgramming.Direction.Down ? m_DownBarrier : direction == DroneProgramming.Direction.Right ? m_RightBarrier : direction == DroneProgramming.Direction.Left ? m_LeftBarrier : direction == DroneProgramming.Direction.Back ? m_BackBarrier : direction == DroneProgramming.Direction.Forward ? m_ForwardBarrier : m_DownBarrier) ? (short)1 : (short)0;
            SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{value}" });
        }

        /// <summary>
        /// Starts real-drone AI blocks. Quick queries reply at once. Long-running ones store a
        /// return-data template and set a flag; the matching ack handler or AI callback later
        /// queues the template as the block's completion. Every AI-class block returns true, so
        /// unknown types get no reply.
        /// </summary>
        private bool UpdateRealMachineAIIntelligenceSync(FunctionData functionData, out ProgrammingClassName className)
        {
            className = (ProgrammingClassName)(ushort)functionData.ClassType;
            if (className != ProgrammingClassName.AIIntelligence)
            {
                return false;
            }

            byte ledControlFlag = 0;
            short faceTrackingHoverTime = 0;
            // Defaults used by the QR recognition requests unless the block supplies a radius or
            // angle.
            float qrSize = 20,
                qrDetectionAngle = 0;

            AIFunctionName funcType = (AIFunctionName)functionData.FuncType;
            switch (funcType)
            {
                case AIFunctionName.TrackingQRCode:
                    // Any embedded light or laser is started before tracking begins. OnQROrMarkAck
                    // replies when tracking ends, and the EmbedId lets UpdateScratchResultQueue
                    // cancel an embedded light.
                    UpdateAIEmbedCommands_ReadMachine(functionData, (short)functionData.Duration);
                    m_TrackingQR = true;
                    m_QRFunctionReturnData.ClassType = functionData.ClassType;
                    m_QRFunctionReturnData.FuncType = functionData.FuncType;
                    m_QRFunctionReturnData.EmbedId = functionData.EmbedId;
                    LinkedManager.TrackingQR((byte)functionData.TrackingTargetType, 1, (ushort)functionData.Duration);
                    break;
                case AIFunctionName.FlowLineWalking:
                    m_FlowLineWalking = true;
                    // Line walking uses a fixed 500 as its hover time and as the embedded
                    // command's duration. OnLineWalkingAck completes the block.
                    faceTrackingHoverTime = 500;
                    UpdateAIEmbedCommands_ReadMachine(functionData, faceTrackingHoverTime);
                    m_LineWalkingReturnData.ClassType = functionData.ClassType;
                    m_LineWalkingReturnData.FuncType = functionData.FuncType;
                    m_LineWalkingReturnData.EmbedId = functionData.EmbedId;
                    ledControlFlag = (byte)functionData.LineColor;
                    LinkedManager.LineWalking(0, (uint)functionData.Distance, (uint)faceTrackingHoverTime, ledControlFlag, 0);
                    break;
                case AIFunctionName.AimingColor:
                    byte color = (byte)functionData.TrackingTargetType;
                    UpdateAIEmbedCommands_ReadMachine(functionData, (short)functionData.Duration);
                    // No drone command is sent for colour aiming. The block is reported after its
                    // own duration.
                    DOTweenUtility.SingleDOTweenTo(functionData.Duration, () => SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType }));
                    break;
                case AIFunctionName.TrackingPose:
                    int poseId = functionData.TrackingTargetType;
                    // The pose result comes back through the AI callback, which sets the latched
                    // result and queues the reply on the separate pose/picture queue.
                    m_SingleProgramAI.PoseDetect(poseId, (id, value) =>
                    {
                        m_IdentifyResult = value;
                        m_PoseAndPictureResultQueue.Enqueue(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType });
                    });
                    break;
                case AIFunctionName.TrackingTag:
                    m_MarkRecognising = true;
                    ledControlFlag = (byte)functionData.TrackingTargetType;
                    m_MarkFunctionReturnData.ClassType = functionData.ClassType;
                    m_MarkFunctionReturnData.FuncType = functionData.FuncType;
                    // OnQROrMarkAck type 0 completes the mark recognition and stores its position.
                    LinkedManager.MarkRecognise(ledControlFlag);
                    break;
                case AIFunctionName.TrackingPicture:
                    int pictureId = functionData.TrackingTargetType;
                    m_SingleProgramAI.ObjectDetect(pictureId, (id, value, rectValue) =>
                    {
                        m_IdentifyResult = value;
                        m_PoseAndPictureResultQueue.Enqueue(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType });
                        if (rectValue.HasValue)
                        {
                            // The rectangle is stored as corners; for example x 10, y 20, width
                            // 100, height 50 gives 10, 20, 110, 70. With no rectangle all four are
                            // zeroed.
                            m_IdentifyPicturePosition[0] = rectValue.Value.x;
                            m_IdentifyPicturePosition[1] = rectValue.Value.y;
                            m_IdentifyPicturePosition[2] = rectValue.Value.x + rectValue.Value.width;
                            m_IdentifyPicturePosition[3] = rectValue.Value.y + rectValue.Value.height;
                        }
                        else
                        {
                            m_IdentifyPicturePosition[0] = m_IdentifyPicturePosition[1] = m_IdentifyPicturePosition[2] = m_IdentifyPicturePosition[3] = 0;
                        }
                    });
                    break;
                case AIFunctionName.IdentifyQRCode:
                case AIFunctionName.FrontCameraIdentifyQRCode:
                    // DeviceMode 1 uses QRRecogniteDeal (mode 2), answered by OnQRRecognite. Any
                    // other device mode uses TrackingQR type 2, answered by OnQROrMarkAck.
                    if ((byte)functionData.DeviceMode == 1)
                    {
                        m_QRRecognising = true;
                        m_QRRecogniteReturnData.ClassType = functionData.ClassType;
                        m_QRRecogniteReturnData.FuncType = functionData.FuncType;
                        LinkedManager.QRRecogniteDeal(5, 1, qrSize, 0, functionData.TrackingTargetType, 2, qrDetectionAngle);
                    }
                    else
                    {
                        m_TrackingQR = true;
                        m_QRFunctionReturnData.ClassType = functionData.ClassType;
                        m_QRFunctionReturnData.FuncType = functionData.FuncType;
                        LinkedManager.TrackingQR((byte)functionData.TrackingTargetType, 2, 0);
                    }
                    break;
                case AIFunctionName.GetIdentifyResult:
                    // Read-and-clear: the latched result is reported once and then reset to false.
                    string value = m_IdentifyResult ? "1" : "0";
                    m_IdentifyResult = false;
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = value });
                    break;
                case AIFunctionName.GetIdentifyColorResult:
                    m_ColorRecognizeReturnData.ClassType = functionData.ClassType;
                    m_ColorRecognizeReturnData.FuncType = functionData.FuncType;
                    // OnColorRecognizeAck fills in the "r,g,b" return value and completes the
                    // block.
                    LinkedManager.ColorRecognite(1);
                    break;
                case AIFunctionName.GetTargetPosition:
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{m_IdentifyPicturePosition[0]},{m_IdentifyPicturePosition[1]},{m_IdentifyPicturePosition[2]},{m_IdentifyPicturePosition[3]}" });
                    break;
                case AIFunctionName.AimingQRCode:
                case AIFunctionName.FrontCameraAimingQRCode:
                    // Aiming follows the same device split as identifying, with recognition mode 1
                    // or TrackingQR type 3 with parameter 4.
                    if ((byte)functionData.DeviceMode == 1)
                    {
                        m_QRRecognising = true;
                        m_QRRecogniteReturnData.ClassType = functionData.ClassType;
                        m_QRRecogniteReturnData.FuncType = functionData.FuncType;
                        LinkedManager.QRRecogniteDeal(5, 1, qrSize, 0, functionData.TrackingTargetType, 1, qrDetectionAngle);
                    }
                    else
                    {
                        m_TrackingQR = true;
                        m_QRFunctionReturnData.ClassType = functionData.ClassType;
                        m_QRFunctionReturnData.FuncType = functionData.FuncType;
                        LinkedManager.TrackingQR((byte)functionData.TrackingTargetType, 3, 4);
                    }
                    break;
                case AIFunctionName.GetQRAndDroneProperty:
                    float qrX = 0,
                        qrY = 0,
                        qrH = 0,
                        dis = 0;
                    // Reports the last stored QR or mark result, or zeros when no drone is linked.
                    if (LinkedPlane != null)
                    {
                        qrX = m_QROrMarkResult[0];
                        qrY = m_QROrMarkResult[1];
                        qrH = m_QROrMarkResult[2];
                        dis = m_QROrMarkResult[3];
                    }
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType, FuncReturnValue = $"{qrX},{qrY},{qrH},{dis}" });
                    break;
                case AIFunctionName.CoordinateDrawingFrame:
                    // Position must be four integers "x1,y1,x2,y2"; for example "10,20,110,70"
                    // draws a 100 by 50 frame at (10, 20). A malformed value yields all zeros. The
                    // frame is labelled with the block's Data, and the block replies whether or
                    // not a video player exists.
                    RealMachinePositionParse(functionData.Position, 4, out int[] vector);
                    VideoPlayer videoPlayer = FindObjectOfType<VideoPlayer>();
                    if (videoPlayer)
                    {
                        RectParams param = new RectParams
                        {
                            position = new Vector2(vector[0], vector[1]),
                            width = vector[2] - vector[0],
                            height = vector[3] - vector[1],

                            rect_name = functionData.Data,
                        };

                        videoPlayer.UpdateRectTarget(new[] { param });
                    }
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType });
                    break;
                case AIFunctionName.DeleteImageFrame:
                    VideoPlayer videoPlayer2 = FindObjectOfType<VideoPlayer>();
                    if (videoPlayer2)
                    {
                        videoPlayer2.CloseRectTarget();
                    }
                    SendWebMessage(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType });
                    break;
                case AIFunctionName.CameraLineWalking:
                    m_CameraLineWalking = true;
                    faceTrackingHoverTime = 500;
                    UpdateAIEmbedCommands_ReadMachine(functionData, faceTrackingHoverTime);
                    m_LineWalkingReturnData.ClassType = functionData.ClassType;
                    m_LineWalkingReturnData.FuncType = functionData.FuncType;
                    m_LineWalkingReturnData.EmbedId = functionData.EmbedId;
                    ledControlFlag = (byte)functionData.LineColor;
                    // The walking direction is carried in the block's Radius field and truncated
                    // to a byte.
                    byte walkingDirection = (byte)functionData.Radius;
                    LinkedManager.LineWalking(11, (uint)functionData.Distance, (uint)faceTrackingHoverTime, ledControlFlag, walkingDirection);
                    break;
                // These two variants take the QR size, and for degree aiming also the angle, from
                // the block instead of the defaults.
                case AIFunctionName.IdentifyQRCodeWithRadius:
                    qrSize = functionData.Radius;
                    m_QRRecognising = true;
                    m_QRRecogniteReturnData.ClassType = functionData.ClassType;
                    m_QRRecogniteReturnData.FuncType = functionData.FuncType;
                    LinkedManager.QRRecogniteDeal(5, 1, qrSize, 0, functionData.TrackingTargetType, 2, qrDetectionAngle);
                    break;
                case AIFunctionName.AimingQRCodeToDegree:
                    qrSize = functionData.Radius;
                    qrDetectionAngle = functionData.Angle;
                    m_QRRecognising = true;
                    m_QRRecogniteReturnData.ClassType = functionData.ClassType;
                    m_QRRecogniteReturnData.FuncType = functionData.FuncType;
                    LinkedManager.QRRecogniteDeal(5, 1, qrSize, 0, functionData.TrackingTargetType, 3, qrDetectionAngle);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Starts an AI block's embedded command. A basic-class embed sets the LED colour and mode
        /// with duration 0; an emitter-class embed starts a multi-loop laser. The duration argument
        /// is not used by either branch.
        /// </summary>
        private void UpdateAIEmbedCommands_ReadMachine(FunctionData functionData, short duration)
        {
            if (functionData.EmbedId <= 1000000)
            {
                return;
            }

            ProgrammingClassName programmingClassName = (ProgrammingClassName)(ushort)(functionData.EmbedId / 10000);
            switch (programmingClassName)
            {
                case ProgrammingClassName.BasicFunctions:
                    RealMachineColorParse(functionData.LightColor, out byte r, out byte g, out byte b);
                    MAV_RGB_STATUS mav_RGB_STATUS = RealMachineLightEffectModeParse(functionData.LightEffectMode);
                    mavlink_formation_cmd_t formation_Cmd_T = CommunicationMgr.MavLink.GetFormationCmd_Set_RGB(0, FormationCmdMode.Program, r, g, b, mav_RGB_STATUS, LinkedPlaneId, LinkedPlaneId);
                    LinkedPlane?.TCP_SendML(formation_Cmd_T, true);
                    break;
                case ProgrammingClassName.EmitterFunctions:
                    m_MultiLoopLaser = true;
                    // Frequency is clamped to 1–14 and loops to 1–255 before the byte cast, so a
                    // frequency of 20 is sent as 14.
                    byte frequency = (byte)Mathf.Clamp(functionData.Frequency, 1, 14);
                    byte loops = (byte)Mathf.Clamp(functionData.LaserLoops, 1, 255);
                    mavlink_plane_command_t laserCommand = CommunicationMgr.MavLink.Plane_Cmd_MultiLoopLaser(LinkedPlaneId, frequency, loops);
                    LinkedPlane?.TCP_SendML(laserCommand, true);
                    break;
            }
        }

        /// <summary>
        /// Sends the real-drone laser command for an emitter block and records it with the block so
        /// a plane ack can complete it. FireMultiLaser and unknown types build no command: they are
        /// recorded with cmd 0 and not sent.
        /// </summary>
        private void RunEmitterRealMachineFunction(FunctionData functionData)
        {
            EmitterFunctionName funcType = (EmitterFunctionName)functionData.FuncType;
            mavlink_plane_command_t plane_Command_T = default;
            switch (funcType)
            {
                case EmitterFunctionName.SetFrequency:
                    // Firing and frequency changes set the laser flag so Land stops the laser.
                    // StopLaser clears it because the laser is already stopped.
                    m_MultiLoopLaser = true;
                    byte frequency = (byte)Mathf.Clamp(functionData.Frequency, 1, 14);
                    plane_Command_T = CommunicationMgr.MavLink.Plane_Cmd_MultiLaser(LinkedPlaneId, frequency);
                    break;
                case EmitterFunctionName.FireSingleLaser:
                    m_MultiLoopLaser = true;
                    plane_Command_T = CommunicationMgr.MavLink.Plane_Cmd_SingleLaser(LinkedPlaneId);
                    break;
                case EmitterFunctionName.StopLaser:
                    m_MultiLoopLaser = false;
                    plane_Command_T = CommunicationMgr.MavLink.Plane_Cmd_StopLaser(LinkedPlaneId, 1);
                    break;
            }

            m_MediaLaserInfoList.Add(new MediaLaserInfo(plane_Command_T, functionData));

            if (plane_Command_T.cmd != 0)
            {
                LinkedPlane?.TCP_SendML(plane_Command_T, true);
            }
        }

        /// <summary>
        /// Sends the real-drone camera or media command for a media block and records it with the
        /// block for OnPlaneAck or OnPlaneExtendAck to complete.
        /// </summary>
        private void RunMediaRealMachineFunction(FunctionData functionData)
        {
            MediaFunctionName funcType = (MediaFunctionName)functionData.FuncType;
            mavlink_plane_command_t plane_Command_T = default;
            switch (funcType)
            {
                case MediaFunctionName.CameraAngle:
                    DroneProgramming.Direction direction = DirectionParse(functionData.Direction);
                    ushort angle = (ushort)functionData.Angle;
                    // Up sends camera command type 5 and any other direction type 6, each with the
                    // block's angle.
                    byte cameraAngleCommandType = direction == DroneProgramming.Direction.Up ? (byte)5 : (byte)6;
                    plane_Command_T = CommunicationMgr.MavLink.Plane_Cmd_Pitch(LinkedPlaneId, cameraAngleCommandType, angle);
                    break;
                case MediaFunctionName.TakePhoto:
                    // With memory low no photo is sent; a 2.5-second warning shows and the block
                    // is reported complete straight away.
                    if (DroneManager.LowMemory)//内存不足
                    {
                        DateTime dateTime = DateTime.Now;
                        GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("50113"), () => (DateTime.Now - dateTime).TotalSeconds >= 2.5d, TipItem.TipsLevel.Warning);
                        OnCompleteCallback(functionData)();
                    }
                    else
                    {
                        plane_Command_T = CommunicationMgr.MavLink.Plane_Cmd_TAKE_PHOTO(LinkedPlaneId);
                    }
                    break;
                case MediaFunctionName.Recording:
                    // Only starting a recording is blocked by low memory. Stopping always sends
                    // the end-record command.
                    if (DroneManager.LowMemory && functionData.SwitchOn)//内存不足且开启录屏时提醒
                    {
                        DateTime dateTime = DateTime.Now;
                        GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("50113"), () => (DateTime.Now - dateTime).TotalSeconds >= 2.5d, TipItem.TipsLevel.Warning);
                        OnCompleteCallback(functionData)();
                    }
                    else
                    {
                        // The flag follows the switch so LowMemoryWarning and Land know whether a
                        // recording is running.
                        m_VideoRecording = functionData.SwitchOn;
                        plane_Command_T = functionData.SwitchOn ? CommunicationMgr.MavLink.Plane_Cmd_VIDEO_BeginRecord(LinkedPlaneId) : CommunicationMgr.MavLink.Plane_Cmd_VIDEO_EndRecord(LinkedPlaneId);
                    }
                    break;
                case MediaFunctionName.CameraReset:
                    plane_Command_T = CommunicationMgr.MavLink.Plane_Cmd_Pitch(LinkedPlaneId, 4, 0);
                    break;
            }

            m_MediaLaserInfoList.Add(new MediaLaserInfo(plane_Command_T, functionData));

            if (plane_Command_T.cmd != 0)
            {
                LinkedPlane?.TCP_SendML(plane_Command_T, true);
            }
        }

        /// <summary>
        /// Adds a block's embedded command to a formation command passed by reference, before it is
        /// sent. An embedded light is packed into param4. An embedded laser is sent at once as its
        /// own plane command.
        /// </summary>
        private void UpdateEmbedCommands_RealMachine(ref mavlink_formation_cmd_t formationCommand, FunctionData functionData)
        {
            if (functionData.EmbedId <= 1000000)
            {
                return;
            }

            ProgrammingClassName programmingClassName = (ProgrammingClassName)(ushort)(functionData.EmbedId / 10000);
            switch (programmingClassName)
            {
                case ProgrammingClassName.BasicFunctions:
                    m_ModifyFlightLight = true;
                    RealMachineColorParse(functionData.LightColor, out byte r, out byte g, out byte b);
                    MAV_RGB_STATUS mav_RGB_STATUS = RealMachineLightEffectModeParse(functionData.LightEffectMode);
                    formationCommand.param4 = GetEmbedRGBValue(mav_RGB_STATUS, r, g, b);
                    break;
                case ProgrammingClassName.EmitterFunctions:
                    m_MultiLoopLaser = true;
                    byte frequency = (byte)Mathf.Clamp(functionData.Frequency, 1, 14);
                    byte loops = (byte)Mathf.Clamp(functionData.LaserLoops, 1, 255);
                    mavlink_plane_command_t laserCommand = CommunicationMgr.MavLink.Plane_Cmd_MultiLoopLaser(LinkedPlaneId, frequency, loops);
                    LinkedPlane?.TCP_SendML(laserCommand, true);
                    break;
            }
        }

        #region 发规控制类指令(其他控制类指令暂不添加到列表内)
        private void RealMachineAllCommandClear()
        {
            AllCommandClearEventArgs ace = AllCommandClearEventArgs.Create(ProgramDroneStatus.Land);
            GameEntry.Event.Fire(this, ace);
        }
        #endregion 

        /// <summary>
        /// Ends a real-drone run. It drops pending command records, stops coroutines and AI
        /// detection, and replaces the result queues and templates. Then, for each feature flag, it
        /// schedules one stop or restore call, each 0.2 seconds after the previous. With shutdown
        /// true it also turns the LEDs off and restores video resolution and laser reception from
        /// settings. The land argument is not read.
        /// </summary>
        private void Land(bool shutdown, bool land)
        {
            m_NormalFormationInfoList.Clear();
            m_AbnormalFormationInfoList.Clear();
            m_MediaLaserInfoList.Clear();

            if (m_QRLandingCoroutine != null)
            {
                StopCoroutine(m_QRLandingCoroutine);
            }
            m_QRLandingCoroutine = null;

            m_HitByLaser = false;

            // New queue instances replace the old ones, discarding any results still waiting to be
            // sent.
            m_MsgListenerResultQueue = new ConcurrentQueue<FunctionReturnData>();
            m_PoseAndPictureResultQueue = new ConcurrentQueue<FunctionReturnData>();
            m_ColorRecognizeReturnData = m_QRRecogniteReturnData = m_QRFunctionReturnData = m_MarkFunctionReturnData = m_LineWalkingReturnData = default;

            if (m_SingleProgramAI)
            {
                m_SingleProgramAI.StopTractDetect();
            }

            if (m_ObstacleCoroutine != null)
            {
                StopCoroutine(m_ObstacleCoroutine);
            }
            m_ObstacleCoroutine = null;

            // The previous cleanup or start-up sequence is killed so its delayed calls cannot
            // interleave with the new ones.
            m_CommandSequence?.Kill();
            m_CommandSequence = DOTween.Sequence();

            // The delay grows by 0.2 seconds for each scheduled call. Join starts every tween at
            // the sequence start, so the accumulating delays space the drone calls 0.2 seconds
            // apart; for example with QR recognition and laser active, recognition stops at 0.2 s
            // and the laser at 0.4 s.
            float duration = 0;

            if (m_QRRecognising)
            {
                duration += 0.2f;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    // A zero-duration recognition request ends any pending QR recognition.
                    LinkedManager.QRRecogniteDeal(0, 1, 20, 0, 2, 0, 0);
                });
                m_CommandSequence.Join(tween);
            }

            if (m_MultiLoopLaser)
            {
                duration += 0.2f;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.StopLaser();
                });
                m_CommandSequence.Join(tween);
            }

            // Avoidance is restored only when the run changed it away from the saved setting. The
            // setting's value is captured in the closure.
            bool avoidance = GameEntry.Setting.GetBool("AutoAvoidance", false);
            if (m_ModifyAvoidance != avoidance)
            {
                duration += 0.2f;
                m_ModifyAvoidance = avoidance;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.EnableOrDisableAvoidance(avoidance);
                });
                m_CommandSequence.Join(tween);
            }

            if (m_VideoRecording)
            {
                duration += 0.2f;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.PlaneStopRecording();
                });
                m_CommandSequence.Join(tween);
            }

            if (m_QRCodeSwitchOn)
            {
                duration += 0.2f;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.SwitchQRCode(false);
                });
                m_CommandSequence.Join(tween);
            }

            if (m_TrackingQR)
            {
                duration += 0.2f;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.TrackingQR(20, 0, 0);
                });
                m_CommandSequence.Join(tween);
            }

            if (m_FlowLineWalking)
            {
                duration += 0.2f;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.LineWalking(10, 0, 0, 255, 0);
                });
                m_CommandSequence.Join(tween);
            }

            if (m_CameraLineWalking)
            {
                duration += 0.2f;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.LineWalking(20, 0, 0, 255, 0);
                });
                m_CommandSequence.Join(tween);
            }

            if (m_MarkRecognising)
            {
                duration += 0.2f;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.MarkRecognise(20);
                });
                m_CommandSequence.Join(tween);
            }

            if (m_ModifyFlightLight)
            {
                duration += 0.2f;
                // LightIntensity 0, or any shutdown, switches the LEDs off. Otherwise the saved
                // brightness level is reapplied.
                int lightMode = GameEntry.Setting.GetInt("LightIntensity", 2);
                if (lightMode == 0 | shutdown)
                {
                    Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                    {
                        LinkedManager.EnableOrDisableLed(0);
                    });
                    m_CommandSequence.Join(tween);
                }
                else
                {
                    Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                    {
                        LinkedManager.SetRGBBrightness((byte)lightMode);
                    });
                    m_CommandSequence.Join(tween);
                }
            }

            if (shutdown)
            {
                duration += 0.2f;
                // VideoResolution true is sent as resolution type 0 and false as 1, undoing the
                // type 2 chosen at initialisation.
                bool definitionHigher = GameEntry.Setting.GetBool("VideoResolution", true);
                byte resolutionType = definitionHigher ? (byte)0 : (byte)1;
                Tween tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.SwitchVideoResolution(resolutionType);
                });
                m_CommandSequence.Join(tween);

                duration += 0.2f;
                bool laserReception = GameEntry.Setting.GetBool("DroneLaser", false);
                tween = DOTweenUtility.SingleDOTweenTo(duration, () =>
                {
                    LinkedManager.OpenOrCloseReserveLaser(laserReception);
                });
                m_CommandSequence.Join(tween);
            }

            // Flags are cleared only after the calls are scheduled. The closures hold their own
            // captured values and do not read the flags.
            m_CommandSequence.Play();
            m_ModifyFlightLight = m_MultiLoopLaser = m_QRRecognising = m_VideoRecording = m_QRCodeSwitchOn = m_TrackingQR = m_FlowLineWalking = m_CameraLineWalking = m_MarkRecognising = m_IdentifyResult = false;
            m_IdentifyPicturePosition[0] = m_IdentifyPicturePosition[1] = m_IdentifyPicturePosition[2] = m_IdentifyPicturePosition[3] = 0;
            m_QROrMarkResult[0] = m_QROrMarkResult[1] = m_QROrMarkResult[2] = m_QROrMarkResult[3] = 0;
            m_QRLandStatusComplete = false;
            m_QRLandStatus = QRLandStatus.None;
        }

        #region Parse
        /// <summary>
        /// Parses "r,g,b" into bytes. Null, text without a comma, or anything other than three
        /// parts leaves black (0, 0, 0). byte.Parse throws for values such as "300" or non-numeric
        /// parts.
        /// </summary>
        private void RealMachineColorParse(string value, out byte r, out byte g, out byte b)
        {
            r = g = b = 0;
            if (string.IsNullOrEmpty(value) || !value.Contains(","))
            {
                return;
            }

            string[] temp = value.Split(',');
            if (temp.Length != 3)
            {
                return;
            }

            r = byte.Parse(temp[0]);
            g = byte.Parse(temp[1]);
            b = byte.Parse(temp[2]);
        }

        /// <summary>
        /// Parses a comma-separated list of exactly length integers into a new array. Wrong counts
        /// or missing commas leave all zeros, and each part that fails int.TryParse stays 0.
        /// </summary>
        private void RealMachinePositionParse(string position, int length, out int[] vector)
        {
            vector = new int[length];
            if (string.IsNullOrEmpty(position) || !position.Contains(","))
            {
                return;
            }

            string[] temp = position.Split(',');
            if (temp.Length != length)
            {
                return;
            }

            for (int i = 0; i < length; i++)
            {
                int.TryParse(temp[i], out vector[i]);
            }
        }

        /// <summary>
        /// Packs colour and mode into one int as r + g&lt;&lt;8 + b&lt;&lt;16 + status&lt;&lt;24;
        /// for example r 255, g 16, b 1 gives 69887 plus the status shifted into the top byte. A
        /// status of 128 or more sets the sign bit.
        /// </summary>
        private int GetEmbedRGBValue(MAV_RGB_STATUS status, byte r, byte g, byte b)
        {
            int value = 0;
            byte sValue = (byte)status;
            value += r;
            value += (g << 8);
            value += (b << 16);
            value += (sValue << 24);
            return value;
        }

        /// <summary>
        /// Maps a direction to the axis command and puts the sign on the distance: back, right and
        /// down negate it, so right 50 becomes left/right -50. Any other direction returns a
        /// default command with cmd 0, which callers do not send.
        /// </summary>
        private mavlink_formation_cmd_t RealMachineMoveByDirection(DroneProgramming.Direction direction, short distance, short speed)
        {
            return direction switch
            {
                DroneProgramming.Direction.Forward => CommunicationMgr.MavLink.GetFormationCmd_FORWARD_BACK(speed, FormationCmdMode.Program, distance, LinkedPlaneId, LinkedPlaneId),
                DroneProgramming.Direction.Back => CommunicationMgr.MavLink.GetFormationCmd_FORWARD_BACK(speed, FormationCmdMode.Program, (short)(-distance), LinkedPlaneId, LinkedPlaneId),
                DroneProgramming.Direction.Left => CommunicationMgr.MavLink.GetFormationCmd_LEFT_RIGHT(speed, FormationCmdMode.Program, distance, LinkedPlaneId, LinkedPlaneId),
                DroneProgramming.Direction.Right => CommunicationMgr.MavLink.GetFormationCmd_LEFT_RIGHT(speed, FormationCmdMode.Program, (short)(-distance), LinkedPlaneId, LinkedPlaneId),
                DroneProgramming.Direction.Up => CommunicationMgr.MavLink.GetFormationCmd_UP_DOWN(speed, FormationCmdMode.Program, distance, LinkedPlaneId, LinkedPlaneId),
                DroneProgramming.Direction.Down => CommunicationMgr.MavLink.GetFormationCmd_UP_DOWN(speed, FormationCmdMode.Program, (short)(-distance), LinkedPlaneId, LinkedPlaneId),
                _ => default,
            };
        }

        private static DIRECTION_OF_MOTION RealMachineMotionParse(string value)
        {
            // Unknown or null names fall back to forward motion.
            return value switch
            {
                "Forward" => DIRECTION_OF_MOTION.DIRECTION_FORWARD,
                "Back" => DIRECTION_OF_MOTION.DIRECTION_BACK,
                "Left" => DIRECTION_OF_MOTION.DIRECTION_LEFT,
                "Right" => DIRECTION_OF_MOTION.DIRECTION_RIGHT,
                "Up" => DIRECTION_OF_MOTION.DIRECTION_UP,
                "Down" => DIRECTION_OF_MOTION.DIRECTION_DOWN,
                _ => DIRECTION_OF_MOTION.DIRECTION_FORWARD,
            };
        }

        private static MAV_RGB_STATUS RealMachineLightEffectModeParse(string value)
        {
            // Null or empty text maps to breathing. A name that is not a LightEffectMode member
            // makes Enum.Parse throw.
            LightEffectMode lightEffectMode = string.IsNullOrEmpty(value) ? LightEffectMode.Bln : (LightEffectMode)Enum.Parse(typeof(LightEffectMode), value);
            return lightEffectMode switch
            {
                LightEffectMode.Bln => MAV_RGB_STATUS.BREATHING,
                LightEffectMode.LightOff => MAV_RGB_STATUS.OFF,
                LightEffectMode.LightOn => MAV_RGB_STATUS.ON,
                LightEffectMode.Colorful => MAV_RGB_STATUS.COLOR,
                LightEffectMode.Flicker => MAV_RGB_STATUS.FAST_BLINK,
                _ => MAV_RGB_STATUS.OFF,
            };
        }
        #endregion

        #region ILMessage Listenners
        /// <summary>
        /// Marks the drone as hit by a laser unless the report came from the linked drone itself.
        /// The UTF-8 payload has its null characters removed, and the text before the first '-' is
        /// compared with the linked drone's SN. An empty payload is ignored, and an empty prefix
        /// still counts as a hit.
        /// </summary>
        private void GetLaserHit(mavlink_plane_ack_extend_t ack_extend_t)
        {
            if (ack_extend_t.extend == null || ack_extend_t.extend.Length == 0)
            {
                return;
            }
            string text = Encoding.UTF8.GetString(ack_extend_t.extend).Replace("\0", null);
            string sN = text.Split("-".ToCharArray())[0];

            if (!string.IsNullOrEmpty(sN))
            {
                if (LinkedPlane?.NetDevice.SN == sN)
                {
                    return;
                }
            }

            m_HitByLaser = true;
        }

        /// <summary>
        /// Completes blocks from formation command acks. Result 1 is ignored. During QR landing any
        /// other result advances the landing step. Otherwise the command is looked up by cmd and
        /// token: results 255, 241 and 242 complete its block, while 240 gives it a new token and
        /// queues it for resending. Other results leave the entry waiting.
        /// </summary>
        private void OnFormationAck(mavlink_formation_cmd_ack_t t, EndPoint endPoint)
        {
            Debug.Log($"formation_ack:cmd={t.cmd},token={t.token},result={t.result}");

            if (t.result == 1)
            {
                return;
            }

            if (RunningQRLand)
            {
                m_QRLandStatusComplete = true;
                // The pre-increment updates the field itself. Clamp then keeps it from going past
                // Land, and the result is stored back.
                m_QRLandStatus = (QRLandStatus)Mathf.Clamp((byte)++m_QRLandStatus, 0, (byte)QRLandStatus.Land);
                return;
            }

            if (m_NormalFormationInfoList.Count == 0)
                return;

            // Both cmd and token must match, so a repeated command type is still paired with the
            // right block.
            int index = m_NormalFormationInfoList.FindIndex(info => info.FormationCmd.cmd == t.cmd && info.FormationCmd.token == t.token);
            if (index < 0)
            {
                Debug.Log($"当前飞行命令信息列表内找不到cmd={t.cmd},token={t.token}的数据，不能执行下一个积木!");
                return;
            }

            var info = m_NormalFormationInfoList[index];
            FunctionData functionData = info.FunctionData;
            if (t.result == 255 || t.result == 241 || t.result == 242)
            {
                //无效动作
                m_NormalFormationInfoList.RemoveAt(index);
                // Contains compares the struct's field values. They match because the same updated
                // copy went into both lists when result 240 was handled.
                if (m_AbnormalFormationInfoList.Contains(info))
                {
                    mavlink_formation_cmd_t formation_Cmd_T = info.FormationCmd;
                    Debug.Log($"飞机恢复正常后，移除异常飞行命令信息内的数据,cmd={formation_Cmd_T.cmd},token={formation_Cmd_T.token}");
                    m_AbnormalFormationInfoList.Remove(info);
                }

                if (t.result == 241)
                {
                    DateTime dateTime = DateTime.Now;
                    string text = GameEntry.Localization.GetString("90037");
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dateTime).TotalSeconds >= 2.5d, TipItem.TipsLevel.Warning);
                }
                else if (t.result == 242)
                {
                    DateTime dateTime = DateTime.Now;
                    // The tip's minimum height is 30 for flip and bounce commands and 1 for any
                    // other command.
                    byte minHeight = t.cmd == (byte)MAV_FORM_CMD.CMD_FLIP || t.cmd == (byte)MAV_FORM_CMD.CMD_BOUNCE ? (byte)30 : (byte)1;
                    string text = string.Format(GameEntry.Localization.GetString("90038"), minHeight);
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dateTime).TotalSeconds >= 2.5d, TipItem.TipsLevel.Warning);
                }

                m_MsgListenerResultQueue.Enqueue(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType });
            }
            else if (t.result == 240)
            {
                mavlink_formation_cmd_t formation_Cmd_T = info.FormationCmd;
                // The shared token counter is post-incremented, so this command takes the current
                // value and the next command gets a new one. The copy is written back to the
                // normal list so the resent command's ack can still be matched.
                formation_Cmd_T.token = CommunicationMgr.MavLink.formationToken++;
                info.FormationCmd = formation_Cmd_T;
                m_NormalFormationInfoList[index] = info;
                m_AbnormalFormationInfoList.Add(info);
                Debug.Log($"飞机异常时，向异常飞行命令信息列表添加数据,cmd={formation_Cmd_T.cmd},token={formation_Cmd_T.token}");
            }
        }

        /// <summary>
        /// Completes laser and media blocks from plane acks matched by cmd and token. The entry is
        /// always removed, but a page result is queued only for commands 7 and 8.
        /// </summary>
        private void OnPlaneAck(mavlink_plane_ack_t t, EndPoint endPoint)
        {
            Debug.Log($"plane_ack:cmd={t.cmd},token={t.token},result={t.result}");

            if (m_MediaLaserInfoList.Count <= 0)
            {
                return;
            }

            int index = m_MediaLaserInfoList.FindIndex(info => info.PlaneCmd.cmd == t.cmd && info.PlaneCmd.token == t.token);
            if (index < 0)
            {
                Debug.Log($"当前激光、相机角度、拍照录像命令信息列表内找不到cmd={t.cmd},token={t.token}的数据，不能执行下一个积木!");
                return;
            }

            FunctionData functionData = m_MediaLaserInfoList[index].FunctionData;
            m_MediaLaserInfoList.RemoveAt(index);

            if (t.cmd == 7 || t.cmd == 8)
            {
                m_MsgListenerResultQueue.Enqueue(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType });
            }
        }

        /// <summary>
        /// Handles extended plane acks, only in real-machine mode; otherwise it just clears the hit
        /// latch. Command 7 carries laser-hit reports. Commands 5 and 6 complete a media entry,
        /// with a warning tip first when the result is 3.
        /// </summary>
        private void OnPlaneExtendAck(mavlink_plane_ack_extend_t t, EndPoint endPoint)
        {
            if (!IsRunRealMachine)
            {
                m_HitByLaser = false;
                return;
            }

            Debug.Log($"plane_extend_ack:cmd={t.cmd},token={t.token},result={t.result}");

            if (t.cmd == 7)
            {
                GetLaserHit(t);
                return;
            }

            if (t.cmd == 5 || t.cmd == 6)
            {
                if (t.result == 3)
                {
                    DateTime dateTime = DateTime.Now;
                    string text = GameEntry.Localization.GetString("50115");
                    GameEntry.ShowMessageMgr.ShowTip(text, () => (DateTime.Now - dateTime).TotalSeconds >= 2.5d, TipItem.TipsLevel.Warning);
                }

                if (m_MediaLaserInfoList.Count <= 0)
                {
                    return;
                }

                // This lookup matches on cmd alone, so the first recorded command of that type is
                // completed, whatever its token.
                int index = m_MediaLaserInfoList.FindIndex(info => info.PlaneCmd.cmd == t.cmd);
                if (index < 0)
                {
                    Debug.Log($"当前激光、相机角度、拍照录像命令信息列表内找不到cmd={t.cmd},token={t.token}的数据，不能执行下一个积木!");
                    return;
                }

                FunctionData functionData = m_MediaLaserInfoList[index].FunctionData;
                m_MediaLaserInfoList.RemoveAt(index);
                m_MsgListenerResultQueue.Enqueue(new FunctionReturnData { ClassType = functionData.ClassType, FuncType = functionData.FuncType });
            }
        }

        /// <summary>
        /// A line-walking ack ends the walk. Way colour 0 or 255 clears the flow flag; any other
        /// value clears the camera flag. The stored template is then queued as the block's result.
        /// </summary>
        private void OnLineWalkingAck(mavlink_line_walking_t t, EndPoint endPoint)
        {
            if (t.way_color == 0 || t.way_color == 255)
            {
                m_FlowLineWalking = false;
            }
            else
            {
                m_CameraLineWalking = false;
            }

            m_MsgListenerResultQueue.Enqueue(m_LineWalkingReturnData);
            m_LineWalkingReturnData = default;
        }

        /// <summary>
        /// Fills the stored colour block's return value as "r,g,b" and queues it. The template is
        /// then reset for the next request.
        /// </summary>
        private void OnColorRecognizeAck(mavlink_colorrecog_t t, EndPoint endPoint)
        {
            m_ColorRecognizeReturnData.FuncReturnValue = $"{t.r},{t.g},{t.b}";
            m_MsgListenerResultQueue.Enqueue(m_ColorRecognizeReturnData);
            m_ColorRecognizeReturnData = default;
        }

        /// <summary>
        /// Handles QR recognition updates. Status 1 or below counts as still searching and zeros
        /// the stored result. A higher status ends recognition and either advances a QR landing or
        /// stores the result and completes the block.
        /// </summary>
        private void OnQRRecognite(mavlink_qrrecognite_deal_t deal, EndPoint endPoint)
        {
            if (deal.status <= 1)
            {
                m_QROrMarkResult[0] = m_QROrMarkResult[1] = m_QROrMarkResult[2] = m_QROrMarkResult[3] = 0;
                return;
            }

            m_QRRecognising = false;

            if (RunningQRLand)
            {
                m_QRLandStatusComplete = true;
                m_QRLandStatus = (QRLandStatus)Mathf.Clamp((byte)++m_QRLandStatus, 0, (byte)QRLandStatus.Land);
                return;
            }

            // Only mode 2 (identify) updates the latched result, to true for status 2 or 3. Other
            // modes keep the previous value.
            m_IdentifyResult = deal.mode == 2 ? (deal.status == 2 || deal.status == 3) : m_IdentifyResult;
            // Offsets are multiplied by 100 and rounded; for example x_com 0.123 is stored as 12.
            // The yaw is stored as is.
            m_QROrMarkResult[0] = Mathf.RoundToInt(deal.x_com * 100);
            m_QROrMarkResult[1] = Mathf.RoundToInt(deal.y_com * 100);
            m_QROrMarkResult[2] = Mathf.RoundToInt(deal.z_com * 100);
            m_QROrMarkResult[3] = deal.yaw_com;

            m_MsgListenerResultQueue.Enqueue(m_QRRecogniteReturnData);
            m_QRRecogniteReturnData = default;
        }

        /// <summary>
        /// Completes camera-based mark and QR blocks by the ack's type. Mark and QR types also
        /// store the result flag and the scaled position and angle. Types 1 and 3 only end QR
        /// tracking and queue the stored template.
        /// </summary>
        private void OnQROrMarkAck(mavlink_camera_t t, EndPoint endPoint)
        {
            switch (t.type)
            {
                case 0://Mark
                    m_MarkRecognising = false;
                    m_IdentifyResult = (t.result == 1);
                    m_QROrMarkResult[0] = Mathf.RoundToInt(t.x * 100f);
                    m_QROrMarkResult[1] = Mathf.RoundToInt(t.y * 100f);
                    m_QROrMarkResult[2] = Mathf.RoundToInt(t.z * 100f);
                    m_QROrMarkResult[3] = t.angle;
                    m_MsgListenerResultQueue.Enqueue(m_MarkFunctionReturnData);
                    m_MarkFunctionReturnData = default;
                    break;
                case 1://TrackingQR
                    m_TrackingQR = false;
                    m_MsgListenerResultQueue.Enqueue(m_QRFunctionReturnData);
                    m_QRFunctionReturnData = default;
                    break;
                case 2://QR
                    m_TrackingQR = false;
                    m_IdentifyResult = (t.result == 1);
                    m_QROrMarkResult[0] = Mathf.RoundToInt(t.x * 100f);
                    m_QROrMarkResult[1] = Mathf.RoundToInt(t.y * 100f);
                    m_QROrMarkResult[2] = Mathf.RoundToInt(t.z * 100f);
                    m_QROrMarkResult[3] = t.angle;
                    m_MsgListenerResultQueue.Enqueue(m_QRFunctionReturnData);
                    m_QRFunctionReturnData = default;
                    break;
                case 3:
                    m_TrackingQR = false;
                    m_MsgListenerResultQueue.Enqueue(m_QRFunctionReturnData);
                    m_QRFunctionReturnData = default;
                    break;
            }
        }
        #endregion

        #endregion

        #region Definition
        /// <summary>
        /// Pairs a sent formation command with the block that produced it, so an ack's cmd and
        /// token can be traced back to the block to report.
        /// </summary>
        public struct FormationInfo
        {
            public mavlink_formation_cmd_t FormationCmd;
            public FunctionData FunctionData;

            public FormationInfo(mavlink_formation_cmd_t formationCmd, FunctionData functionData)
            {
                FormationCmd = formationCmd;
                FunctionData = functionData;
            }
        }

        /// <summary>
        /// Pairs a sent plane command with its block, so a plane ack can be traced back to the
        /// block to report.
        /// </summary>
        public struct MediaLaserInfo
        {
            public mavlink_plane_command_t PlaneCmd;
            public FunctionData FunctionData;

            public MediaLaserInfo(mavlink_plane_command_t planeCmd, FunctionData functionData)
            {
                PlaneCmd = planeCmd;
                FunctionData = functionData;
            }

        }

        /// <summary>
        /// Steps of a QR landing in the order they run. Ack handlers move to the next step by
        /// incrementing the value and clamping at Land, so the member order must match the landing
        /// sequence.
        /// </summary>
        private enum QRLandStatus : byte
        {
            None,
            AlignQR,
            MoveDown,
            AlignQRAgain,
            Land
        }
        #endregion
    }
}
