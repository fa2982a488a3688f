/*
 * Runs three native vision jobs on snapshots of Texture2D pixels: object detection, pose detection
 * and target tracking. Each Start method stores a texture and a callback and installs a per-frame
 * action. Update runs that action every frame. The action copies the texture's raw bytes into a
 * reused buffer on the main thread and hands them to Task.Run, where AINativeHelper does the work
 * and the callback fires on a thread-pool thread. The isTask*Detecting flags hold each kind to one
 * task in flight. The Sync methods instead queue one-shot requests, which Update drains one at a
 * time about every 0.2 seconds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GameMain;
using TiltBrush;
using UnityEngine;

namespace com.zalbevia.f09.ai
{
    /// <summary>
    /// Needs an active GameObject. Awake creates the queue that ObjectDectetSync and PoseDectetSync
    /// enqueue into, so those calls must come after Awake. Update is the only thing that drives the
    /// loops and the queue.
    /// </summary>
    public class AIModule : MonoBehaviour
    {
        /// <summary>
        ///     cpp 模型资源指向地址对应字段
        /// </summary>
        private readonly string MNN_PATH = "CustomFolder";

        /// <summary>
        ///     Track 模型 加载地址 字段 track_track.mnn
        /// </summary>
        private readonly string MNN_FILE_TRACK = "track_track.mnn";

        /// <summary>
        ///     Track 模型 加载地址 字段 track_init.mnn
        /// </summary>
        private readonly string MNN_FILE_TRACK_INIT = "track_init.mnn";

        //物体检测

        /// <summary>
        ///     物体检测 回调
        /// </summary>
        internal System.Action<int, DetectObjectData[]> objDectetCallback;

        /// <summary>
        ///     物体检测 驱动状态
        /// </summary>
        internal bool isObjDectetRunning;

        /// <summary>
        ///     物体检测 Native 结果
        /// </summary>
        internal int[] nativeObjDectetResult;

        /// <summary>
        ///     物体检测 待检测 贴图
        /// </summary>
        internal Texture2D detectObjTargetTexture;

        /// <summary>
        ///     物体检测 检测结果
        /// </summary>
        internal DetectObjectData[] detectObjResult;

        /// <summary>
        ///     姿态检测 回调
        /// </summary>
        internal System.Action<int, DetectPoseData> poseDectetCallback;

        /// <summary>
        ///     姿态检测 驱动状态
        /// </summary>
        internal bool isPoseDectetRunning;

        /// <summary>
        ///     姿态检测 约束结果 包括 编号 与 坐标点
        /// </summary>
        internal AINativeHelper.PoseXY nativePoseDectetResult;

        /// <summary>
        ///     姿态检测 待检测 贴图
        /// </summary>
        internal Texture2D detectPoseTargetTexture;

        /// <summary>
        ///     姿态检测 检测结果
        /// </summary>
        internal DetectPoseData detectPoseResult;

        /// <summary>
        ///     Track 检测 回调
        /// </summary>
        internal System.Action<DetectTrackData> targetDectetCallback;

        /// <summary>
        ///     目标/人 相对位置 驱动状态
        /// </summary>
        internal bool isTargetDectetRunning;

        /// <summary>
        ///     目标/人 相对位置
        /// </summary>
        internal UnityEngine.Rect track_target_pos;

        //检测的图片

        /// <summary>
        ///     目标/人 相对位置 待检测 贴图
        /// </summary>
        internal Texture2D detectTargetTargetTexture;

        /// <summary>
        ///     目标/人 相对位置 检测结果
        /// </summary>
        internal DetectTrackData detectTargetResult;
        /// <summary>
        /// Starting rectangle for tracking, stored as x, y, width, height. It is filled by
        /// initTargetDetectDatas and passed to track_init.
        /// </summary>
        internal float[] native_target_rect;
        /// <summary>
        /// Keeps the img_data array that was passed to StartTargetPoseDectet.
        /// deinitTargetDetectDatas nulls it.
        /// </summary>
        internal byte[] natice_target_rect_img;

        /// <summary>
        ///     Track 检测 Native 结果
        /// </summary>
        internal float[] native_target_result_rect;
        /// <summary>
        /// Input snapshot buffers, one per loop. Each is reallocated only when the texture's raw
        /// data size changes. The worker task reads it after the main thread has filled it.
        /// </summary>
        internal byte[] obj_texture_buffer;
        internal byte[] pose_texture_buffer;
        internal byte[] target_texture_buffer;

        /// <summary>
        ///     物体检测 驱动状态
        /// </summary>
        public bool isTaskObjDetecting;

        /// <summary>
        ///     姿态检测 驱动状态
        /// </summary>
        public bool isTaskPoseDetecting;

        /// <summary>
        ///     目标/人 驱动状态
        /// </summary>
        public bool isTaskTargetDetecting;

        /// <summary>
        ///     主线程推行列队
        /// </summary>
        private Queue<System.Action> _mainLoopQueue;

        /// <summary>
        ///     物体检测用 推行动作
        /// </summary>
        private System.Action _detectObjMainLoop;

        /// <summary>
        ///     姿态检测用 推行动作
        /// </summary>
        private System.Action _detectPoseMainLoop;

        /// <summary>
        ///     目标/人 物体检测用 推行动作
        /// </summary>
        private System.Action _detectTargetMainLoop;
        /// <summary>
        /// 500 ints hold 100 detections of 5 values each (id, x, y, width, height), matching the
        /// 100 slots of detectResultSync. Every queued object request shares both arrays.
        /// </summary>
        private int[] nativeDectetResultSync = new int[500];
        private DetectObjectData[] detectResultSync = new DetectObjectData[100];

        private int graphic_width;

        private int graphic_height;
        /// <summary>
        /// Seconds accumulated since the last queued action was run. It is compared against
        /// ai_delay_count (0.2 s).
        /// </summary>
        private float ai_delay_queue;
        private float ai_delay_count = 0.2f;
        /// <summary>
        /// Native pose output reused by every queued pose request. Empty-input replies copy its
        /// last coordinates.
        /// </summary>
        private AINativeHelper.PoseXY pose_xy;
        private DetectPoseData detect_pose_data;
        //检测列队任务 设置

        /// <summary>
        ///     开启对象检测 可重复调用
        /// </summary>
        /// <param name="sourceTexture"></param>
        /// <param name="resultCallback"></param>
        /// <returns></returns>
        public bool StartTaskObjectDectet(Texture2D sourceTexture, System.Action<int, DetectObjectData[]> resultCallback)
        {
            // A second call while running returns false and keeps the old texture and callback.
            // StopTaskObjectDectet must run first to switch textures.
            if (isObjDectetRunning) return false;
            isObjDectetRunning = true;
            // Allocates fresh result arrays (500 ints, 100 detections) and stores the texture and
            // callback that the loop below reads.
            initObjectDetectDatas(sourceTexture, resultCallback);

            // Update invokes this every frame until StopTaskObjectDectet clears it. Frames that
            // arrive while a task is still running return at once.
            _detectObjMainLoop = () =>
            {
                //唯一Task处理数据
                if (isTaskObjDetecting) return;
                //初始化内存
                if (obj_texture_buffer == null || obj_texture_buffer.Length != detectObjTargetTexture.GetRawTextureData().Length)
                    obj_texture_buffer = new byte[detectObjTargetTexture.GetRawTextureData().Length];
                // Copies the pixels so the worker reads a fixed frame while the texture keeps
                // changing on the main thread.
                Buffer.BlockCopy(detectObjTargetTexture.GetRawTextureData(), 0, obj_texture_buffer, 0,
                    obj_texture_buffer.Length);
                // Height and width are read here, on the main thread, and captured for the worker
                // instead of touching the Texture2D from the task.
                var H = detectObjTargetTexture.height;
                var W = detectObjTargetTexture.width;
                Task.Run(() =>
                {
                    isTaskObjDetecting = true;
                    // Clears leftovers from the previous run so slots beyond the new count read as
                    // zero.
                    Array.Clear(nativeObjDectetResult, 0, nativeObjDectetResult.Length);
                    Array.Clear(detectObjResult, 0, detectObjResult.Length);
                    // Returns the number of detections and writes 5 ints per detection into
                    // nativeObjDectetResult.
                    var stampCount = DeteRun(obj_texture_buffer, H, W, nativeObjDectetResult);
                    // Unpacks detection i from offset 5*i. For example, a count of 2 reads ints
                    // 0–4 and 5–9. The arrays hold at most 100 detections.
                    if (stampCount != 0)
                        for (var i = 0; i < stampCount; i++)
                        {
                            detectObjResult[i].ID = (ObjectID)nativeObjDectetResult[5 * i];
                            detectObjResult[i].x = nativeObjDectetResult[5 * i + 1];
                            detectObjResult[i].y = nativeObjDectetResult[5 * i + 2];
                            detectObjResult[i].width = nativeObjDectetResult[5 * i + 3];
                            detectObjResult[i].height = nativeObjDectetResult[5 * i + 4];
                        }

                    // Runs on the thread-pool thread. It receives the same detectObjResult array
                    // every run, and the next run overwrites it.
                    objDectetCallback?.Invoke(stampCount, detectObjResult);
                    Array.Clear(nativeObjDectetResult, 0, nativeObjDectetResult.Length);
                    // Clearing the flag lets the next frame's loop start another task.
                    isTaskObjDetecting = false;
                });
            };
            return true;
        }

        /// <summary>
        ///     关闭对象检测 可重复调用
        /// </summary>
        /// <returns></returns>
        public bool StopTaskObjectDectet()
        {
            // Always returns true. Data is cleared only when no task is in flight; otherwise the
            // fields stay set.
            isObjDectetRunning = false;
            _detectObjMainLoop = null;
            deinitObjectDetectDatas();

            return true;
        }

        /// <summary>
        ///     物体检测配置 设置 - 初始化数据
        /// </summary>
        /// <param name="sourceTexture"></param>
        /// <param name="resultCallback"></param>
        internal void initObjectDetectDatas(Texture2D sourceTexture, System.Action<int, DetectObjectData[]> resultCallback)
        {
            nativeObjDectetResult = new int[500];
            detectObjResult = new DetectObjectData[100];
            detectObjTargetTexture = sourceTexture;
            objDectetCallback = resultCallback;
        }

        /// <summary>
        ///     物体检测配置 设置 - 卸载数据
        /// </summary>
        internal void deinitObjectDetectDatas()
        {
            // While a task is running, its callback and arrays stay in place, so the running task
            // does not see nulls.
            if (!isTaskObjDetecting)
            {
                nativeObjDectetResult = null;
                detectObjResult = null;
                detectObjTargetTexture = null;
                objDectetCallback = null;
            }
        }

        /// <summary>
        ///     开启骨骼姿态检测 可重复调用
        /// </summary>
        /// <param name="sourceTexture"></param>
        /// <param name="resultCallback"></param>
        /// <returns></returns>
        public bool StartTaskPoseDectet(Texture2D sourceTexture, System.Action<int, DetectPoseData> resultCallback)
        {
            if (isPoseDectetRunning)
            {
                return false;
            }

            // Same pattern as object detection: one install per Start and one task in flight at a
            // time.
            isPoseDectetRunning = true;
            initPoseDetectDatas(sourceTexture, resultCallback);
            _detectPoseMainLoop = () =>
            {
                //唯一Task处理数据
                if (isTaskPoseDetecting)
                {
                    return;
                }

                //初始化内存
                if (pose_texture_buffer == null || pose_texture_buffer.Length != detectPoseTargetTexture.GetRawTextureData().Length)
                    pose_texture_buffer = new byte[detectPoseTargetTexture.GetRawTextureData().Length];
                Buffer.BlockCopy(detectPoseTargetTexture.GetRawTextureData(), 0, pose_texture_buffer, 0,
                    pose_texture_buffer.Length);
                var H = detectPoseTargetTexture.height;
                var W = detectPoseTargetTexture.width;
                Task.Run(() =>
                {
                    isTaskPoseDetecting = true;
                    // pose_run fills nativePoseDectetResult by ref. The pose id and 51 floats are
                    // then copied into detectPoseResult, and that same object goes to every
                    // callback.
                    PoseRun(pose_texture_buffer, H, W, ref nativePoseDectetResult);
                    detectPoseResult.ID = (PoseID)nativePoseDectetResult.pose;
                    System.Array.Copy(nativePoseDectetResult.xy_s, detectPoseResult.xy_s, 51);
                    // Pose detection always reports a count of 1, whatever the native result.
                    var stampCount = 1;
                    poseDectetCallback?.Invoke(stampCount, detectPoseResult);
                    isTaskPoseDetecting = false;
                });
            };
            return true;
        }

        /// <summary>
        ///     关闭对象检测 可重复调用
        /// </summary>
        /// <returns></returns>
        public bool StopTaskPoseDectet()
        {
            // Always returns true. deinitPoseDetectDatas only drops the texture and callback, and
            // only when no task is running.
            isPoseDectetRunning = false;
            _detectPoseMainLoop = null;
            deinitPoseDetectDatas();
            return true;
        }

        internal void initPoseDetectDatas(Texture2D sourceTexture, System.Action<int, DetectPoseData> resultCallback)
        {
            // Creates the native result holder and a 51-float coordinate array that the loop
            // copies into on each run.
            nativePoseDectetResult = new AINativeHelper.PoseXY();
            detectPoseResult = new DetectPoseData();
            detectPoseResult.xy_s = new float[51];
            detectPoseTargetTexture = sourceTexture;
            poseDectetCallback = resultCallback;
        }

        /// <summary>
        /// Leaves nativePoseDectetResult and detectPoseResult allocated. Only the texture and
        /// callback are released.
        /// </summary>
        internal void deinitPoseDetectDatas()
        {
            if (!isTaskPoseDetecting)
            {
                detectPoseTargetTexture = null;
                poseDectetCallback = null;
            }
        }

        /// <summary>
        ///     开启目标/人 跟踪检测 可重复调用
        /// </summary>
        /// <param name="sourceTexture"></param>
        /// <param name="resultCallback"></param>
        /// <returns></returns>
        public bool StartTargetPoseDectet(Texture2D sourceTexture, byte[] img_data, UnityEngine.Rect target_pos,
            System.Action<DetectTrackData> resultCallback)
        {
            // Returns false if tracking is already running. The first texture, image and rectangle
            // stay in use.
            if (isTargetDectetRunning) return false;

            isTargetDectetRunning = true;
            // Must run before track_init, because it allocates native_target_rect, which
            // track_init reads.
            initTargetDetectDatas(sourceTexture, img_data, target_pos, resultCallback);
            // Loads both track models from the paths built by transNativePath and seeds the
            // tracker with img_data and the starting rectangle.
            AINativeHelper.track_init(transNativePath(MNN_FILE_TRACK_INIT),
                transNativePath(MNN_FILE_TRACK),
                img_data,
                native_target_rect);
            _detectTargetMainLoop = () =>
            {
                //唯一Task处理数据
                if (isTaskTargetDetecting) return;
                //初始化内存
                if (target_texture_buffer == null || target_texture_buffer.Length != detectTargetTargetTexture.GetRawTextureData().Length)
                    target_texture_buffer = new byte[detectTargetTargetTexture.GetRawTextureData().Length];
                // Snapshot of the current frame, taken on the main thread, for track_run on the
                // worker.
                Buffer.BlockCopy(detectTargetTargetTexture.GetRawTextureData(), 0, target_texture_buffer, 0,
                    target_texture_buffer.Length);

                Task.Run(() =>
                {
                    isTaskTargetDetecting = true;
                    // track_run writes the tracked box into native_target_result_rect as x, y,
                    // width, height.
                    AINativeHelper.track_run(target_texture_buffer, native_target_result_rect);
                    // A new DetectTrackData is built for each result, carrying the box as a Rect,
                    // and is then passed to the callback on the worker thread.
                    detectTargetResult = new DetectTrackData();
                    var rect = new UnityEngine.Rect(native_target_result_rect[0], native_target_result_rect[1],
                        native_target_result_rect[2], native_target_result_rect[3]);
                    detectTargetResult.rect = rect;
                    targetDectetCallback?.Invoke(detectTargetResult);
                    isTaskTargetDetecting = false;
                });
            };
            return true;
        }

        /// <summary>
        ///     关闭对象检测 可重复调用
        /// </summary>
        /// <returns></returns>
        public bool StopTaskTargetDectet()
        {
            // Only clears the running flag and the loop. Texture, callback and rect arrays stay
            // set until deinitTargetDetectDatas is called.
            isTargetDectetRunning = false;
            _detectTargetMainLoop = null;
            return true;
        }

        internal void initTargetDetectDatas(Texture2D sourceTexture, byte[] img_Data, UnityEngine.Rect target_pos,
            System.Action<DetectTrackData> resultCallback)
        {
            detectTargetTargetTexture = sourceTexture;
            track_target_pos = target_pos;
            targetDectetCallback = resultCallback;
            // Both rect arrays use the order x, y, width, height, as copied from target_pos below.
            native_target_rect = new float[4];
            native_target_result_rect = new float[4];
            natice_target_rect_img = img_Data;
            native_target_rect[0] = target_pos.x;
            native_target_rect[1] = target_pos.y;
            native_target_rect[2] = target_pos.width;
            native_target_rect[3] = target_pos.height;
        }

        internal void deinitTargetDetectDatas()
        {
            if (!isTaskTargetDetecting)
            {
                detectTargetTargetTexture = null;
                targetDectetCallback = null;
                native_target_rect = null;
                natice_target_rect_img = null;
            }
        }

        public void ResetGraghicWH(int width, int height)
        {
            graphic_width = width;
            graphic_height = height;
        }

        /// <summary>
        /// Returns the native detection count. On unsupported platforms it returns 0 and leaves
        /// dectObj untouched.
        /// </summary>
        public int DeteRun(byte[] srcImg, int H, int W, int[] dectObj)
        {
            var count = deteRunImpl(srcImg, H, W, dectObj);
            return count;
        }

        public void PoseRun(byte[] srcImg, int H, int W, ref AINativeHelper.PoseXY PoseObj)
        {
            poseRunImpl(srcImg, H, W, ref PoseObj);
        }

        private int deteRunImpl(byte[] srcImg, int H, int W, int[] dectObj)
        {
            // Windows calls the overload without thresholds. macOS, iOS and Android pass the
            // default confidence and NMS thresholds. Any other platform skips detection, so
            // callbacks get a count of 0.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return AINativeHelper.detect_run(srcImg, H, W, dectObj);
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return AINativeHelper.detect_run(srcImg, H, W, AINativeHelper.DEFAULT_CONFTHRESHOLD,
                        AINativeHelper.DEFAULT_NMSTHRESHOLD, dectObj);
                default:
                    break;
            }

            return 0;
        }

        private void poseRunImpl(byte[] srcImg, int H, int W, ref AINativeHelper.PoseXY PoseObj)
        {
            AINativeHelper.pose_run(srcImg, H, W, ref PoseObj);
        }

        //Unity Listener Action

        private void Awake()
        {
            //task 列队
            _mainLoopQueue = new Queue<System.Action>();
        }

        /// <summary>
        /// The timer only grows until it reaches 0.2 s, then resets on the frame that runs one
        /// queued action. So at most one queued request runs about every 0.2 s plus one frame.
        /// </summary>
        private void Update()
        {
            //列队推行
            if (ai_delay_queue < ai_delay_count)
            {
                ai_delay_queue += Time.deltaTime;
            }
            else
            {
                ai_delay_queue = 0;
                if (_mainLoopQueue.Count > 0)
                {
                    var task = _mainLoopQueue.Dequeue();
                    task?.Invoke();
                }
            }

            // The continuous loops run on every frame and do not wait on the queue timer.
            _detectObjMainLoop?.Invoke();
            _detectPoseMainLoop?.Invoke();
            _detectTargetMainLoop?.Invoke();
        }

        /// <summary>
        ///     加载 模型 - 路径 拼接
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private nint transNativePath(string path)
        {
            string nativePath = null;
            // Android uses persistentDataPath because files inside the APK's streaming assets are
            // not plain files on disk. Other platforms read straight from streamingAssetsPath.
            if (Application.platform == RuntimePlatform.Android)
                nativePath = Application.persistentDataPath;
            else
                nativePath = Application.streamingAssetsPath;
            var native_resource_path = $"{nativePath}/{MNN_PATH}/{path}";
            // Returns a pointer to unmanaged ANSI text from Marshal.StringToHGlobalAnsi. That
            // memory stays allocated until Marshal.FreeHGlobal is called on it.
            return Marshal.StringToHGlobalAnsi(native_resource_path);
        }

        #region sync_task_api

        /// <summary>
        ///     物体识别 列队任务 - 方法
        /// </summary>
        /// <param name="sourceTexture"> 待识别的图像 </param>
        /// <param name="resultCallback"> 识别结果返回 </param>
        public void ObjectDectetSync(Texture2D sourceTexture, System.Action<int, DetectObjectData[]> resultCallback)
        {
            // The texture is read when the action is dequeued, not when this method is called. The
            // frame analysed is the one present at that later Update.
            _mainLoopQueue.Enqueue(() =>
            {
                var target_buffer = new byte[sourceTexture.GetRawTextureData().Length];
                Buffer.BlockCopy(sourceTexture.GetRawTextureData(), 0, target_buffer, 0, target_buffer.Length);
                var H = sourceTexture.height;
                var W = sourceTexture.width;
                // Each request gets its own input buffer. All requests still share
                // nativeDectetResultSync and detectResultSync for output.
                Task.Run(() => { objectDectetSyncPerform(target_buffer, H, W, resultCallback); });
            });
        }

        /// <summary>
        ///     物体识别 列队任务 - 执行
        /// </summary>
        /// <param name="target_buffer"> 待识别的图像 Raw 内存数据  </param>
        /// <param name="resultCallback"> 识别结果返回 </param>
        /// <param name="H">高 </param>
        /// <param name="W">宽 </param>
        internal void objectDectetSyncPerform(byte[] target_buffer, int H, int W,
            System.Action<int, DetectObjectData[]> resultCallback)
        {
            // An empty buffer gets an immediate callback with count 0 and a null array.
            if (target_buffer.Length == 0)
            {
                resultCallback?.Invoke(0, null);
                return;
            }

            Array.Clear(nativeDectetResultSync, 0, nativeDectetResultSync.Length);
            Array.Clear(detectResultSync, 0, detectResultSync.Length);
            // Uses the same 5-ints-per-detection layout as the continuous loop, with at most 100
            // detections.
            var stampCount = DeteRun(target_buffer, H, W, nativeDectetResultSync);
            Debug.Log($"obj result:{stampCount}");
            if (stampCount != 0)
                for (var i = 0; i < stampCount; i++)
                {
                    detectResultSync[i].ID = (ObjectID)nativeDectetResultSync[5 * i];
                    detectResultSync[i].x = nativeDectetResultSync[5 * i + 1];
                    detectResultSync[i].y = nativeDectetResultSync[5 * i + 2];
                    detectResultSync[i].width = nativeDectetResultSync[5 * i + 3];
                    detectResultSync[i].height = nativeDectetResultSync[5 * i + 4];
                }

            // Invoked on the thread-pool thread with the shared detectResultSync array.
            resultCallback?.Invoke(stampCount, detectResultSync);
        }

        /// <summary>
        ///     姿态识别 列队任务 - 方法
        /// </summary>
        /// <param name="sourceTexture"> 待识别的图像 </param>
        /// <param name="resultCallback"> 识别结果返回 </param>
        public void PoseDectetSync(Texture2D sourceTexture, System.Action<int, DetectPoseData> resultCallback)
        {
            _mainLoopQueue.Enqueue(() =>
            {
                var target_buffer = new byte[sourceTexture.GetRawTextureData().Length];
                Buffer.BlockCopy(sourceTexture.GetRawTextureData(), 0, target_buffer, 0, target_buffer.Length);
                var H = sourceTexture.height;
                var W = sourceTexture.width;
                Task.Run(() => { poseDectetSyncPerform(target_buffer, H, W, resultCallback); });
            });
        }

        /// <summary>
        ///     姿态识别 列队任务 - 执行
        /// </summary>
        /// <param name="target_buffer"> 待识别的图像 Raw 内存数据  </param>
        /// <param name="resultCallback"> 识别结果返回 </param>
        /// <param name="H">高 </param>
        /// <param name="W">宽 </param>
        internal void poseDectetSyncPerform(byte[] target_buffer, int H, int W,
            System.Action<int, DetectPoseData> resultCallback)
        {
            // Null or empty input still reports a count of 1, with PoseID.NONE and the coordinates
            // left from the last pose_xy run.
            if (target_buffer == null)
            {
                detect_pose_data.ID = PoseID.NONE;
                detect_pose_data.xy_s = new float[51];
                System.Array.Copy(pose_xy.xy_s, detect_pose_data.xy_s, 51);
                resultCallback?.Invoke(1, detect_pose_data);
                return;
            }
            if (target_buffer.Length == 0)
            {
                detect_pose_data.ID = PoseID.NONE;
                detect_pose_data.xy_s = new float[51];
                System.Array.Copy(pose_xy.xy_s, detect_pose_data.xy_s, 51);
                resultCallback?.Invoke(1, detect_pose_data);
                return;
            }
            // Overwrites pose_xy, which later empty-input replies reuse.
            PoseRun(target_buffer, H, W, ref pose_xy);
            // The count is fixed at 1, so the branch below always runs.
            var stampCount = 1;
            if (stampCount > 0)
            {
                detect_pose_data.ID = (PoseID)pose_xy.pose;
                // A fresh 51-float array per result means a caller that keeps an earlier result
                // does not see it overwritten.
                detect_pose_data.xy_s = new float[51];
                System.Array.Copy(pose_xy.xy_s, detect_pose_data.xy_s, 51);
            }

            resultCallback?.Invoke(stampCount, detect_pose_data);
        }

        #endregion

        #region OnDestroy

        private void OnDestroy()
        {
        }

        #endregion
    }
}
