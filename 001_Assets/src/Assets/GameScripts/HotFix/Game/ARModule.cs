/*
 * Finds fiducial markers in a texture with OpenCV and moves the AR camera so a linked game object
 * appears on the marker. initEnv takes the frame texture, builds pinhole intrinsics and the marker
 * detector, and may start a background worker. current_status hands the frame back and forth:
 * Update copies the texture into imgMat (IDLE to PROCESSIMG), the worker mirrors it and finds
 * markers (to SHOW), and Update applies the poses (back to IDLE). When a marker is out of view,
 * the linked object is hidden, and bullet entities are hidden once per loss.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FrostweepGames.VoicePro;
using GameMain;
using GameMain.Constant;
using OpenCVForUnity.Calib3dModule;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.RectangleTrack;
using OpenCVForUnity.UnityUtils;
using OpenCVForUnity.UnityUtils.Helper;
using OpenCVMarkerBasedAR;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace com.zalbevia.f09.ar
{
    /// <summary>
    ///     Aruco Detector 多标签Ar 模块
    ///     为了多标签得支持，每次识别必须使用新的摄像机，且只支持单一标签注视
    /// </summary>
    public class ARModule : MonoBehaviour
    {
        #region field

        /// <summary>
        /// initEnv sets both textures to the same texture. imgTexture is the one copied into imgMat
        /// on each IDLE step.
        /// </summary>
        private Texture2D imgTexture;
        private Texture2D sourceTexture;

        public Camera ARCamera;
        private Mat camMatrix;

        [Tooltip("If true, only the first element of markerSettings will be processed.")]
        public bool shouldMoveARCamera;
        private MatOfDouble distCoeffs;
        public bool IsArRunning;

        /// <summary>
        /// The marker detector.
        /// </summary>
        private MarkerDetector markerDetector;

        /// <summary>
        /// The marker settings.
        /// </summary>
        public MarkerSettings[] markerSettings;
        private Matrix4x4 invertYM;
        private Matrix4x4 invertZM;
        private Mat imgMat;
        private Mat transMat;

        /// <summary>
        /// Read and written by both the main thread and the worker loop. It orders who touches
        /// imgMat and findMarkers.
        /// </summary>
        private ARTaskStatus current_status;
        /// <summary>
        /// One slot per markerSetting. It holds the index in findMarkers of the matching marker, or
        /// -1 when that marker is not in view.
        /// </summary>
        private int[] has_find_settings_index;
        private List<Marker> findMarkers;

        [SerializeField] private RawImage rawImage;
        /// <summary>
        /// Passed to processFrame. initTexture sets it to 1, or to the screen width/height ratio in
        /// the else branch.
        /// </summary>
        private float imageSizeScale;
        public bool isMaker;
        /// <summary>
        /// Set while a marker is in view. The first frame without it hides every "Bullet" entity
        /// and then clears the flag.
        /// </summary>
        private bool isShowBulletGroup;

        /// <summary>
        /// Taken from the first matched setting and reused after that, even when a different
        /// setting matches later.
        /// </summary>
        private GameObject ARGameObject;
        private StringBuilder m_StringBuilder = new StringBuilder();

        private StringBuilder m_StringBuilder_1 = new StringBuilder();
        /// <summary>
        /// Set true when a setting's marker is seen and false when one is missing. With several
        /// settings, the last one in the loop decides.
        /// </summary>
        public bool CodeHide { get; private set; }

        private CancellationTokenSource cts;

        #endregion

        #region unity callback

        private void Awake()
        {
            IsArRunning = false;
            initTexture();
            // Starts at 60 degrees. initEnv later replaces this with the calibrated value.
            ARCamera.fieldOfView = 60;
            // Expects ARCamera to have at least two children. The second one starts hidden.
            ARCamera.transform.GetChild(1).gameObject.SetActive(false);
            cts = new CancellationTokenSource();
        }

        // Update is called once per frame
        private void Update()
        {
            // deteUpdate moves the status machine forward only while AR is running.
            if (IsArRunning)
                deteUpdate();
        }

        private void OnDisable()
        {
            // Ends the worker loop at its next check, because frameProcessTask loops while
            // IsArRunning is true.
            IsArRunning = false;
        }

        #endregion

        #region

        /// <summary>
        /// 初始化屏幕纹理边界
        /// </summary>
        private void initTexture()
        {
            float w = Screen.width;
            float h = Screen.height;
            imageSizeScale = 1f;
            // Sizes this RectTransform to the screen. The orthographic size set below gives one
            // world unit per pixel of height.
            gameObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
            var scaleW = Screen.width / w;
            var scaleH = Screen.height / h;
            if (scaleW <= scaleH)
            {
                Camera.main.orthographicSize = h / 2f;
            }
            else
            {
                Camera.main.orthographicSize = w * Screen.height / Screen.width / 2f;
                imageSizeScale = Screen.width / (float)Screen.height;
            }
        }

        /// <summary>
        /// 切换newRenderTexture后 初始化ar参数
        /// (重置ar参数实际上是 重新确认三个矩阵 摄像机、投影、尺度R的数据 )
        /// </summary>
        /// <param name="F09Texture"></param>
        public async void initEnv(Texture2D F09Texture)
        {
            sourceTexture = F09Texture;
            imgTexture = F09Texture;
            Debug.Log($"Texture2D F09Texture ={imgTexture}");
            gameObject.transform.GetComponent<RectTransform>()
                .sizeDelta = new Vector2(imgTexture.width, imgTexture.height);
            rawImage.texture = imgTexture;
            Debug.Log("Screen.width " + Screen.width + " Screen.height " + Screen.height + " Screen.orientation " +
                      Screen.orientation);

            // Both Mats match the texture's size in 8-bit RGBA. texture2DToMat needs imgMat to
            // have the same dimensions as imgTexture.
            imgMat = new Mat(imgTexture.height, imgTexture.width,
                CvType.CV_8UC4);
            transMat = new Mat(imgTexture.height, imgTexture.width,
                CvType.CV_8UC4);
            float imgW = imgMat.width();
            float imgH = imgMat.height();
            var sizeScale = 1f;
            var scaleW = Screen.width / imgW;
            var scaleH = Screen.height / imgH;
            if (scaleW <= scaleH)
            {
                Camera.main.orthographicSize = imgH / 2f;
            }
            else
            {
                Camera.main.orthographicSize = imgH * Screen.height / Screen.width / 2f;
                sizeScale = Screen.height / (float)Screen.width;
            }

            // The focal length is the larger image side and the principal point is the centre. For
            // a 640×480 image, fx = fy = 640, cx = 320, cy = 240.
            var maxImageSize = (int)Mathf.Max(imgW, imgH);
            double fx = maxImageSize;
            double fy = maxImageSize;
            double cx = imgW / 2f;
            double cy = imgH / 2f;
            camMatrix = new Mat(3, 3, CvType.CV_64FC1);
            camMatrix.put(0, 0, fx);
            camMatrix.put(0, 1, 0);
            camMatrix.put(0, 2, cx);
            camMatrix.put(1, 0, 0);
            camMatrix.put(1, 1, fy);
            camMatrix.put(1, 2, cy);
            camMatrix.put(2, 0, 0);
            camMatrix.put(2, 1, 0);
            camMatrix.put(2, 2, 1.0);
            Debug.Log("camMatrix " + camMatrix.dump());
            // Four zero coefficients model a lens with no distortion.
            distCoeffs = new MatOfDouble(new double[4]);
            Debug.Log("distCoeffs " + distCoeffs.dump());
            var imageSize = new Size(imgW * sizeScale, imgH * sizeScale);
            var apertureWidth = 0;
            var apertureHeight = 0;
            double[] fovx = new double[1];
            double[] fovy = new double[1];
            double[] focalLength = new double[1];
            var principalPoint = new Point(0, 0);
            double[] aspectratio = new double[1];

            // With zero aperture sizes, OpenCV returns fovy in degrees from camMatrix and
            // imageSize.
            Calib3d.calibrationMatrixValues(camMatrix, imageSize, apertureWidth, apertureHeight, fovx, fovy,
                focalLength, principalPoint, aspectratio);
            // Ratio of the field of view over the scaled height to the field of view over the
            // original height. With sizeScale 1 and 640×480, both equal 2·atan(240/640), so the
            // ratio is 1.
            var calibratin_fovy = 2 * Mathf.Atan((float)(imageSize.height / (2 * fy))) /
                                  (Mathf.Atan2((float)cy, (float)fy) + Mathf.Atan2((float)(imageSize.height - cy),
                                      (float)fy));
            if (scaleW < scaleH)
                ARCamera.fieldOfView = (float)(fovy[0] * calibratin_fovy);
            else
                ARCamera.fieldOfView = (float)(fovy[0] * calibratin_fovy);

            // Designs keep the order of markerSettings, so detected ids can be mapped back to
            // settings by getMarkerId.
            var markerDesigns = new MarkerDesign[markerSettings.Length];
            for (var i = 0; i < markerDesigns.Length; i++) markerDesigns[i] = markerSettings[i].markerDesign;
            markerDetector = new MarkerDetector(camMatrix, distCoeffs, markerDesigns);

            invertYM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, 1));
            Debug.Log("invertYM " + invertYM.ToString());
            invertZM = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
            Debug.Log("invertZM " + invertZM.ToString());
            has_find_settings_index = new int[markerSettings.Length];

            // Every linked object starts hidden until its marker is seen.
            foreach (var item in markerSettings) item.setAllARGameObjectsDisable();

            IsArRunning = true;
            current_status = ARTaskStatus.IDLE;
            // The worker only runs when the m_ARGameMode setting is 1. Otherwise nothing moves the
            // status past PROCESSIMG.
            if (GameEntry.Setting.GetInt("m_ARGameMode") == 1)
                await Task.Run(frameProcessTask, cts.Token);
        }

        /// <summary>
        /// arObj 工作任务集
        /// 依据提供数据 进行显示判断 与显示动作
        /// <para>父级操作需要注意 目前假设有 parent 摄像机移动 如果摄像机不移动，不需要计算 parent 矩阵</para>
        /// </summary>
        /// <param name="findMarkers"></param>
        private void arObjGecPerforms(List<Marker> findMarkers)
        {
            // Resets the map on every call, including calls with a null list.
            for (var i = 0; i < markerSettings.Length; i++) has_find_settings_index[i] = -1;

            if (findMarkers == null)
                return;
            if (findMarkers.Count > 0)
                for (var i = 0; i < findMarkers.Count; ++i)
                {
                    var marker = findMarkers[i];
                    for (var j = 0; j < markerSettings.Length; j++)
                    {
                        var markerSetting = markerSettings[j];
                        // If two detected markers share an id, the later one in the list wins.
                        if (marker.id == markerSetting.getMarkerId()) has_find_settings_index[j] = i;
                    }
                }

            for (var i = 0; i < markerSettings.Length; i++)
            {
                var markerSetting = markerSettings[i];
                if (has_find_settings_index[i] == -1)
                {
                    CodeHide = false;
                    var arGameObject = markerSetting.getARGameObject();
                    if (arGameObject != null) arGameObject.SetActive(false);
                    if (isShowBulletGroup)
                    {
                        // Hides every entity in the "Bullet" group the first time the marker goes
                        // missing after being seen.
                        foreach (UnityGameFramework.Runtime.Entity entity in GameEntry.Entity.GetEntityGroup("Bullet").GetAllEntities())
                        {
                            var bulletEntity = entity.Logic as Entity;
                            GameEntry.Entity.HideEntity(bulletEntity);
                        }

                        isShowBulletGroup = false;
                    }
                }
                else
                {
                    isShowBulletGroup = true;
                    // Takes the detected marker's pose and applies invertZM, which scales Z by -1,
                    // to convert it before use.
                    var tempM = findMarkers[has_find_settings_index[i]].transformation;
                    var transM = invertYM * tempM * invertYM;
                    transM = transM * invertYM * invertZM;

                    CodeHide = true;
                    // Called on every frame the marker is visible.
                    GameEntry.Base.ResumeGame();
                    if (ARGameObject == null) ARGameObject = markerSetting.getARGameObject();
                    if (ARGameObject != null)
                    {
                        // Camera world matrix = object world matrix × inverse marker pose. The
                        // object stays where it is and the camera moves around it.
                        transM = ARGameObject.transform.localToWorldMatrix * transM.inverse;
                        ARGameObject.SetActive(true);
                        ARUtils.SetTransformFromMatrix(ARCamera.transform, ref transM);
                    }
                }
            }
        }

        /// <summary>
        /// arObj 工作任务集
        /// 依据提供数据 进行显示判断 与显示动作
        /// 父级操作不需要注意 相机不移动，直接设置空间坐标系
        /// </summary>
        /// <param name="findMarkers"></param>
        private void arObjGecPerformsNoCamMove(List<Marker> findMarkers)
        {
            for (var i = 0; i < markerSettings.Length; i++) has_find_settings_index[i] = -1;

            // Expects a non-null list, unlike arObjGecPerforms.
            for (var i = 0; i < findMarkers.Count; ++i)
            {
                var marker = findMarkers[i];

                for (var j = 0; j < markerSettings.Length; j++)
                {
                    var markerSetting = markerSettings[j];
                    if (marker.id == markerSetting.getMarkerId()) has_find_settings_index[j] = i;
                }
            }

            for (var i = 0; i < markerSettings.Length; i++)
            {
                var markerSetting = markerSettings[i];
                if (has_find_settings_index[i] == -1)
                {
                    var arGameObject = markerSetting.getARGameObject();
                    if (arGameObject != null) arGameObject.SetActive(false);
                }
                else
                {
                    var tempM = findMarkers[has_find_settings_index[i]].transformation;
                    var transM = invertYM * tempM * invertYM; //反转Y
                    transM = transM * invertYM * invertZM; //反转Z
                    // Puts the object at the camera's world matrix times the marker pose. The
                    // camera stays still.
                    transM = ARCamera.transform.localToWorldMatrix * transM; //反转摄像机

                    var arGameObject = markerSetting.getARGameObject();
                    if (arGameObject != null)
                    {
                        ARUtils.SetTransformFromMatrix(arGameObject.transform, ref transM);
                        arGameObject.SetActive(true);
                    }
                }
            }
        }

        private void deteUpdate()
        {
            // SHOW applies the worker's markers and returns to IDLE. IDLE copies the next frame on
            // the main thread and hands it to the worker.
            if (current_status == ARTaskStatus.SHOW)
            {
                arObjGecPerforms(findMarkers);
                current_status = ARTaskStatus.IDLE;
            }
            else if (current_status == ARTaskStatus.IDLE)
            {
                Utils.texture2DToMat(imgTexture, imgMat);
                current_status = ARTaskStatus.PROCESSIMG;
            }

            // Mode 2 overrides camera FOV and rotation every frame, after any pose placement done
            // above.
            if (GameEntry.Setting.GetInt("m_ARGameMode") == 2)
            {
                ARCamera.fieldOfView = 60;
                ARCamera.transform.rotation = Quaternion.Euler(new Vector3(-30, 180, 0));
            }
        }

        private void frameProcessTask()
        {
            while (IsArRunning)
            {
                // After OnDestroy cancels the token, this throws OperationCanceledException and
                // ends the task.
                cts.Token.ThrowIfCancellationRequested();
                if (current_status == ARTaskStatus.PROCESSIMG)
                {
                    // Flip code 1 mirrors the frame left to right into transMat, so imgMat stays
                    // as copied.
                    Core.flip(imgMat, transMat, 1);
                    markerDetector.processFrame(transMat, imageSizeScale);
                    if (shouldMoveARCamera)
                    {
                        //实时检测 摄像机空间矩阵
                        findMarkers = markerDetector.getFindMarkers();
                    }
                    else
                    {
                        //静态 检测 整个世界矩阵 
                        findMarkers = markerDetector.getFindMarkers();
                    }

                    // Hands results to the main thread. The loop spins without work until Update
                    // sets PROCESSIMG again.
                    current_status = ARTaskStatus.SHOW;
                    Task.Delay(10);
                }
            }
        }

        #endregion

        #region ondestroy

        private void OnDestroy()
        {
            // Cancels the token so a running worker loop stops at its next check, then releases
            // the token source.
            cts?.Cancel();
            cts?.Dispose();
        }

        #endregion
    }
}
