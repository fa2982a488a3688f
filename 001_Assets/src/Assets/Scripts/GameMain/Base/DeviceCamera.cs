/*
 * Orbits a camera around a pivot above a drone model while the right mouse button is held, and
 * zooms with the scroll wheel. OnEnable calls InitCamera, which caches the camera transform.
 * LateUpdate checks that cached reference, so the per-frame work runs only between OnEnable and
 * OnDisable. Each frame it pins the pivot, then updates rotation, position and field of view from
 * mouse input. Touch helpers classify one- and two-finger gestures by phase.
 */
using UnityEngine;

namespace GameMain
{
    public class DeviceCamera : MonoBehaviour
    {
        [SerializeField] private Transform m_Drone;
        [SerializeField] private Camera m_Camera;
        [SerializeField] [Range(10, 45)] private int m_MinFov = 30;
        [SerializeField] [Range(45, 100)] private int m_MaxFov = 60;
        public Camera Camera => m_Camera;

        private readonly float m_DefaultFOV = 45f;
        private readonly string m_MouseX = "Mouse X";
        private readonly string m_MouseY = "Mouse Y";
        private readonly string m_MouseScrollWheel = "Mouse ScrollWheel";
        private Transform m_CameraTransform;
        private Vector3 m_LookAtPosition = new Vector3(0, 0.6f, 1.49f);
        /// <summary>
        /// Offset from the look-at point to the camera. Only rotations are applied to it, so its
        /// length stays 0.44.
        /// </summary>
        private Vector3 m_Offset = Vector3.zero;

        [Space(5)] [SerializeField] private Animator m_DroneAnimator;

        private void OnEnable()
        {
            InitCamera();
            m_DroneAnimator.transform.localPosition = Vector3.zero;
            m_DroneAnimator.transform.rotation = Quaternion.identity;
        }

        private void OnDisable()
        {
            m_CameraTransform = null;
            m_DroneAnimator.transform.localPosition = Vector3.zero;
            m_DroneAnimator.transform.rotation = Quaternion.identity;
        }

        private void LateUpdate()
        {
            // The cached transform is null before the first OnEnable and after OnDisable, so no
            // input is read while disabled.
            if (null == m_CameraTransform) return;
            // With the initial offset (0, 0, 0.44), this puts the camera at (0, 1, 0), the same
            // spot InitCamera sets.
            m_Drone.position = m_LookAtPosition = new Vector3(0, 1f, -0.44f);
            UpdateDefaultView();
        }

        private void InitCamera()
        {
            m_CameraTransform = m_Camera.transform;
            m_CameraTransform.SetPositionAndRotation(new Vector3(0, 1, 0), Quaternion.Euler(0, 180, 0));
            // Scales the drone inversely to screen height against 1080 pixels: at 720 pixels the
            // factor is 1.5, and at 2160 it is 0.5.
            var ratio = Screen.height / 1080f;
            var val = 1 / ratio;
            m_Drone.localScale = Vector3.one * val;
            m_Camera.fieldOfView = m_DefaultFOV;
            m_Offset = new Vector3(0, 0, 0.44f);
        }

        private void UpdateDefaultView()
        {
            UpdateCameraRotation();
            CameraLookAtTarget();
            UpdateCameraFOV();
        }

        private void UpdateCameraRotation()
        {
            if (!Input.GetKey(KeyCode.Mouse1)) return;
            var valMouseX = Input.GetAxis(m_MouseX);
            // Mouse axes become degrees per frame: an axis of 0.5 over a 0.02-second frame gives
            // 3.6 degrees.
            var valMouseY = -Input.GetAxis(m_MouseY) * Time.deltaTime * 360;
            var rotationY = valMouseX * Time.deltaTime * 360;
            var tmpOffset = Quaternion.AngleAxis(valMouseY, m_CameraTransform.right) * m_Offset;
            var tmpDirection = Vector3.Dot(Vector3.up, tmpOffset.normalized);
            // The pitched offset is kept only while its dot with world up lies in [-0.5, 0.7],
            // which limits the camera to about 30 degrees below and 44 degrees above the pivot.
            // Yaw is applied either way.
            if (tmpDirection <= 0.7f && tmpDirection >= -0.5f) m_Offset = tmpOffset;
            m_Offset = Quaternion.AngleAxis(rotationY, Vector3.up) * m_Offset;
            var tmpPosition = m_Offset + m_LookAtPosition;
            var tmpRotation = Quaternion.LookRotation(m_LookAtPosition - tmpPosition);
            m_CameraTransform.SetPositionAndRotation(tmpPosition, tmpRotation);
        }

        private void CameraLookAtTarget()
        {
            var targetPosition = m_Offset + m_LookAtPosition;
            // Velocity restarts at zero on each call and smooth time is 0, so no damping state
            // carries between frames. This runs even with the button up, keeping the camera at
            // pivot plus offset.
            var velocity = Vector3.zero;
            m_CameraTransform.position =
                Vector3.SmoothDamp(m_CameraTransform.position, targetPosition, ref velocity, 0);
        }

        private void UpdateCameraFOV()
        {
            // Scrolling forward lowers the field of view. An axis of 0.1 over a 0.016-second frame
            // changes it by 1.6 degrees, then the result is clamped to m_MinFov..m_MaxFov, which
            // is 30 to 60 by default.
            var valMouseScrollWheel = -Input.GetAxis(m_MouseScrollWheel) * Time.deltaTime * 1000 +
                                      m_Camera.fieldOfView;
            valMouseScrollWheel = Mathf.Clamp(valMouseScrollWheel, m_MinFov, m_MaxFov);
            m_Camera.fieldOfView = valMouseScrollWheel;
        }


        /// <summary>
        /// Returns the previous finger distance minus the current one, so pinching from 200 to 150
        /// pixels gives 50. Without exactly two touches it returns 0.
        /// </summary>
        private float MultiFingersDistance()
        {
            if (Input.touchCount != 2) return 0;
            var valTouchZero = Input.GetTouch(0);
            var valTouchOne = Input.GetTouch(1);
            var valTouchZeroPrevPos = valTouchZero.position - valTouchZero.deltaPosition;
            var valTouchOnePrevPos = valTouchOne.position - valTouchOne.deltaPosition;
            var valCurrentTouchDistance = Vector2.Distance(valTouchZeroPrevPos, valTouchOnePrevPos);
            var valNewTouchDistance = Vector2.Distance(valTouchZero.position, valTouchOne.position);
            return valCurrentTouchDistance - valNewTouchDistance;
        }

        private bool SingleFingerPhaseBegan()
        {
            return Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began;
        }

        private bool SingleFingerPhaseMoved()
        {
            return Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Moved;
        }

        private bool SingleFingerPhaseStationary()
        {
            return Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Stationary;
        }

        /// <summary>
        /// True only when no touches remain. The two-finger version below is already true with one
        /// finger down.
        /// </summary>
        private bool SingleFingerPhaseEnded()
        {
            return Input.touchCount <= 0;
        }

        private bool MultiFingersPhaseBegan()
        {
            return Input.touchCount >= 2 && (Input.GetTouch(0).phase == TouchPhase.Began ||
                                             Input.GetTouch(1).phase == TouchPhase.Began);
        }

        private bool MultiFingersPhaseMoved()
        {
            return Input.touchCount >= 2 && (Input.GetTouch(0).phase == TouchPhase.Moved ||
                                             Input.GetTouch(1).phase == TouchPhase.Moved);
        }

        private bool MultiFingersPhaseStationary()
        {
            return Input.touchCount >= 2 && (Input.GetTouch(0).phase == Input.GetTouch(1).phase) &&
                   Input.GetTouch(1).phase == TouchPhase.Stationary;
        }

        private bool MultiFingersPhaseEnded()
        {
            return Input.touchCount < 2;
        }
    }
}
