/*
 * Drives a menu scene's scripted drone and camera motion with DOTween sequences, together with a
 * Timeline director, door-handle emission, a fade canvas and a post-exposure ramp on a URP volume.
 * Start sets up the shared references and initial states once. Each public method then kills the
 * sequence held in m_Sequence before building or clearing its own, so at most one choreography
 * runs at a time. OpenTheDoor plays the fly-out and hands control back to its caller once exposure
 * has ramped up, while ResetMenuPerformance puts drone, camera, director, material, canvas and
 * exposure back to their start values. TurnToLabTable and LabFormDefaultView move the camera to or
 * from a fixed lab-table pose, either animated or instantly.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace GameMain
{
    public class MenuPerformance : MonoBehaviour
    {
        /// <summary>
        /// Rest pose restored by ResetMenuPerformance; SetPositionAndRotation applies these in
        /// world space, the child's values included.
        /// </summary>
        private readonly Vector3 m_DroneDefaultPosition = new Vector3(0, 0.203f, 1.45f);
        private readonly Vector3 m_DroneDefaultRotation = new Vector3(0, 0, 0);
        private readonly Vector3 m_DroneChildDefaultPosition = new Vector3(0, 0, 0);
        private readonly Vector3 m_DroneChildDefaultRotation = new Vector3(12,15, 0);
        /// <summary>
        /// Exposure at rest; OpenTheDoor ramps it from this value up to 10.
        /// </summary>
        private readonly float  m_PostExposureDefaultValue = 0.8f;

        [SerializeField]private Ease m_Ease = Ease.OutQuart;
        [SerializeField]private Ease m_AccelerationEase = Ease.InExpo;
        [SerializeField][Tooltip("开门前无人机、相机移动的时间")] 
        private float m_BeforeOpentheDoorDuration = 1;
        /// <summary>
        /// Absolute start time, within the OpenTheDoor sequence, of the accelerated fly-out moves;
        /// with the defaults (1 and 1) they begin exactly as the approach moves end.
        /// </summary>
        [SerializeField]private float m_DroneAndcameraMoveToDoorIntervalTime = 1;
        [SerializeField][Tooltip("开门后无人机、相机移动的时间")]
        private float m_AfterOpentheDoorDuration = 2;
        /// <summary>
        /// Start time of the exposure ramp; with the defaults the ramp, and so the caller's
        /// callback, ends at 1.5 + 0.8 = 2.3 s, before the fly-out ends at 1 + 2 = 3 s.
        /// </summary>
        [SerializeField]private float m_PostExposureIntervalTime = 1.5f;
        [SerializeField]private float m_PostExposureDuration = 0.8f;



        [Space(5), SerializeField] private MenuCamera m_MenuCamera;

        [SerializeField] private Transform m_Drone;
        [SerializeField] private Animator m_DroneChildAnimator;
        /// <summary>
        /// Set from the animator's transform in InitMenuPerformance, so it exists only after Start.
        /// </summary>
        private Transform m_DroneChild;

        [Space(5), SerializeField] private PlayableDirector m_Director;
        [SerializeField] private PlayableAsset m_PlayableAsset;
        [Space(5), SerializeField] private MeshRenderer m_DoorHandleMeshRender;
        private Material m_DoorHandleMaterial;

        [Space(5), SerializeField] private Volume m_Volume;
        private ColorAdjustments m_ColorAdjustments;

        [Space(5), SerializeField] private Canvas m_FadeCanvas;

        Sequence m_Sequence;

        void Start()
        {
            InitMenuPerformance();
        }

        private void InitMenuPerformance()
        {
            if (m_DroneChildAnimator == null)
            {
                // Falls back to the first Animator under the drone; one must exist there, since
                // its transform is read next.
                m_DroneChildAnimator = m_Drone.GetComponentInChildren<Animator>();
            }
            m_DroneChild = m_DroneChildAnimator.transform;

            if (m_PlayableAsset)
            {
                // The director plays a copy of the assigned asset; with none assigned it keeps
                // whatever asset it already has.
                m_Director.playableAsset = GameObject.Instantiate(m_PlayableAsset);
            }
            // Playback starts only from OpenTheDoor, at time 0.
            m_Director.playOnAwake = false;
            m_Director.initialTime = 0;

            // Renderer.material gives this renderer its own material instance, so toggling
            // emission affects only this handle.
            m_DoorHandleMaterial = m_DoorHandleMeshRender.material;
            m_DoorHandleMaterial.DisableKeyword("_EMISSION");

            m_FadeCanvas.gameObject.SetActive(false);
            m_FadeCanvas.sortingOrder = 90000;

            if (m_Volume)
            {
                // The override stays cached for the exposure tween in OpenTheDoor; if the profile
                // lacks it, the field is null.
                if (m_Volume.profile.TryGet(out m_ColorAdjustments))
                {
                    m_ColorAdjustments.postExposure.value = m_PostExposureDefaultValue;
                }

                // Bloom and tonemapping stay active only at the High performance level; every
                // other level turns them off.
                bool isHighPerformance = DevicePerformanceUtility.GetDevicePerformanceLevel() == DevicePerformanceLevel.High;
                if (m_Volume.profile.TryGet(out Bloom bloom))
                {
                    bloom.active = isHighPerformance;
                }
                if (m_Volume.profile.TryGet(out Tonemapping tonemapping))
                {
                    tonemapping.active = isHighPerformance;
                }
            }
        }

        /// <summary>
        /// 重置菜单表演
        /// </summary>
        public void ResetMenuPerformance()
        {
            // The sequence is killed first, then each transform's own tweens, so nothing still
            // running can overwrite the poses set next.
            m_Sequence?.Kill();
            m_Sequence = null;

            m_Drone.DOKill();
            m_Drone.SetPositionAndRotation(m_DroneDefaultPosition, Quaternion.Euler(m_DroneDefaultRotation));

            m_DroneChild.DOKill();
            m_DroneChild.SetPositionAndRotation(m_DroneChildDefaultPosition, Quaternion.Euler(m_DroneChildDefaultRotation));
            // Restores layer 1 of the drone animator to full weight; OpenTheDoor drops it to 0.
            m_DroneChildAnimator.SetLayerWeight(1, 1);

            m_MenuCamera.DefaultView();

            // Stopping and zeroing the start time lets the next OpenTheDoor replay the timeline
            // from its beginning.
            m_Director.Stop();
            m_Director.initialTime = 0;

            m_DoorHandleMaterial = m_DoorHandleMeshRender.material;
            m_DoorHandleMaterial.DisableKeyword("_EMISSION");

            m_FadeCanvas.gameObject.SetActive(false);

            if (m_Volume && m_Volume.profile.TryGet(out m_ColorAdjustments))
            {
                 m_ColorAdjustments.postExposure.value =m_PostExposureDefaultValue;
            }
        }

        bool HitDrone()
        {
            // True only on the frame the left button goes down and the nearest hit within 200
            // units, on any layer but the UI layer, has the same hash code as m_Drone.
            if (false == Input.GetKeyDown(KeyCode.Mouse0)) return false;

            Vector3 mouseScreenPos = Input.mousePosition;
            if (false == Physics.Raycast(m_MenuCamera.MainCamera.ScreenPointToRay(mouseScreenPos), out var cameraHitInfo, 200, ~(1 << Constant.Layer.UILayerId)))
                return false;

            if (cameraHitInfo.transform.GetHashCode() != m_Drone.GetHashCode())
                return false;

            return true;
        }

        #region 打开家门“镜头飞出去的表演”
        /// <summary>
        /// 对“完成试验”按钮的响应
        /// </summary>
        public void OpenTheDoor(Action callback)
        {
            // Stops tweens left on the drone or its child by earlier calls before the new sequence
            // takes over.
            m_Drone.DOKill();
            m_DroneChild.DOKill();
            m_DroneChildAnimator.SetLayerWeight(1, 0);

            m_Sequence?.Kill();
            m_Sequence = DOTween.Sequence();

            m_MenuCamera.DefaultView(false);
            m_FadeCanvas.gameObject.SetActive(true);

            Transform cameraTransform = m_MenuCamera.CameraTransform;

            m_DoorHandleMaterial = m_DoorHandleMeshRender.material;
            m_DoorHandleMaterial.EnableKeyword("_EMISSION");

            if (m_Director)
            {
                m_Director.Play();
            }

            Vector3 droneDefaultPosition = new Vector3(0, 0.67f, 1.45f);
            Quaternion droneDefaultRotation = Quaternion.Euler(0, 180, 0);
            Quaternion droneChildDefaultRotation = Quaternion.Euler(15, 180, 0);

            Vector3 cameraDefaultPostion = new Vector3(0, 0.647f, 1.96f);

            // Fly-out targets lie 8 units further along -Z and 0.16 along -X: the drone ends at
            // (-0.16, 0.67, -6.55) and the camera at (-0.16, 0.647, -6.04), keeping their 0.51 gap
            // in Z.
            Vector3 droneEndPosition = droneDefaultPosition + new Vector3(0, 0, -8) + new Vector3(-0.16f, 0, 0);
            Vector3 cameraEndPosition = cameraDefaultPostion + new Vector3(0, 0, -8) + new Vector3(-0.16f, 0, 0);

            // Join on the empty sequence places all four approach tweens at time 0, running in
            // parallel.
            m_Sequence.Join(m_DroneChild.DORotateQuaternion(droneChildDefaultRotation, m_BeforeOpentheDoorDuration).SetEase(Ease.Linear));

            m_Sequence.Join(m_Drone.DOMove(droneDefaultPosition, m_BeforeOpentheDoorDuration).SetEase(Ease.Linear));
            m_Sequence.Join(m_Drone.DORotateQuaternion(droneDefaultRotation, m_BeforeOpentheDoorDuration).SetEase(Ease.Linear));
            m_Sequence.Join(cameraTransform.DOMove(cameraDefaultPostion, m_BeforeOpentheDoorDuration).SetEase(Ease.Linear));

            // Insert uses absolute times; if the interval were shorter than the approach duration,
            // two DOMove tweens would drive the same transform at once.
            m_Sequence.Insert(m_DroneAndcameraMoveToDoorIntervalTime, m_Drone.DOMove(droneEndPosition, m_AfterOpentheDoorDuration).SetEase(m_AccelerationEase));
            m_Sequence.Insert(m_DroneAndcameraMoveToDoorIntervalTime, cameraTransform.DOMove(cameraEndPosition, m_AfterOpentheDoorDuration).SetEase(m_AccelerationEase));

            float postExposureStartValue = m_PostExposureDefaultValue;
            // Ramps exposure from 0.8 to 10 into the cached ColorAdjustments; on completion the
            // caller's callback runs and the fade canvas is hidden again.
            m_Sequence.Insert(m_PostExposureIntervalTime, 
                DOTweenUtility.SingleDOTweenTo(postExposureStartValue, 10.0f, m_PostExposureDuration,
                (float postExposureValue) =>{ m_ColorAdjustments.postExposure.value = postExposureValue; },
                () =>{ callback?.Invoke(); m_FadeCanvas.gameObject.SetActive(false); }));

            m_Sequence.Play();
        }
        #endregion

        #region 移动位置
        public void TurnToLabTable(bool turnToLabTable = true, Action callback = null)
        {
            Transform cameraTransform = m_MenuCamera.CameraTransform;

            m_Sequence?.Kill();
            m_Sequence = DOTween.Sequence();

            // Both branches move and rotate over 1 s, but the callback hangs on the 0.8 s scale
            // tween, so it fires 0.2 s before the camera settles.
            if (turnToLabTable)
            {
                m_MenuCamera.DefaultView(false);

                Vector3 endPosition = new Vector3(1.25f, 0.95f, -0.35f);
                Vector3 endRotation = new Vector3(0, -90, 0);

                m_Sequence.Join(cameraTransform.DOMove(endPosition, 1).SetEase(m_Ease));
                m_Sequence.Join(cameraTransform.DORotate(endRotation, 1).SetEase(m_Ease));
                m_Sequence.Join(cameraTransform.DOScale(Vector3.one, 0.8f).SetEase(m_Ease).OnComplete(() => { callback?.Invoke(); }));
             
            }
            else
            {
                Vector3 endPosition = new Vector3(0, 0.18f, 1.89f);
                Vector3 endRotation = new Vector3(-13.23f, 180, 0);

                m_Sequence.Join(cameraTransform.DOMove(endPosition, 1).SetEase(m_Ease));
                m_Sequence.Join(cameraTransform.DORotate(endRotation, 1).SetEase(m_Ease));
                m_Sequence.Join(cameraTransform.DOScale(Vector3.one, 0.8f).SetEase(m_Ease).OnComplete(() => { callback?.Invoke(); }));
                // Only the return trip calls DefaultView(), once the whole 1 s sequence has
                // finished.
                m_Sequence.OnComplete(() => { m_MenuCamera.DefaultView(); });
            }

            m_Sequence.Play();
        }

        public void LabFormDefaultView()
        {
            // No new sequence is built here; m_Sequence stays null until another call creates one.
            m_Sequence?.Kill();
            m_Sequence = null;

            m_MenuCamera.DefaultView(false);

            Transform cameraTransform = m_MenuCamera.CameraTransform;
            // Same pose as the lab-table target in TurnToLabTable, applied at once with no tween.
            Vector3 endPosition = new Vector3(1.25f, 0.95f, -0.35f);
            Vector3 endRotation = new Vector3(0, -90, 0);
            cameraTransform.SetPositionAndRotation(endPosition, Quaternion.Euler(endRotation));
        }
        #endregion
    }
}
