/*
 * Orbits a camera around a center transform for a level view, with right-mouse drag turning it and
 * the scroll wheel changing its distance, both each LateUpdate. InitLevelCamera must run first: it
 * stores the center and camera, places the camera on a fixed 30° pitch, 45° yaw ray, and saves
 * that pose as the default DefaultView restores. The pose is held in m_CenterOffset (camera
 * position relative to the center) and m_LookOffset (camera forward). The rotation and distance
 * steps change these and then write them back to the transform. The touch helpers at the end only
 * read Input and change no state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameMain
{
    [DisallowMultipleComponent]
    public class LevelCamera : MonoBehaviour
    {
        private readonly string m_MouseX = "Mouse X";
        private readonly string m_MouseY = "Mouse Y";
        private readonly string m_MouseScrollWheel = "Mouse ScrollWheel";
        /// <summary>
        /// Field of view set by InitLevelCamera and DefaultView; scrolling changes distance, not
        /// this value.
        /// </summary>
        private readonly float m_FieldOfView = 30f;

        [SerializeField] private Camera m_MainCamera;
        [SerializeField] private Transform m_CameraTransform;
        [SerializeField] private Transform m_Center;
        /// <summary>
        /// Shift added to the 8-unit orbit vector in InitLevelCamera; since m_LookOffset comes from
        /// the unshifted ray, the line of sight at start passes through m_Center plus this shift
        /// rather than through m_Center.
        /// </summary>
        [SerializeField] private Vector3 m_Offset = new Vector3(-1.1f, 0f, 1.1f);

        /// <summary>
        /// These initial values are overwritten by InitLevelCamera; DefaultView returns to whatever
        /// that call stored.
        /// </summary>
        private Vector3 m_DefaultCenterOffset = new Vector3(-5.89898f, 4f, -3.398979f);
        private Vector3 m_CenterOffset = new Vector3(-5.89898f, 4f, -3.398979f);
        private Vector3 m_DefaultLookOffset = new Vector3(0.6123725f, -0.5f, 0.6123725f);
        private Vector3 m_LookOffset = new Vector3(0.6123725f, -0.5f, 0.6123725f);
        /// <summary>
        /// Distance limits: UpdateCameraFOV clamps the length of m_CenterOffset into [m_MinValue,
        /// m_MaxValue] every frame.
        /// </summary>
        [Space(5f)] [SerializeField] [Range(8f, 20f)]
        private float m_MinValue = 8f;
        [SerializeField] [Range(8f, 20f)] private float m_MaxValue = 15f;

        /// <summary>
        /// False until both references are assigned by InitLevelCamera or the inspector;
        /// UpdateCamera skips all work until then.
        /// </summary>
        private bool AllExist => m_Center && m_CameraTransform;

        public void InitLevelCamera(Transform center, Camera mainCamera)
        {
            m_Center = center;
            m_CameraTransform = mainCamera.transform;
            m_MainCamera = mainCamera;
            m_MainCamera.fieldOfView = m_FieldOfView;
            Vector3 leftYPv = Vector3.up * 45f;
            Vector3 xPvForward = Quaternion.Euler(Vector3.right * 30) * Vector3.back;
            Vector3 direction = Quaternion.Euler(leftYPv) * xPvForward;
            // Worked through: back (0,0,-1) turned 30° about X is (0, 0.5, -0.866), then 45° about
            // Y about (-0.612, 0.5, -0.612); times 8 plus the default m_Offset (-1.1, 0, 1.1)
            // gives about (-6.0, 4, -3.8), a distance near 8.15 inside the default zoom range.
            m_CenterOffset = m_DefaultCenterOffset = direction.normalized * 8f + m_Offset;
            m_CameraTransform.SetPositionAndRotation(m_CenterOffset + m_Center.position, Quaternion.Euler(30f, 45f, 0f));
            // Forward of Euler(30, 45, 0) is about (0.612, -0.5, 0.612), opposite the unshifted
            // orbit ray, so the camera faces back toward the center.
            m_LookOffset = m_DefaultLookOffset = m_CameraTransform.forward;
        }

        private void LateUpdate()
        {
            UpdateCamera();
        }

        private void UpdateCamera()
        {
            if (!AllExist)
            {
                return;
            }

            UpdateCameraRotation();
            UpdateCameraFOV();
        }

        private void UpdateCameraRotation()
        {
            // Rotates only while the right mouse button is held and the pointer is not over UI;
            // with no EventSystem the UI test is skipped.
            if (Input.GetKey(KeyCode.Mouse1) && !(EventSystem.current && EventSystem.current.IsPointerOverGameObject()))
            {
                float offsetX = Input.GetAxis(m_MouseX);
                float offsetY = -Input.GetAxis(m_MouseY);
                // Degrees per frame are axis × deltaTime × 180: an axis reading of 1 at 60 fps
                // turns 3°.
                float rotationX = offsetY * Time.deltaTime * 180f;
                float rotationY = offsetX * Time.deltaTime * 180f;
                var tempCenterOffset = Quaternion.AngleAxis(rotationX, m_CameraTransform.right) * m_CenterOffset;
                var tempLookOffset = Quaternion.AngleAxis(rotationX, m_CameraTransform.right) * m_LookOffset;
                // The dot is the sine of the camera's height angle above the center, so 0.1 to 0.9
                // keeps it between about 5.7° and 64°; a pitch step leaving that band is dropped
                // for both vectors, while the yaw below still applies.
                float dot = Vector3.Dot(Vector3.up, tempCenterOffset.normalized);
                if (dot >= 0.1f && dot <= 0.9f)
                {
                    m_CenterOffset = tempCenterOffset;
                    m_LookOffset = tempLookOffset;
                }
                // Yaw turns both vectors about world up by the same angle, keeping the view
                // direction matched to the position.
                m_CenterOffset = Quaternion.AngleAxis(rotationY, Vector3.up) * m_CenterOffset;
                m_LookOffset = Quaternion.AngleAxis(rotationY, Vector3.up) * m_LookOffset;
                var translation = m_CenterOffset + m_Center.position;
                var rotation = Quaternion.LookRotation(m_LookOffset);
                m_CameraTransform.SetPositionAndRotation(translation, rotation);
            }
        }


        /// <summary>
        /// Reads m_Center and m_MainCamera without the AllExist check, so InitLevelCamera must have
        /// run; resets field of view, distance and angle at once.
        /// </summary>
        public void DefaultView()
        {
            m_MainCamera.fieldOfView = m_FieldOfView;
            m_CenterOffset = m_DefaultCenterOffset;
            var translation = m_CenterOffset + m_Center.position;
            m_LookOffset = m_DefaultLookOffset;
            var rotation = Quaternion.LookRotation(m_LookOffset);
            m_CameraTransform.SetPositionAndRotation(translation, rotation);
        }

        /// <summary>
        /// Zooms by distance, not field of view; it runs on every frame the pointer is off UI, so a
        /// length outside the limits snaps to the nearest one even without scrolling.
        /// </summary>
        private void UpdateCameraFOV()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            float offsetY = -Input.GetAxis(m_MouseScrollWheel);
            // Example: scroll axis -0.1 at 60 fps adds 0.1 × 0.0167 × 1000 ≈ 1.67, taking a
            // distance of 8.15 to about 9.8.
            float rotation = offsetY * Time.deltaTime * 1000f + m_CenterOffset.magnitude;
            rotation = Mathf.Clamp(rotation, m_MinValue, m_MaxValue);
            m_CenterOffset = m_CenterOffset.normalized * rotation;
            var translation = m_CenterOffset + m_Center.position;
            var lookDir = Quaternion.LookRotation(m_LookOffset);
            m_CameraTransform.SetPositionAndRotation(translation, lookDir);
        }

        /// <summary>
        /// Positive when the two touches move closer since last frame, negative when they spread,
        /// zero unless exactly two touches are down.
        /// </summary>
        private float MultiFingersDistance()
        {
            //触控点不等于2时返回距离为0
            if (Input.touchCount != 2)
            {
                return 0;
            }

            //获取手指1的信息
            Touch _touch0 = Input.GetTouch(0);
            //获取手指2的信息
            Touch _touch1 = Input.GetTouch(1);
            //获取手指1上一帧的位置
            Vector2 _touch0PrevPos = _touch0.position - _touch0.deltaPosition;
            //获取手指2上一帧的位置
            Vector2 _touch1PrevPos = _touch1.position - _touch1.deltaPosition;
            //计算出并返回两手指前后帧的距离的差值
            float _prevDistance = Vector2.Distance(_touch0PrevPos, _touch1PrevPos);
            float _currDistance = Vector2.Distance(_touch0.position, _touch1.position);
            return _prevDistance - _currDistance;
        }

        /// <summary>
        /// True only for exactly one touch in Began; the Moved and Stationary checks below keep the
        /// same one-touch rule.
        /// </summary>
        private bool SingleFingerPhaseBegan()
        {
            if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).phase == TouchPhase.Began;
            }

            return false;
        }

        private bool SingleFingerPhaseMoved()
        {
            if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).phase == TouchPhase.Moved;
            }

            return false;
        }

        private bool SingleFingerPhaseStationary()
        {
            if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).phase == TouchPhase.Stationary;
            }

            return false;
        }

        /// <summary>
        /// 手指离开屏幕
        /// </summary>
        private bool SingleFingerPhaseEnded()
        {
            // Counts every frame with no touches as ended, not only the frame a finger lifts.
            return Input.touchCount <= 0;
        }

        /// <summary>
        /// Checks only the first two touches, even when more are down.
        /// </summary>
        private bool MultiFingersPhaseBegan()
        {
            if (Input.touchCount >= 2 &&
                (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began))
            {
                return true;
            }

            return false;
        }

        private bool MultiFingersPhaseMoved()
        {
            if (Input.touchCount >= 2 &&
                (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the first two touches are both Stationary.
        /// </summary>
        private bool MultiFingersPhaseStationary()
        {
            if (Input.touchCount >= 2 && Input.GetTouch(0).phase == Input.GetTouch(1).phase &&
                Input.GetTouch(1).phase == TouchPhase.Stationary)
            {
                return true;
            }

            return false;
        }

        private bool MultiFingersPhaseEnded()
        {
            // True for zero or one touch.
            return Input.touchCount < 2;
        }
    }
}
