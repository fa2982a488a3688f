/*
 * Plays a live H.264 RTP video stream into a Unity RawImage and draws rectangle and point markers
 * over it. Play and Stop pick a path from Application.platform. The desktop and Android FFmpeg
 * paths write an SDP description and hand it to a VideoDecoder, whose callbacks report status,
 * frame size, decoded RGB24 frames and errors. Those callbacks either store state or enqueue
 * actions on _actionQueue. Update runs one queued action per frame and then uploads the newest
 * frame into texture2D. texture2D is created only when a frame-size callback queues resetTexture,
 * and marker pools exist only between the PLAYING and STOP statuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using com.zalbevia.f09.videocode;
using UnityEngine;
using UnityEngine.UI;

using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace com.zalbevia.f09.videocode
{
    public class VideoPlayer : MonoBehaviour
    {
        /* android */
        private bool use_hardware_codec = false;
        /// <summary>
        /// On the hardware path, true uses AndroidGPUCodecCommponent, whose pixels are copied into
        /// texture2D; false uses AndroidHWCodecCommponent, which supplies its own texture.
        /// </summary>
        private bool use_gpu_calc = false;
        /// <summary>
        /// RGB24 buffer of width*height*3 bytes, reallocated on every Android texture reset and
        /// returned by GetRGBBytes on Android.
        /// </summary>
        internal byte[] android_rgb_buffers;
        internal GameObject android_hd_obj;
        internal AndroidHardwareDecoder androidHardwareDecoder;
        internal AndroidHWCodecCommponent androidHWCodecCommponent;
        internal AndroidGPUCodecCommponent androidGPUCodecCommponent;
        [SerializeField]
        internal string sdpPath;
        /// <summary>
        /// Created lazily by ffmpegPlayerInit and reused across plays; while its isRunning flag is
        /// set, a new Play is rejected with ErrCode.PLAYING.
        /// </summary>
        internal VideoDecoder _videoDecoder;
        /// <summary>
        /// The pending WaitForFileNotOccupied coroutine, kept so a new play can stop the previous
        /// wait and its 15 s timeout before starting another.
        /// </summary>
        Coroutine m_VideoCoroutine;

        /* win */
        internal byte[] windows_rgb_buffers;

        /// <summary>
        /// 目标渲染对象，支持 RawImage 
        /// </summary>
        [SerializeField]
        RawImage rawImage;
        /// <summary>
        /// 渲染对象是否发生了变化
        /// </summary>
        bool _frameUpdate;
        /// <summary>
        /// 当前帧图片字节数
        /// </summary>
        byte[] _imageBlob;

        /// <summary>
        /// Hands work from decoder callbacks to Update. Every enqueue and dequeue locks the queue
        /// object itself, and Update runs at most one action per frame.
        /// </summary>
        private Queue<Action> _actionQueue = new Queue<Action>();

        bool isPlaying = false;
        /// <summary>
        /// Last size reported by the decoder; it sizes textures and buffers and is the divisor when
        /// marker coordinates are scaled to the RawImage.
        /// </summary>
        int texture_width;
        int texture_height;
        Action _OnStart;
        Action _OnPlaying;
        Action _OnStoped;
        Action<ErrCode> _OnError;
        Texture2D texture2D;

        #region target detect support

        // rect targets
        List<RectTarget> _rect_targets;
        GameObject _rect_target_prefab;
        // point targets
        List<PointTarget> _point_targets;
        GameObject _point_target_prefab;

        /// <summary>
        /// True only from the queued pool creation until the queued pool destruction; clear and
        /// update calls check it and do nothing while the pool is absent.
        /// </summary>
        bool _rect_is_actived = false;
        bool _point_is_actived = false;

        #endregion

        #region helper

        DateTime start_time;
        DateTime end_time;
        TimeSpan con_time;
        TimeSpan render_time;

        /// <summary>
        /// Current video texture. Each resetTexture replaces it with a new instance, so a reference
        /// held across a size change no longer receives frames.
        /// </summary>
        public Texture2D Texture2D
        {
            get { return texture2D; }
        }

        #endregion

        #region android init

        /// <summary>
        /// Sets both Android switches to false, so androidCodecInit, androidTextureUpdate and
        /// androidTextureReset take the FFmpeg branch in the shown flow.
        /// </summary>
        internal void initPlatform()
        {
            use_hardware_codec = false;
            use_gpu_calc = false;
        }

        internal void androidCodecInit(string ip, int port)
        {
            initPlatform();

            if (use_hardware_codec)
            {
                androidCodecInitHardwareCodec(ip, port);
            }
            else
            {
                androidCodecInitFFMPEG(ip, port);
            }
        }

        internal void androidTextureUpdate()
        {
            if (use_hardware_codec)
            {
                androidTextureUpdateHardwareCodec();
            }
            else
            {
                androidTextureUpdateFFMPEG();
            }
        }

        internal void androidCodecStop()
        {
            if (use_hardware_codec)
            {
                androidCodecStopHardwareCodec();
            }
            else
            {
                androidCodecStopFFMPEG();
            }
        }

        internal void androidTextureReset()
        {
            // RGB24 takes three bytes per pixel; for example, 1280x720 gives 2,764,800 bytes.
            android_rgb_buffers = new byte[texture_width * texture_height * 3];

            if (use_hardware_codec)
            {
                androidTextureResetHardwareCodec();
            }
            else
            {
                androidTextureResetFFMPEG();
            }
        }

        internal byte[] andoridGetRGBBytes()
        {
            return android_rgb_buffers;
        }

        #region ffmpeg android

        internal void androidCodecInitFFMPEG(string ip, int port)
        {
            ffmpegPlayerInit(ip, port);
        }

        internal void androidTextureUpdateFFMPEG()
        {
            // Copies the raw RGB24 bytes straight into the texture, so _imageBlob must hold
            // width*height*3 bytes for the size set at the last reset.
            texture2D.LoadRawTextureData(_imageBlob);
            texture2D.Apply();
        }

        internal void androidCodecStopFFMPEG()
        {
            ffmpegStop();
        }

        internal void androidTextureResetFFMPEG()
        {
            // create texture
            texture2D = new Texture2D(texture_width, texture_height, TextureFormat.RGB24, false);
            // Apply uploads the still empty texture before it is assigned to the RawImage.
            texture2D.Apply();
            if (rawImage != null)
            {
                rawImage.texture = texture2D;
            }
        }

        #endregion

        #region hardware codec android

        internal void androidCodecInitHardwareCodec(string ip, int port)
        {
            // The decoder lives on its own GameObject that is kept across scene loads; it is
            // created once and reused on later plays.
            if (androidHardwareDecoder == null)
            {
                android_hd_obj = new GameObject();
                DontDestroyOnLoad(android_hd_obj);
                androidHardwareDecoder = android_hd_obj.AddComponent<AndroidHardwareDecoder>();
            }
            if (use_gpu_calc)
            {
                if (androidGPUCodecCommponent == null)
                {
                    androidGPUCodecCommponent = gameObject.AddComponent<AndroidGPUCodecCommponent>();
                }
            }
            else
            {
                if (androidHWCodecCommponent == null)
                {
                    androidHWCodecCommponent = gameObject.AddComponent<AndroidHWCodecCommponent>();
                }
            }

            // A running decoder is not restarted and the caller gets ErrCode.PLAYING. The
            // converter component above has already been added by this point.
            if (androidHardwareDecoder.IsRunning)
            {
                _OnError?.Invoke(ErrCode.PLAYING);
                return;
            }

            // Passes the same callbacks as the FFmpeg path, so status, size and frame handling are
            // shared by both Android paths.
            androidHardwareDecoder.Play(
                ip, port,
                _OnFrameRendered,
                _OnFrameSize,
                _OnStatusChange,
                _OnDecError
            );
        }

        internal void androidTextureUpdateHardwareCodec()
        {
            if (use_gpu_calc)
            {
                // Frames that arrive before the converter reports HasInited are skipped.
                if (!androidGPUCodecCommponent.HasInited)
                {
                    return;
                }
                androidGPUCodecCommponent.TransYUVToRGB(_imageBlob);
                texture2D.SetPixels(androidGPUCodecCommponent.GetRGBDatas());
                texture2D.Apply();
            }
            else
            {
                if (!androidHWCodecCommponent.HasInited)
                {
                    return;
                }
                // No SetPixels follows in this branch; here texture2D is the component's
                // MainTexture2D, assigned at reset.
                androidHWCodecCommponent.TransYUVToRGB(_imageBlob);
            }
        }

        internal void androidCodecStopHardwareCodec()
        {
            androidHardwareDecoder?.Stop();
        }

        internal void androidTextureResetHardwareCodec()
        {
            if (use_gpu_calc)
            {
                // The converter is resized before the texture is rebuilt, so both use the same
                // width and height.
                androidGPUCodecCommponent.resetWidthHeight(texture_width, texture_height);

                // create texture
                texture2D = new Texture2D(texture_width, texture_height, TextureFormat.RGB24, false);
                texture2D.Apply();
                if (rawImage != null)
                {
                    rawImage.texture = texture2D;
                }
            }
            else
            {
                androidHWCodecCommponent.resetWidthHeight(texture_width, texture_height);
                
                // Shares the converter's texture instead of creating a new one.
                texture2D = androidHWCodecCommponent.MainTexture2D;
                if (rawImage != null)
                {
                    rawImage.texture = texture2D;
                }
            }
            
        }

        #endregion

        #endregion

        /// <summary>
        /// Builds SDP text for one H.264 RTP video stream on the given port and IPv4 address,
        /// deletes any file at the fixed path under persistentDataPath, and writes the text there.
        /// WaitForFileNotOccupied writes the same text to the same path.
        /// </summary>
        internal string gecCurrentSdpFile(string ip, int port)
        {
            string sdp_txt = string.Format("m=video {0} RTP/AVP 98\n", port)
                        + "a=rtpmap:98 H264/90000\n"
                        + "a=framerate=30  packetization-mode=1\n"
                        + "c=IN IP4 " + ip;

            string sdp_file = Application.persistentDataPath + "/1210.sdp";
            if (System.IO.File.Exists(sdp_file))
            {
                System.IO.File.Delete(sdp_file);
            }
            System.IO.File.WriteAllText(sdp_file, sdp_txt);
            return sdp_file;
        }

        /// <summary>
        /// Polls every 0.5 s until GameMain.FileUtility reports the SDP file free, writes the SDP,
        /// starts the decoder on it, and then acts as a 15 s watchdog. The check runs before each
        /// yield, so it waits at least one interval even when the file is already free.
        /// </summary>
        IEnumerator WaitForFileNotOccupied(string ipAddress, int port) {

            string sdp_file = Application.persistentDataPath + "/1210.sdp";
            bool isOccupied = true;
            WaitForSeconds checkInterval = new WaitForSeconds(0.5f);
            while (isOccupied)
            {
                isOccupied = GameMain.FileUtility.CheckFileOccupied(sdp_file);
                yield return checkInterval;
            }

            string sdp_txt = string.Format("m=video {0} RTP/AVP 98\n", port)
                        + "a=rtpmap:98 H264/90000\n"
                        + "a=framerate=30  packetization-mode=1\n"
                        + "c=IN IP4 " + ipAddress;
            // WriteAllText replaces any existing content, so a file left by an earlier play is
            // overwritten rather than appended to.
            System.IO.File.WriteAllText(sdp_file, sdp_txt);


            // The callbacks passed here only set fields, enqueue work for Update, or invoke the
            // user callbacks.
            _videoDecoder.Run(sdp_file, _OnFrameRendered, _OnFrameSize, _OnStatusChange, _OnDecError);

            yield return new WaitForSeconds(15f);
            // If the stream is still at START after 15 s, the decoder is stopped and the timeout
            // is reported first as an error and then as a STOP status. The STOP status also queues
            // marker cleanup and calls the stop callbacks.
            if (_videoDecoder.decodeStatus == DecodeStatus.START && _videoDecoder.isRunning)
            {
                _videoDecoder.Stop();
                _videoDecoder.decodeStatus = DecodeStatus.STOP;
                _OnDecError("Time Out");
                _OnStatusChange(_videoDecoder.decodeStatus);
            }
        }
        #region ffmpeg
        /// <summary>
        /// Shared by the desktop path and the Android FFmpeg path. A running decoder rejects the
        /// call with ErrCode.PLAYING. Otherwise any earlier wait coroutine is stopped, so only one
        /// watchdog can stop the decoder, and a new one is started. Exceptions from starting it are
        /// logged and reported as OPEN_FAILED.
        /// </summary>
        internal void ffmpegPlayerInit(string ip, int port)
        {
            if (_videoDecoder == null)
            {
                _videoDecoder = new VideoDecoder();
            }
            else
            {
                if (_videoDecoder.isRunning)
                {
                    _OnError?.Invoke(ErrCode.PLAYING);
                    return;
                }
            }

            try
            {
                if (m_VideoCoroutine != null)
                {
                    StopCoroutine(m_VideoCoroutine);
                }
                m_VideoCoroutine = StartCoroutine(WaitForFileNotOccupied(ip, port));
            }
            catch (Exception ex)
            {
                _OnError?.Invoke(ErrCode.OPEN_FAILED);
                Debug.LogError(ex.Message);
            }
        }

        internal void ffmpegStop()
        {
            // With no decoder yet, nothing happens, so Stop before any Play has no effect on this
            // path.
            _videoDecoder?.Stop();
        }

        #endregion

        #region windows

        internal void windowsCodecInit(string ip, int port)
        {
            ffmpegPlayerInit(ip, port);
        }

        internal void windowsCodecStop()
        {
            ffmpegStop();
        }

        internal void windowsTextureReset()
        {
            // create texture
            texture2D = new Texture2D(texture_width, texture_height, TextureFormat.RGB24, false);
            // Sized for RGB24 at the reported size; for example, 640x480 gives 921,600 bytes.
            windows_rgb_buffers = new byte[texture_width * texture_height * 3];
            texture2D.Apply();
            if (rawImage != null)
            {
                rawImage.texture = texture2D;
            }
        }
        internal void windowsTextureUpdate()
        {
            texture2D.LoadRawTextureData(_imageBlob);
            texture2D.Apply();
        }
        internal byte[] windowsGetRGBBytes()
        {
            return windows_rgb_buffers;
        }
        #endregion


        /// <summary>
        /// Windows and macOS return the desktop buffer and Android returns the Android one. Linux,
        /// iPhone and every other platform get null.
        /// </summary>
        public byte[] GetRGBBytes()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    {
                        return windowsGetRGBBytes();
                    }
                case RuntimePlatform.Android:
                    {
                        return andoridGetRGBBytes();
                    }
                case RuntimePlatform.IPhonePlayer:
                    {
                        break;
                    }
            }
            return null;
        }

        #region target support

        public void UpdateRectTarget(RectParams[] rect_params)
        {
            if (rawImage == null) return;
            if (_rect_targets == null) return;
            // Queued rather than applied at once, so Unity objects are touched only from Update.
            // rawImage and the pool are checked now, and _RectUpdatePerform checks the pool again
            // when the action runs.
            lock (_actionQueue) _actionQueue.Enqueue(() => {_RectUpdatePerform(rect_params);});
        }

        public void UpdateRectTarget(RectParams[] rect_params, bool is_auto_clear)
        {
            if (rawImage == null) return;
            if (_rect_targets == null) return;
            lock (_actionQueue) _actionQueue.Enqueue(() =>
            {
                _RectUpdatePerform(rect_params);
                if (is_auto_clear)
                {
                    // Each auto-clearing update schedules its own clear of all boxes 0.5 s later,
                    // called by method name through Invoke.
                    Invoke("_ClearRectTargets", .5f);
                }
            });
        }

        /// <summary>
        /// Hides the boxes through the queue but keeps the pool, so later updates can show them
        /// again.
        /// </summary>
        public void CloseRectTarget()
        {
            if (rawImage == null) return;
            if (_rect_targets == null) return;
            lock (_actionQueue) _actionQueue.Enqueue(() => {
                _ClearRectTargets();
            });
        }

        /// <summary>
        /// Every point update schedules a clear of all point markers 0.5 s later, so points must be
        /// re-sent to stay visible.
        /// </summary>
        public void UpdatePointTarget(Vector2[] poss)
        {
            if (rawImage == null) return;
            if (_point_targets == null) return;
            lock (_actionQueue) _actionQueue.Enqueue(() => {
                _PointUpdatePerform(poss);
                Invoke("_ClearPointTargets", .5f);
            });
        }

        #endregion

        #region public api

        /// <summary>
        /// 播放视频流
        /// </summary>
        /// <param name="ip">连接IP地址</param>
        /// <param name="port">连接端口</param>
        public void Play(string ip, int port, Action OnStart, Action OnPlaying, Action OnStoped, Action<ErrCode> OnError)
        {
            // Play replaces all callbacks. _OnStoped is reset before OnStoped is added, so
            // callbacks added by earlier Stop calls are dropped.
            _OnStart = OnStart;
            _OnPlaying = OnPlaying;
            _OnStoped = null;
            _OnStoped += OnStoped;
            _OnError = OnError;

            // Desktop platforms and Linux share the FFmpeg path, iPhone calls an empty init, and
            // other platforms do nothing.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxPlayer:
                    {
                        windowsCodecInit(ip, port);
                        break;
                    }
                case RuntimePlatform.Android:
                    {
                        androidCodecInit(ip, port);
                        break;
                    }
                case RuntimePlatform.IPhonePlayer:
                    {
                        iOSCodecInit(ip, port);
                        break;
                    }
            }
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        public void Stop(Action stoppedCallback = null)
        {
            // Stop callbacks build up on _OnStoped until the next Play resets it. They run when a
            // STOP status arrives, not when this method returns.
            _OnStoped += stoppedCallback;

            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxPlayer:
                    {
                        windowsCodecStop();
                        break;
                    }
                case RuntimePlatform.Android:
                    {
                        androidCodecStop();
                        break;
                    }
                case RuntimePlatform.IPhonePlayer:
                    {
                        iOSCodecStop();
                        break;
                    }
            }
        }

        #endregion

        #region codec callbacks

        /// <summary>
        /// User callbacks are invoked directly here, while creating and destroying the marker pools
        /// is queued for Update. Because Update runs one action per frame, the two init actions for
        /// PLAYING take two frames.
        /// </summary>
        private void _OnStatusChange(DecodeStatus status)
        {
            switch (status)
            {
                case DecodeStatus.START:
                    _OnStart?.Invoke();
                    break;
                case DecodeStatus.PLAYING:
                    _InitRectTargets();
                    _InitPointTargets();
                    _OnPlaying?.Invoke();
                    break;
                case DecodeStatus.STOP:
                    _DeinitTargets();
                    _DeinitPointTargets();
                    _OnStoped?.Invoke();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the texture for the current texture_width and texture_height. It is reached
        /// through the queue from _OnFrameSize, so it runs in Update.
        /// </summary>
        public void resetTexture()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxPlayer:
                    {
                        windowsTextureReset();
                        break;
                    }
                case RuntimePlatform.Android:
                    {
                        androidTextureReset();
                        break;
                    }
                case RuntimePlatform.IPhonePlayer:
                    {
                        iOSTextureReset();
                        break;
                    }
            }
        }

        private void _OnFrameSize(int width, int height)
        {
            // The size fields change at once but the texture is rebuilt later, so marker scaling
            // can use the new size before the texture changes.
            texture_width = width;
            texture_height = height;
            lock (_actionQueue) _actionQueue.Enqueue(resetTexture); // 安排到主线程执行
        }

        /// <summary>
        /// Only keeps the reference and raises the flag. If several frames arrive between two
        /// Updates, only the last one is uploaded.
        /// </summary>
        private void _OnFrameRendered(byte[] imageBlob)
        {
            _imageBlob = imageBlob;
            _frameUpdate = true;
        }

        /// <summary>
        /// Every decoder error string is logged and reported as the same OPEN_FAILED code.
        /// </summary>
        private void _OnDecError(string err)
        {
            Debug.LogError(err);
            _OnError?.Invoke(ErrCode.OPEN_FAILED);
        }

        /// <summary>
        /// Runs in each Update after the queued action. The flag is cleared only after the platform
        /// upload.
        /// </summary>
        void textureImgUpdate()
        {
            if (_frameUpdate)
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.LinuxPlayer:
                        {
                            windowsTextureUpdate();
                            break;
                        }
                    case RuntimePlatform.Android:
                        {
                            androidTextureUpdate();
                            break;
                        }
                    case RuntimePlatform.IPhonePlayer:
                        {
                            iOSTextureUpdate();
                            break;
                        }
                }
                _frameUpdate = false;
            }
        }

        #endregion

        #region Rect Targets

        private void _InitRectTargets()
        {
            // Loads the prefab from Resources and builds a fixed pool of 10 inactive boxes under
            // the RawImage; _RectUpdatePerform shows at most that many.
            lock (_actionQueue) _actionQueue.Enqueue(() =>
            {
                if (rawImage == null) return;

                RectTarget _RT_instance;
                _rect_target_prefab = Resources.Load("VideoCodecPrefabs/rect_targets") as GameObject;
                _rect_targets = new List<RectTarget>();
                for (int i = 0; i < 10; i++)
                {
                    _RT_instance = Instantiate(_rect_target_prefab, rawImage.transform).GetComponent<RectTarget>();
                    _RT_instance.gameObject.SetActive(false);
                    _rect_targets.Add(_RT_instance);
                }
                _rect_is_actived = true;
            });
        }

        private void _DeinitTargets()
        {
            lock (_actionQueue) _actionQueue.Enqueue(() =>
            {
                if (_rect_targets == null) return;
                // Destroys indices 0 to 9, matching the 10 entries created at init.
                for (int i = 0; i < 10; i++)
                {
                    if (_rect_targets[i] != null) Destroy(_rect_targets[i].gameObject);
                }
                _rect_targets = null;
                _rect_is_actived = false;
            });
        }

        /// <summary>
        /// Hides every active box; used by the timed clears, CloseRectTarget and null updates.
        /// </summary>
        private void _ClearRectTargets()
        {
            if (!_rect_is_actived) return;
            foreach (RectTarget rt in _rect_targets)
            {
                if (rt.gameObject.activeInHierarchy)
                    rt.gameObject.SetActive(false);
            }
        }

        private void _RectUpdatePerform(RectParams[] rect_params)
        {
            if (!_rect_is_actived) return;
            if (rect_params == null)
            {
                _ClearRectTargets();
                return;
            }
            // Boxes beyond the 10 in the pool are ignored. Boxes shown by earlier calls beyond
            // this call's count stay as they were.
            int _len = rect_params.Length <= 10 ? rect_params.Length : 10;
            for (int i = 0; i < _len; i++)
            {
                if (_rect_targets == null) break;
                Rect prt = rawImage.gameObject.GetComponent<RectTransform>().rect;
                _rect_targets[i].gameObject.SetActive(true);
                // Maps video pixel coordinates into the RawImage rect. With a 1920x1080 stream
                // shown in a 960x540 rect, position (100,200) becomes (50,100) and a 400x300 box
                // becomes 200x150.
                Vector2 new_position = new Vector2(rect_params[i].position.x * prt.width / texture_width,
                    rect_params[i].position.y * prt.height / texture_height);
                Vector2 new_size = new Vector2(rect_params[i].width * prt.width / texture_width,
                    rect_params[i].height * prt.height / texture_height);
                _rect_targets[i].UpdatePositionAndSize(rect_params[i].rect_name, new_position, new_size);
            }
        }

        #endregion

        #region Point Targets

        private void _InitPointTargets()
        {
            lock (_actionQueue) _actionQueue.Enqueue(() =>
            {
                if (rawImage == null) return;

                PointTarget _PT_instance;
                _point_target_prefab = Resources.Load("VideoCodecPrefabs/point_targets") as GameObject;
                _point_targets = new List<PointTarget>();
                // Pool of 17 point markers, the same cap that _PointUpdatePerform applies.
                for (int i = 0; i < 17; i++)
                {
                    _PT_instance = Instantiate(_point_target_prefab, rawImage.transform).GetComponent<PointTarget>();
                    _PT_instance.gameObject.SetActive(false);
                    _point_targets.Add(_PT_instance);
                }
                _point_is_actived = true;
            });
        }

        private void _DeinitPointTargets()
        {
            lock (_actionQueue) _actionQueue.Enqueue(() =>
            {
                if (_point_targets == null) return;
                // Destroys indices 0 to 16, matching the 17 entries created at init.
                for (int i = 0; i < 17; i++)
                {
                    if (_point_targets[i] != null) Destroy(_point_targets[i].gameObject);
                }
                _point_targets = null;
                _point_is_actived = false;
            });
        }

        private void _ClearPointTargets()
        {
            if (!_point_is_actived) return;
            foreach (PointTarget pt in _point_targets)
            {
                if (pt.gameObject.activeInHierarchy)
                    pt.gameObject.SetActive(false);
            }
        }

        private void _PointUpdatePerform(Vector2[] poss)
        {
            if (!_point_is_actived) return;
            if (poss == null)
            {
                _ClearPointTargets();
                return;
            }
            // Points beyond the 17 in the pool are dropped.
            int _len = poss.Length <= 17 ? poss.Length : 17;
            for (int i = 0; i < _len; i++)
            {
                if (_point_targets == null) break;
                Rect prt = rawImage.gameObject.GetComponent<RectTransform>().rect;
                _point_targets[i].gameObject.SetActive(true);
                // Same scaling as the rectangles: with a 1920x1080 stream in a 960x540 rect,
                // (100,200) lands at (50,100).
                Vector2 new_position = new Vector2(poss[i].x * prt.width / texture_width,
                    poss[i].y * prt.height / texture_height);
                _point_targets[i].UpdatePositionAndSize(new_position);
            }
        }

        #endregion

        private void Awake()
        {
            ffmpeg.RootPath = string.Empty;
        }
       
        void Update()
        {
            // The action is taken under the lock but run outside it, so the lock is held only for
            // the dequeue and not while the action runs.
            Action action = null;
            lock (_actionQueue)
            {
                if (_actionQueue.Count > 0)
                    action = _actionQueue.Dequeue();
            }
            action?.Invoke();

            // update image
            textureImgUpdate();
        }

        void OnDestroy()
        {
            // Stopping here halts the decoder when the component is destroyed.
            Stop();
        }

        #region iOS codec init
        /// <summary>
        /// iOS init and stop have empty bodies, so on iPhone Play starts no decoder.
        /// </summary>
        internal void iOSCodecInit(string ip, int port)
        {

        }
        internal void iOSCodecStop()
        {

        }
        internal void iOSTextureUpdate()
        {
            texture2D.LoadRawTextureData(_imageBlob);
            texture2D.Apply();
        }
        internal void iOSTextureReset()
        {
            // create texture
            texture2D = new Texture2D(texture_width, texture_height, TextureFormat.RGB24, false);
            texture2D.Apply();
            if (rawImage != null)
            {
                rawImage.texture = texture2D;
            }
        }
        #endregion
    }
}
