/*
 * Frames a group of drones with the main camera. Every LateUpdate it moves its own transform to
 * the middle of the drones' bounding box, then drives the camera according to the current view
 * mode. InitTeamCamera must run first: it wires in the module and camera and sets the starting
 * orbit offset, and until then AllExist keeps LateUpdate away from the camera. The default and
 * tracking modes share the orbit offset m_Offset, which they rotate with a left-drag, follow the
 * center with, and zoom with the scroll wheel. UpdateViewMode repositions the camera before
 * switching modes, and roaming and top view move the camera with WASD along a direction captured
 * at that switch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameMain
{
    [DisallowMultipleComponent]
    public class SimulationCamera : MonoBehaviour
    {
        /// <summary>
        /// Set at init and by DefaultView; it sits inside the default 45–90 clamp range, so the
        /// first scroll does not jump.
        /// </summary>
        private readonly float m_DefaultFOV = 60f;
        /// <summary>
        /// World units per second; UpdateViewPosition scales it by Time.deltaTime, so holding W for
        /// one second moves half a unit.
        /// </summary>
        private readonly float m_CameraRoamingSpeed = 0.5f;
        private readonly string m_MouseX = "Mouse X";
        private readonly string m_MouseY = "Mouse Y";
        private readonly string m_MouseScrollWheel = "Mouse ScrollWheel";
        /// <summary>
        /// Supplies DroneList each frame; while null, the center stays wherever InitTeamCamera put
        /// it, which is the origin.
        /// </summary>
        private SimulationModule m_SimulationModule;
        /// <summary>
        /// Bounds for UpdateCameraFOV's scroll zoom, in degrees.
        /// </summary>
        [Range(1, 180)] [SerializeField] private int m_MinFOVValue = 45;
        [Range(1, 180)] [SerializeField] private int m_MaxFOVValue = 90;
        [SerializeField] private ViewMode m_ViewMode = ViewMode.Default;
        /// <summary>
        /// The point the camera orbits and looks at. InitTeamCamera sets it to this component's own
        /// transform, and UpdateCenterPosition moves it every frame.
        /// </summary>
        [SerializeField] private Transform m_Center;
        [SerializeField] private Camera m_MainCamera;
        [SerializeField] private Transform m_CameraTransform;
        /// <summary>
        /// Orbit radius used only to build the starting offset.
        /// </summary>
        private readonly float m_Distance = 5f;
        /// <summary>
        /// Starting camera-minus-center vector, which DefaultView copies back into m_Offset.
        /// </summary>
        private Vector3 m_DefaultOffset = Vector3.zero;
        /// <summary>
        /// Current camera-minus-center vector that drags rotate and CameraLookAtTarget follows.
        /// </summary>
        private Vector3 m_Offset = Vector3.zero;
        /// <summary>
        /// Horizontal unit vector that W and S move along; it is set only when entering roaming or
        /// top view, not per frame.
        /// </summary>
        private Vector3 m_RoamingDirection = Vector3.zero;

        /// <summary>
        /// Uses Unity object truthiness, so unassigned or destroyed references count as missing and
        /// stop all camera updates.
        /// </summary>
        private bool AllExist => m_Center && m_CameraTransform;

        public void InitTeamCamera(SimulationModule simulationModule, Camera mainCamera)
        {
            m_ViewMode = ViewMode.Default;
            m_SimulationModule = simulationModule;
            m_Center = transform;
            // A null module means there are no drones to frame, so the center is parked at the
            // origin.
            m_Center.position = m_SimulationModule == null
                ? Vector3.zero
                : GetCenterPoint(m_SimulationModule.DroneList);

            m_CameraTransform = mainCamera.transform;
            m_MainCamera = mainCamera;
            m_MainCamera.fieldOfView = m_DefaultFOV;
            // Rotating the backward vector 15° about world X lifts it: (0, 0, -5) becomes about
            // (0, 1.29, -4.83), so the camera starts above and behind the center, looking slightly
            // down.
            var newOffset = Quaternion.Euler(Vector3.right * 15) * Vector3.back * m_Distance;
            m_Offset = m_DefaultOffset = newOffset;
            m_CameraTransform.position = m_Offset + m_Center.position;
            m_CameraTransform.LookAt(m_Center);
        }

        /// <summary>
        /// Runs after all Update calls. The center is moved first because every view mode reads
        /// m_Center.position.
        /// </summary>
        private void LateUpdate()
        {
            UpdateCenterPosition();
            UpdateCameraByViewMode();
        }

        private void UpdateCenterPosition()
        {
            if (m_SimulationModule == null)
            {
                return;
            }

            m_Center.position = GetCenterPoint(m_SimulationModule.DroneList);
        }

        private void UpdateCameraByViewMode()
        {
            if (!AllExist)
            {
                return;
            }

            switch (m_ViewMode)
            {
                case ViewMode.Roaming:
                    UpdateRoamingView();
                    break;

                case ViewMode.Tracking:
                    UpdateTrackingView();
                    break;

                case ViewMode.FPVView:
                    UpdateFPVView();
                    break;

                case ViewMode.TopView:
                    UpdateTopView();
                    break;

                case ViewMode.Default:
                    UpdateDefaultView();
                    break;
            }
        }

        /// <summary>
        /// Roaming here only translates the camera; there is no mouse rotation or scroll zoom in
        /// this mode.
        /// </summary>
        private void UpdateRoamingView()
        {
            UpdateViewPosition();
        }

        private void UpdateTrackingView()
        {
            UpdateCameraRotation();
            CameraLookAtTarget();
            UpdateCameraFOV();
        }

        private void UpdateFPVView()
        {
            FOVViewPositionAndRotation();
            UpdateCameraFOV();
        }

        /// <summary>
        /// Puts the camera 0.116 above and 0.072 behind the center along the center's own axes and
        /// copies its rotation, so the view rides on the center.
        /// </summary>
        private void FOVViewPositionAndRotation()
        {
            var cameraPosition = m_Center.position + m_Center.up * 0.116f + m_Center.forward * -0.072f;
            m_CameraTransform.SetPositionAndRotation(cameraPosition, m_Center.rotation);
        }

        private void UpdateTopView()
        {
            UpdateViewPosition();
            UpdateCameraFOV();
        }

        /// <summary>
        /// Applied once when top view is entered: 5 units above the center, pitched 90° to look
        /// straight down; per frame, UpdateViewPosition only re-pins the height.
        /// </summary>
        private void TopViewPositionAndRotation()
        {
            var pos = m_Center.position;
            pos.y = m_Center.position.y + 5;
            var rot = Quaternion.Euler(Vector3.right * 90);
            m_CameraTransform.SetPositionAndRotation(pos, rot);
        }

        private void UpdateDefaultView()
        {
            UpdateCameraRotation();
            CameraLookAtTarget();
            UpdateCameraFOV();
        }

        /// <summary>
        /// Restores the starting offset, pose and FOV. The guard skips the transform work when
        /// InitTeamCamera has not supplied a camera yet.
        /// </summary>
        public void DefaultView()
        {
            m_Offset = m_DefaultOffset;
            if (m_CameraTransform && m_MainCamera)
            {
                m_CameraTransform.position = m_Center.position + m_Offset;
                m_CameraTransform.LookAt(m_Center);
                m_MainCamera.fieldOfView = m_DefaultFOV;
            }
        }

        /// <summary>
        /// Moves the camera in world space; holding opposite keys such as W and S cancels out. Q
        /// and E are masked outside roaming, so top view cannot change height by key.
        /// </summary>
        private void UpdateViewPosition()
        {
            var wDown = Input.GetKey(KeyCode.W);
            var sDown = Input.GetKey(KeyCode.S);
            var aDown = Input.GetKey(KeyCode.A);
            var dDown = Input.GetKey(KeyCode.D);
            var qDown = Input.GetKey(KeyCode.Q) && m_ViewMode == ViewMode.Roaming;
            var eDown = Input.GetKey(KeyCode.E) && m_ViewMode == ViewMode.Roaming;

            if (m_ViewMode == ViewMode.TopView)
            {
                // The top-view height follows the center's current y each frame before any key
                // movement is applied.
                var height = m_Center.position.y + 5;
                var pos = m_CameraTransform.position;
                pos.y = height;
                m_CameraTransform.position = pos;
            }

            if (wDown) //前
                m_CameraTransform.Translate(m_CameraRoamingSpeed * Time.deltaTime * m_RoamingDirection, Space.World);
            if (sDown) //后
                m_CameraTransform.Translate(m_CameraRoamingSpeed * Time.deltaTime * -m_RoamingDirection, Space.World);
            if (aDown) //左
                m_CameraTransform.Translate(m_CameraRoamingSpeed * Time.deltaTime * -m_CameraTransform.right, Space.World);
            if (dDown) //右
                m_CameraTransform.Translate(m_CameraRoamingSpeed * Time.deltaTime * m_CameraTransform.right, Space.World);
            if (qDown) //上升
                m_CameraTransform.Translate(m_CameraRoamingSpeed * Time.deltaTime * Vector3.up, Space.World);
            if (eDown) //下降
                m_CameraTransform.Translate(m_CameraRoamingSpeed * Time.deltaTime * Vector3.down, Space.World);
        }

        private void UpdateCameraRotation()
        {
            // Rotation happens only while the left button is held and the pointer is not over a UI
            // element, so dragging UI controls does not spin the view.
            if (!Input.GetKey(KeyCode.Mouse0) ||
                EventSystem.current && EventSystem.current.IsPointerOverGameObject()) return;
            var mouseX = Input.GetAxis(m_MouseX);
            var mouseY = -Input.GetAxis(m_MouseY);

            // Degrees per frame: a mouse axis of 2 at deltaTime 0.02 gives 2 × 0.02 × 180 = 7.2°.
            // Y is negated, so moving the mouse up tilts the camera down around the center.
            var rotateValueUp = mouseY * Time.deltaTime * 180;
            var rotateValueRight = mouseX * Time.deltaTime * 180;

            // The pitch is tried first and kept only if the offset's elevation stays between about
            // 5.7° (dot 0.1) and 76° (dot 0.97). The camera therefore never drops to the center's
            // level or flips over the top.
            var preUp = Quaternion.AngleAxis(rotateValueUp, m_CameraTransform.right) * m_Offset;
            var dot = Vector3.Dot(Vector3.up, preUp.normalized);
            if (dot <= 0.97f && dot >= 0.1f) m_Offset = preUp;
            // Yaw around world up is applied whether or not the pitch was rejected.
            m_Offset = Quaternion.AngleAxis(rotateValueRight, Vector3.up) * m_Offset;

            var newPos = m_Offset + m_Center.position;
            var rot = Quaternion.LookRotation(m_Center.position - newPos);
            m_CameraTransform.SetPositionAndRotation(newPos, rot);
        }

        /// <summary>
        /// Velocity starts at zero every call and the smooth time is 0, so the position lands
        /// essentially on center + offset each frame. Only the rotation eases in.
        /// </summary>
        private void CameraLookAtTarget()
        {
            var newCameraPosition = m_Offset + m_Center.position;
            var velocity = Vector3.zero;
            m_CameraTransform.position =
                Vector3.SmoothDamp(m_CameraTransform.position, newCameraPosition, ref velocity, 0);
            var targetEulerAngles = Quaternion.LookRotation(m_Center.position - newCameraPosition, m_CameraTransform.up)
                .eulerAngles;
            // Zeroing z removes roll, so the camera stays level while it turns toward the center.
            targetEulerAngles.z = 0;
            // At 60 fps, t ≈ 0.025, so each frame closes about 2.5% of the remaining angle.
            m_CameraTransform.rotation = Quaternion.Slerp(m_CameraTransform.rotation,
                Quaternion.Euler(targetEulerAngles), Time.deltaTime * 1.5f);
        }

        private void UpdateCameraFOV()
        {
            // The scroll axis is negated and scaled by deltaTime × 1000: scrolling 0.1 at
            // deltaTime 0.02 lowers the FOV by 2°, zooming in, then clamps to the serialized
            // range.
            var mouseScrollWheel = -Input.GetAxis(m_MouseScrollWheel);
            var tempFOV = mouseScrollWheel * Time.deltaTime * 1000 + m_MainCamera.fieldOfView;
            tempFOV = Mathf.Clamp(tempFOV, m_MinFOVValue, m_MaxFOVValue);
            m_MainCamera.fieldOfView = tempFOV;
        }

        /// <summary>
        /// Returns the middle of the axis-aligned bounding box, not the average. For drone x values
        /// 0, 2 and 10, x is (0 + 10) / 2 = 5, while the mean would be 4. A null or empty list
        /// gives the origin.
        /// </summary>
        private Vector3 GetCenterPoint(List<Drone> drones)
        {
            if (drones is not { Count: > 0 })
            {
                return Vector3.zero;
            }

            var x = (GetMin(drones, true, false, false) + GetMax(drones, true, false, false)) / 2;
            var y = (GetMin(drones, false, true, false) + GetMax(drones, false, true, false)) / 2;
            var z = (GetMin(drones, false, false, true) + GetMax(drones, false, false, true)) / 2;
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// The first true flag wins in the order X, Y, Z; all false falls back to X.
        /// </summary>
        private float GetMin(List<Drone> drones, bool AxisInX, bool AxisInY, bool AxisInZ)
        {
            if (drones.Count <= 0)
            {
                return 0;
            }

            var mixValue = drones[0].CachedTransform.position;
            var min = AxisInX ? mixValue.x : AxisInY ? mixValue.y : AxisInZ ? mixValue.z : mixValue.x;
            for (var i = 1; i < drones.Count; i++)
            {
                var tempValue = drones[i].CachedTransform.position;
                var temp = AxisInX ? tempValue.x : AxisInY ? tempValue.y : AxisInZ ? tempValue.z : tempValue.x;
                if (temp < min)
                {
                    min = temp;
                }
            }

            return min;
        }

        private float GetMax(List<Drone> drones, bool AxisInX, bool AxisInY, bool AxisInZ)
        {
            if (drones.Count <= 0)
            {
                return 0;
            }

            var maxValue = drones[0].CachedTransform.position;
            var max = AxisInX ? maxValue.x : AxisInY ? maxValue.y : AxisInZ ? maxValue.z : maxValue.x;
            for (var i = 0; i < drones.Count; i++)
            {
                var tempValue = drones[i].CachedTransform.position;
                var temp = AxisInX ? tempValue.x : AxisInY ? tempValue.y : AxisInZ ? tempValue.z : tempValue.x;
                if (temp > max)
                {
                    max = temp;
                }
            }

            return max;
        }

        /// <summary>
        /// Returns the previous finger gap minus the current one, so a pinch from 200 px to 180 px
        /// gives 20. Any touch count other than two gives 0.
        /// </summary>
        private float MultiFingersDistance()
        {
            if (Input.touchCount != 2)
            {
                return 0;
            }

            var touch1 = Input.GetTouch(0);
            var touch2 = Input.GetTouch(1);

            var previousTouchPos1 = touch1.position - touch1.deltaPosition;
            var previousTouchPos2 = touch2.position - touch2.deltaPosition;

            var previousTouchVectorMagnitude = Vector2.Distance(previousTouchPos1, previousTouchPos2);
            var currentTouchVectorMagnitude = Vector2.Distance(touch1.position, touch2.position);
            return previousTouchVectorMagnitude - currentTouchVectorMagnitude;
        }

        private bool SingleFingerPhaseMoved()
        {
            if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).phase == TouchPhase.Moved;
            }

            return false;
        }

        /// <summary>
        /// The reset must run before m_ViewMode is overwritten, because the roaming branch checks
        /// which mode is being left.
        /// </summary>
        public void UpdateViewMode(ViewMode viewMode)
        {
            ResetCameraPositionRotationAndFOV(viewMode);
            m_ViewMode = viewMode;
        }

        /// <summary>
        /// Flattens the center to the camera's height, so the result is the horizontal unit vector
        /// toward the center. When the camera is directly above the center, the vector is zero.
        /// </summary>
        private Vector3 GetRoamingDirection()
        {
            var cameraPosition = m_CameraTransform.position;
            var newPosition = m_Center.position;
            newPosition.y = cameraPosition.y;
            var roamingDirection = newPosition - cameraPosition;
            return roamingDirection.normalized;
        }

        private void ResetCameraPositionRotationAndFOV(ViewMode viewMode)
        {
            switch (viewMode)
            {
                case ViewMode.Roaming:
                    // Leaving FPV or top view first restores the orbit pose, so the direction is
                    // taken from a position beside the center.
                    if (m_ViewMode == ViewMode.FPVView || m_ViewMode == ViewMode.TopView)
                    {
                        DefaultView();
                    }

                    var direction = GetRoamingDirection();
                    var dot = Vector3.Dot(Vector3.up, m_CameraTransform.forward);
                    // Falls back to world forward when there is no horizontal direction or the
                    // camera points straight down.
                    m_RoamingDirection = direction.magnitude <= 0.0f ||
                                         dot <= -1 ? Vector3.forward : direction;
                    break;

                case ViewMode.Tracking:
                    DefaultView();
                    break;

                case ViewMode.FPVView:
                    FOVViewPositionAndRotation();
                    break;

                case ViewMode.TopView:
                    TopViewPositionAndRotation();
                    // The top-view pose sits straight above the center, so the direction is zero
                    // here and W/S move along world forward.
                    direction = GetRoamingDirection();
                    m_RoamingDirection = direction.magnitude <= 0.0f ? Vector3.forward : direction;
                    break;

                case ViewMode.Default:
                    DefaultView();
                    break;
            }
        }
    }
}
