/*
 * Orbits the main camera around a fixed look point in a menu scene: right-mouse drag turns it
 * around that point and the scroll wheel changes the camera's field of view. Awake computes the
 * look point from the camera's current pose and the drone's position, moves m_LookAt there, and
 * saves the camera's offset from it as the default. Each LateUpdate, while m_Manual is true,
 * re-places the camera at look point plus m_Offset, applies scroll zoom, then drag rotation.
 * DefaultView restores the saved offset and field of view and can switch that per-frame control
 * off.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameMain
{
    public class MenuCamera : MonoBehaviour
    {
        /// <summary>
        /// Set on start and restored by DefaultView; it lies inside the default 30 to 60 zoom
        /// range.
        /// </summary>
        private readonly float m_DefaultFOV = 45f;
        private readonly string m_MouseX = "Mouse X";
        private readonly string m_MouseY = "Mouse Y";
        private readonly string m_MouseScrollWheel = "Mouse ScrollWheel";
        [SerializeField] private Transform m_Drone;
        [SerializeField] private Transform m_LookAt;
        [SerializeField] private Camera m_MainCamera;
        private Transform m_CameraTransform;
        /// <summary>
        /// Replaced in InitMenuCamera by GetLookPoint's result; the orbit centers on this vector,
        /// and m_LookAt only receives a copy of it.
        /// </summary>
        private Vector3 m_LookAtPosition = new Vector3(0, 0.6f, 1.49f);
        [SerializeField] [Range(10, 100)] private int m_MinFov = 30;
        [SerializeField] [Range(10, 100)] private int m_MaxFov = 60;
        /// <summary>
        /// When false, UpdateCameraByViewMode does nothing, leaving the camera where
        /// DefaultView(false) put it.
        /// </summary>
        private bool m_Manual = true;
        private Vector3 m_DefaultOffset = Vector3.zero;
        private Vector3 m_Offset = Vector3.zero;

        public Camera MainCamera => m_MainCamera;

        public Transform CameraTransform => m_CameraTransform;

        private bool AllExist => m_CameraTransform && m_Manual;

        private void Awake()
        {
            InitMenuCamera();
        }

        private void LateUpdate()
        {
            UpdateCameraByViewMode();
        }

        private void InitMenuCamera()
        {
            m_Manual = true;
            // Falls back to Camera.main when no camera is assigned in the inspector.
            if (m_MainCamera == null)
            {
                m_MainCamera = Camera.main;
            }

            m_CameraTransform = m_MainCamera.transform;
            m_MainCamera.fieldOfView = m_DefaultFOV;
            // GetLookPoint reads m_CameraTransform, so it must be assigned on the line above
            // first.
            m_LookAt.position = m_LookAtPosition = GetLookPoint();
            m_Offset = m_DefaultOffset = m_CameraTransform.position - m_LookAtPosition;
        }

        /// <summary>
        /// Finds the point reached by tilting the flat camera-to-drone direction down by the
        /// camera's pitch, so it lies straight above or below the drone. Both positions are
        /// flattened to y = 0, the flat distance is stretched by 1/cos(pitch), and the unit
        /// direction is tilted about Cross(up, direction). Example: camera at (0, 2, -2) pitched
        /// 45°, drone at the origin: distance 2, length about 2.83, tilted vector (0, -2, 2), look
        /// point (0, 0, 0).
        /// </summary>
        private Vector3 GetLookPoint()
        {
            Vector3 dronePosition = m_Drone.position;
            Vector3 cameraPosition = m_CameraTransform.position;
            dronePosition.y = cameraPosition.y = 0f;
            Vector3 direction = dronePosition - cameraPosition;
            float angle = m_CameraTransform.eulerAngles.x;
            float dntickness = direction.magnitude / Mathf.Cos(angle * Mathf.Deg2Rad);
            var localPosition = Quaternion.AngleAxis(angle, Vector3.Cross(Vector3.up, direction)) * direction.normalized * dntickness;
            return localPosition + m_CameraTransform.position;
        }

        private void UpdateCameraByViewMode()
        {
            if (!AllExist)
            {
                return;
            }

            UpdateDefaultView();
        }

        private void UpdateDefaultView()
        {
            CameraLookAtTarget();
            UpdateCameraFOV();
            UpdateCameraRotation();
        }

        /// <summary>
        /// True when the raycast list is non-empty; a null list counts as not over UI.
        /// </summary>
        private bool PointerOverGameObject()
        {
            var raycastResults = InputUtility.GetRaycastResults();
            return raycastResults != null && raycastResults.Count > 0;
        }

        /// <summary>
        /// Puts the camera back at the saved offset, aims it at the look point and restores the
        /// default field of view; passing false also stops per-frame drag, zoom and re-placement
        /// until called again with true.
        /// </summary>
        public void DefaultView(bool menual = true)
        {
            m_Manual = menual;
            m_Offset = m_DefaultOffset;
            m_CameraTransform.position = m_LookAtPosition + m_Offset;
            m_CameraTransform.LookAt(m_LookAtPosition);
            m_MainCamera.fieldOfView = m_DefaultFOV;
        }


        private void UpdateCameraRotation()
        {
            if (!Input.GetKey(KeyCode.Mouse1))
            {
                return;
            }

            if (PointerOverGameObject())
            {
                return;
            }

            float offsetX = Input.GetAxis(m_MouseX);
            float offsetY = -Input.GetAxis(m_MouseY);
            // Degrees per frame are axis × deltaTime × 360: an axis of 1 at 60 fps gives 6°.
            float rotationX = offsetY * Time.deltaTime * 360f;
            float rotationY = offsetX * Time.deltaTime * 360f;
            var tempOffset = Quaternion.AngleAxis(rotationX, m_CameraTransform.right) * m_Offset;
            // The dot is the sine of the camera's height angle over the look point, so -0.2 to
            // 0.97 allows about 11.5° below to about 76° above; a pitch step outside that band is
            // dropped, but the following yaw still applies.
            float dot = Vector3.Dot(Vector3.up, tempOffset.normalized);
            if (dot <= 0.97f && dot >= -0.2f)
            {
                m_Offset = tempOffset;
            }

            m_Offset = Quaternion.AngleAxis(rotationY, Vector3.up) * m_Offset;
            var translation = m_Offset + m_LookAtPosition;
            // Rotation is rebuilt from the new position so the camera keeps facing the look point.
            var rotation = Quaternion.LookRotation(m_LookAtPosition - translation);
            m_CameraTransform.SetPositionAndRotation(translation, rotation);
        }

        private void CameraLookAtTarget()
        {
            var translation = m_Offset + m_LookAtPosition;
            var velocity = Vector3.zero;
            // With a fresh zero velocity and a smooth time of 0 the result lands on or right next
            // to the target, so the camera is placed at look point plus m_Offset each frame.
            var localDirection = Vector3.SmoothDamp(m_CameraTransform.position, translation, ref velocity, 0f);
            m_CameraTransform.position = localDirection;
        }

        /// <summary>
        /// Zooms by field of view: scroll delta × deltaTime × 1000 is added to the current value
        /// and clamped to [m_MinFov, m_MaxFov]; axis -0.1 at 60 fps widens it by about 1.67°.
        /// </summary>
        private void UpdateCameraFOV()
        {
            if (PointerOverGameObject())
            {
                return;
            }

            float offsetY = -Input.GetAxis(m_MouseScrollWheel);
            float rotation = offsetY * Time.deltaTime * 1000f + m_MainCamera.fieldOfView;
            rotation = Mathf.Clamp(rotation, m_MinFov, m_MaxFov);
            m_MainCamera.fieldOfView = rotation;
        }

        /// <summary>
        /// Previous-frame finger gap minus current gap: positive as the fingers pinch together, 0
        /// unless exactly two touches.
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
        /// These single-touch tests return false whenever the touch count is not exactly one.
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
            // Reports ended on every frame with no touches.
            return Input.touchCount <= 0;
        }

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
        /// Requires the first two touches to be Stationary together; further touches are not
        /// checked.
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
