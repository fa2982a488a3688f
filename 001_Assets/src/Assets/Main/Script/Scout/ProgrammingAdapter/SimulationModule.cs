/*
 * Plays back a precomputed dance-step file on simulated drone entities. ShowSimulationDrones loads
 * per-drone, per-frame arrays into a DanceStep and requests one drone entity per row. The
 * ShowEntitySuccess handler collects each spawned Drone into DroneList in event order, and that
 * order is used as the row index. While Playing, OnUpdate advances the frame, and
 * DraggingSimulationProgress jumps to the frame for a 0–1 progress value. Both paths go through
 * UpdateDronesDanceStep, which moves, rotates and colours each drone and shows a warning sphere
 * when a drone leaves the flight range or comes too close to another. Initialize must run first to
 * subscribe the event and create the camera; Shutdown undoes both.
 */
using System;
using System.Collections.Generic;
using GameFramework.Event;
using UnityEngine;
using UnityGameFramework.Runtime;
using Utility = GameFramework.Utility;

namespace GameMain
{
    /// <summary>
    /// The first index of every 2D array is the drone and the second is the frame, and the
    /// constructor sizes them all alike. DanceStepId has one entry per drone. The file's y and z
    /// are swapped when Unity positions are built, so z is the height. yaw is divided by 100 to get
    /// degrees, so 9000 means 90°.
    /// </summary>
    [Serializable]
    public struct DanceStep
    {
        public float[,] x; //x坐标
        public float[,] y; //y坐标
        public float[,] z; //z坐标
        public Byte[,] r; //灯光颜色r值
        public Byte[,] g; //灯光颜色g值
        public Byte[,] b; //灯光颜色b值
        public Int16[,] yaw; //偏航
        public Byte[,] ctr; //控制器指令
        public int[] DanceStepId; //舞步ID(1,2,3,4)
        public DanceStep(int droneCount, int frameCount)
        {
            x = new float[droneCount, frameCount];
            y = new float[droneCount, frameCount];
            z = new float[droneCount, frameCount];
            r = new Byte[droneCount, frameCount];
            g = new Byte[droneCount, frameCount];
            b = new Byte[droneCount, frameCount];
            yaw = new Int16[droneCount, frameCount];
            ctr = new Byte[droneCount, frameCount];
            DanceStepId = new int[droneCount];
        }
    }

    public class SimulationModule
    {
        public enum SimulationStatus : byte
        {
            None,
            Playing, //播放中
            Paused, //暂停
        }

        //无人机管理器
        public DroneManager DroneManager
        {
            // Forwards to the global drone manager and holds no state of its own.
            get { return GameEntry.DroneMgr; }
        }

        //舞步信息
        private DanceStepInfo m_DanceStepInfo;

        //舞步文件夹路径
        private string m_DanceFolderPath;

        //模拟进度
        public float SimulationPorgress { get; private set; }

        //舞步数据
        private DanceStep m_DanceStep;

        //模拟摄像机
        private SimulationCamera m_SimulationCamera;

        //当前模拟状态
        public SimulationStatus CurrentSimulationStatus { get; private set; }

        //拖动进度条
        private bool m_DraggingSlider;

        /// <summary>
        /// Time accumulated since the last frame advance, compared against the per-frame interval
        /// in UpdateSimulationProgress.
        /// </summary>
        private float m_WaitTime; //等待运行时间
        private int m_Frame; //当前帧
        public List<Drone> DroneList { get; private set; } = new List<Drone>();
        /// <summary>
        /// Per-axis upper bounds for the out-of-range warning, set by ShowSimulationDrones from the
        /// location mode.
        /// </summary>
        private Vector3 m_FlightRange = Vector3.zero;
        /// <summary>
        /// Minimum spacing, divided by 100 before it is compared with positions, so the default 60
        /// becomes 0.6.
        /// </summary>
        private int m_MinSpace = 60;

        public void Initialize()
        {
            // The subscription has to exist before drones are shown, because DroneList is filled
            // only from these events.
            GameEntry.Event.Subscribe(ShowEntitySuccessEventArgs.EventId, ShowEntitySuccess);

            DroneList.Clear();
            SimulationPorgress = 0;

            m_WaitTime = 0f;
            m_Frame = 0;
            
            m_DanceStepInfo = default(DanceStepInfo);
            m_DanceFolderPath = null;

            m_FlightRange = Vector3.zero;
            m_MinSpace = 60;

            CurrentSimulationStatus = SimulationStatus.None;

            m_DraggingSlider = false;

            // A new camera object is created on every call and destroyed only in Shutdown, so each
            // Initialize should be paired with a Shutdown.
            GameObject cameraObject = new GameObject("SimulationCamera");
            m_SimulationCamera = cameraObject.AddComponent<SimulationCamera>();
            m_SimulationCamera.InitTeamCamera(this, Camera.main);
        }

        public void OnUpdate()
        {
            //模拟播放
            UpdateSimulationProgress();
        }

        public void Shutdown()
        {
            GameEntry.Event.Unsubscribe(ShowEntitySuccessEventArgs.EventId, ShowEntitySuccess);

            SimulationPorgress = 0;

            m_WaitTime = 0f;
            m_Frame = 0;
           
            // Drones are hidden while DroneList is still populated, before the dance data is
            // cleared further down.
            HideSimulationDrones();
          
            m_DanceStepInfo = default(DanceStepInfo);
            m_DanceFolderPath = null;

            m_FlightRange = Vector3.zero;
            m_MinSpace = 60;

            CurrentSimulationStatus = SimulationStatus.None;

            m_DraggingSlider = false;

            if (m_SimulationCamera != null)
            {
                // The camera view is restored before its GameObject is destroyed.
                m_SimulationCamera.DefaultView();
                UnityEngine.Object.Destroy(m_SimulationCamera.gameObject);
            }

            m_SimulationCamera = null;
            
            m_DanceStep = default(DanceStep);
        }

        /// <summary>
        /// 显示实体成功事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowEntitySuccess(object sender, GameEventArgs e)
        {
            ShowEntitySuccessEventArgs ne = (ShowEntitySuccessEventArgs)e;
            // Any Drone entity shown while the subscription is active is added, including ones not
            // requested by this class. Entities whose logic is not a Drone are ignored.
            Drone drone = ne.Entity.Logic as Drone;

            if (drone == null) return;

            DroneList.Add(drone);
        }

        /// <summary>
        /// 更新相机视角模式
        /// </summary>
        /// <param name="viewMode"></param>
        public void UpdateViewMode(ViewMode viewMode)
        {
            if (m_SimulationCamera) m_SimulationCamera.UpdateViewMode(viewMode);
        }

        /// <summary>
        /// 展示模拟无人机
        /// </summary>
        /// <param name="danceStepInfo"></param>
        /// <param name="danceFolderPath"></param>
        /// <param name="danceStepOffset"></param>
        /// <param name="locationMode"></param>
        public void ShowSimulationDrones(DanceStepInfo danceStepInfo, string danceFolderPath, Vector2 danceStepOffset, LocationMode locationMode, StoreMode storeMode)
        {
            m_DanceStepInfo = danceStepInfo;
            m_DanceFolderPath = danceFolderPath;

            // UWB mode allows 40×10×40; every other mode allows 8.5×4×8.5. The order is x, height,
            // z.
            m_FlightRange = locationMode == LocationMode.UWB ? new Vector3(40, 10, 40) : new Vector3(8.5f, 4, 8.5f);

            SimulationPorgress = 0;

            //隐藏已显示无人机
            HideSimulationDrones();

            m_WaitTime = 0f;
            m_Frame = 0;

            CurrentSimulationStatus = SimulationStatus.None;

            m_DanceStep = GameEntry.ExternalData.LoadDanceStepFile(m_DanceFolderPath, storeMode, danceStepOffset);

            // A file that yields no DanceStepId array spawns no drones.
            int droneCount = m_DanceStep.DanceStepId == null ? 0 : m_DanceStep.DanceStepId.Length;
            for (int i = 0; i < droneCount; i++)
            {
                //位置
                Vector3 position = new Vector3(m_DanceStep.x[i, 0], m_DanceStep.z[i, 0], m_DanceStep.y[i, 0]);
                Vector3 eulerAngles = new Vector3(0, m_DanceStep.yaw[i, 0] / 100f, 0);
                int danceStepId = m_DanceStep.DanceStepId[i];

                //实例化Drone
                DroneData droneData = DroneData.Create(30000, CampType.Player);
                droneData.Position = position;
                droneData.Rotation = Quaternion.Euler(eulerAngles);
                droneData.DanceID = danceStepId;

                GameEntry.Entity.ShowDrone(droneData);
            }
        }

        /// <summary>
        /// 移除所有模拟无人机
        /// </summary>
        public void HideSimulationDrones()
        {
            SimulationPorgress = 0;

            // Iterating backwards and checking HasEntity skips entities that have already been
            // removed elsewhere before hiding them.
            for (int i = DroneList.Count - 1; i >= 0; i--)
            {
                //隐藏模拟无人机
                if (GameEntry.Entity.HasEntity(DroneList[i].EntityId)) GameEntry.Entity.HideEntity(DroneList[i]);
            }

            DroneList.Clear();
        }

        /// <summary>
        /// 拖动滑动条进度
        /// </summary>
        /// <param name="progress"></param>
        public void DraggingSimulationProgress(float progress, bool dragging)
        {
            // The status is set to Playing even while dragging. UpdateSimulationProgress still
            // does nothing until a call arrives with dragging false.
            CurrentSimulationStatus = SimulationStatus.Playing;

            SimulationPorgress = progress;

            //是否为拖拽状态(拖拽无人机,会瞬间定位到指定位置)
            m_DraggingSlider = dragging;

            // frameCount is the last column index. With 201 frames it is 200, so progress 0.5
            // gives frame 100. Progress 1 gives 200, which resets to frame 0 and stops playback.
            // The dance data must already be loaded, otherwise x is null here.
            int frameCount = m_DanceStep.x.GetLength(1) - 1;
            m_Frame = Mathf.CeilToInt(SimulationPorgress * frameCount);

            if (m_Frame >= frameCount)
            {
                m_Frame = 0;

                CurrentSimulationStatus = SimulationStatus.None;
            }

            //无人机飞行模拟
            UpdateDronesDanceStep(m_Frame);
        }

        /// <summary>
        /// 更新运行状态
        /// </summary>
        /// <param name="status"></param>
        public void UpdateSimulationStatus(SimulationStatus status)
        {
            CurrentSimulationStatus = status;
        }

        /// <summary>
        /// 更新设置的间距
        /// </summary>
        /// <param name="minSpace"></param>
        public void UpdateMinSpace(int minSpace)
        {
            m_MinSpace = minSpace;
        }

        //更新当前模拟进度
        private void UpdateSimulationProgress()
        {
            // Nothing advances unless the status is Playing and the slider is not being dragged.
            if (CurrentSimulationStatus != SimulationStatus.Playing || m_DraggingSlider) return;

            // At a targetFrameRate of 30 the interval is about 0.0167 s. With the value -1 the
            // interval is negative, so the frame advances on every update.
            float waitTime = 1f / (Application.targetFrameRate * 2);//等待时间
            m_WaitTime += Time.deltaTime;

            // At most one frame is advanced per call, and any surplus time is discarded rather
            // than carried over.
            if (m_WaitTime > waitTime)
            {
                m_Frame++;
                m_WaitTime = 0f;
            }

            int frameCount = m_DanceStep.x.GetLength(1) - 1;

            // Once the frame reaches the last index, playback wraps to frame 0 and stops. It
            // therefore shows frames 0 to frameCount-1 and then frame 0 again.
            if (m_Frame >= frameCount)
            {
                m_Frame = 0;
                CurrentSimulationStatus = SimulationStatus.None;
            }

            // For example, frame 100 of frameCount 200 reports progress 0.5.
            SimulationPorgress = m_Frame / (float)frameCount;

            //无人机飞行模拟
            UpdateDronesDanceStep(m_Frame);
        }

        /// <summary>
        /// 为无人机分配坐标
        /// </summary>
        /// <param name="frame"></param>
        private void UpdateDronesDanceStep(int frame)
        {
            //无人机数量
            int droneCount = m_DanceStepInfo.dronenum;

            // dronenum comes from the dance info, not from the loaded arrays. The loop below
            // covers only the smaller of that number and the count of spawned drones, so a partly
            // spawned set updates only the drones present.
            if (DroneList.Count <= 0 || droneCount <= 0) return;

            float minDistance = m_MinSpace / 100f;

            DanceStep danceStep = m_DanceStep;
            for (int i = 0; i < Mathf.Min(droneCount, DroneList.Count); i++)
            {
                Drone drone = DroneList[i];

                //位置
                Vector3 position = new Vector3(danceStep.x[i, frame], danceStep.z[i, frame], danceStep.y[i, frame]);
                Vector3 eulerAngles = new Vector3(0, danceStep.yaw[i, frame] / 100f, 0);

                //过程
                if (SimulationPorgress <= 0 || SimulationPorgress >= 1 || m_DraggingSlider)
                {
                    drone.CachedTransform.localPosition = position;
                }
                else
                {
                    //平滑移动
                    drone.CachedTransform.localPosition =
                        Vector3.Lerp(drone.CachedTransform.localPosition, position, 0.3f);
                }
                
                //旋转
                drone.CachedTransform.rotation = Quaternion.Euler(eulerAngles);

                //无人机颜色
                Color32 color = new Color32(danceStep.r[i, frame], danceStep.g[i, frame], danceStep.b[i, frame], byte.MaxValue);
                
                //取出r,g数值大的
                byte rValue = color.r > color.g ? color.r : color.g;
                
                //选出最大的颜色值
                color.a = rValue > color.b ? rValue : color.b;
                
                EmissionComponent emissionComponent = drone.EmissionComponent;
                // A drone without an EmissionComponent keeps the position and rotation set above
                // but gets no colour and no warning sphere.
                if (emissionComponent == null) continue;

                emissionComponent.ShowOrHideEmission(true, color);

                //起飞阶段的帧
                bool takeOffFlight = frame < ScratchDanceInfo.TakeOffFrameRate;
                
                //超出飞行范围
                bool exceedFlightRange = position.x >= m_FlightRange.x || position.y >= m_FlightRange.y ||
                         position.z >= m_FlightRange.z;
                
                //无人机之间距离小于游戏界面设置的间距
                bool lessThanMinDistance = LessThanMinDistance(danceStep, i, frame, position, minDistance);
                
                //如果飞机超过飞行范围 或者 无人机距离小于MinDistance米
                if (!takeOffFlight && (exceedFlightRange || lessThanMinDistance))
                {
                    //线框爆炸特效
                    emissionComponent.ShowOrHideSphere(true);
                }
                else
                {
                    emissionComponent.ShowOrHideSphere(false);
                }
            }
        }

        /// <summary>
        /// 检查无人机之间的距离是否小于minDistance米
        /// </summary>
        /// <param name="danceStep"></param>
        /// <param name="index"></param>
        /// <param name="frame"></param>
        /// <param name="localPosition"></param>
        /// <param name="minDistance"></param>
        /// <returns></returns>
        private bool LessThanMinDistance(DanceStep danceStep, int index, int frame, Vector3 localPosition,  float minDistance = 0.25f)
        {
            //第0帧不检查
            if (frame == 0) return false;

            // Distances are measured against the other drones' dance-data positions for the same
            // frame, not their current transforms. The search returns on the first hit. It reads
            // DroneList.Count rows from the arrays, so the arrays must have at least that many
            // rows.
            for (int i = 0; i < DroneList.Count; i++)
            {
                if (index == i) continue;

                Vector3 position = new Vector3(danceStep.x[i, frame], danceStep.z[i, frame], danceStep.y[i, frame]);

                if ((localPosition - position).magnitude < minDistance)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
