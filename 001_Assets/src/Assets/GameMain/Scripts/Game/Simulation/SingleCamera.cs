/*
 * Drives the main camera around a single drone. Every LateUpdate it dispatches on the view mode to
 * follow, orbit, ride on or look down at the drone. InitSingleCamera must run first: it builds the
 * tracking and roaming offsets from the drone's axes and places the camera, and AllExist keeps
 * LateUpdate idle until then. Tracking and default modes share m_TrackingOffset, which a left-drag
 * rotates. Roaming moves and turns the camera freely and records its position relative to the
 * drone in m_RoamingOffset, so re-entering roaming restores it. UpdateViewMode sets the new mode's
 * pose and WASD direction before storing the mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameMain
{
    [DisallowMultipleComponent]
    public class SingleCamera : MonoBehaviour
    {
        /// <summary>
        /// Set at init and by DefaultView; it lies inside the 45–90 clamp in UpdateCameraFOV.
        /// </summary>
        private readonly float m_DefaultFOV = 60f;
        /// <summary>
        /// World units per second for keyboard movement, scaled by Time.deltaTime.
        /// </summary>
        private readonly float m_CameraRoamingSpeed = 0.5f;
        private readonly string m_MouseX = "Mouse X";
        private readonly string m_MouseY = "Mouse Y";
        private readonly string m_MouseScrollWheel = "Mouse ScrollWheel";
        [SerializeField] private ViewMode m_ViewMode = ViewMode.Default;
        [SerializeField] private Transform m_Drone;
        [SerializeField] private Camera m_MainCamera;
        [SerializeField] private Transform m_CameraTransform;
        /// <summary>
        /// Distances and tilt angles used only by InitSingleCamera to build the tracking and
        /// roaming offsets.
        /// </summary>
        [Space(5)] [SerializeField] private float m_TrackingDefaultDistance = 5f;
        [SerializeField] private float m_RoamingDefaultDistance = 10f;
        [SerializeField] private float m_TrackingDefaultLookAtAngle = 25f;
        [SerializeField] private float m_RoamingDefaultLookAtAngle = 10f;
        /// <summary>
        /// These three starting vectors hold only until InitSingleCamera overwrites them.
        /// m_DefaultOffset is what DefaultView restores, and m_TrackingOffset is the live orbit
        /// vector.
        /// </summary>
        private Vector3 m_DefaultOffset = new(2.27f, 0.64f, 1f);
        private Vector3 m_TrackingOffset = new(2.27f, 0.64f, 1f);
        /// <summary>
        /// Camera-minus-drone vector remembered for roaming; UpdateViewPosition rewrites it every
        /// roaming frame.
        /// </summary>
        private Vector3 m_RoamingOffset = new(2.27f, 0.64f, 1f);
        /// <summary>
        /// Horizontal unit vector for W/S; it is fixed when roaming or top view is entered, so
        /// turning the camera while roaming does not change it.
        /// </summary>
        private Vector3 m_RoamingDirection = Vector3.zero;

        /// <summary>
        /// Unity object truthiness: unassigned or destroyed references stop all camera updates.
        /// </summary>
        private bool AllExist => m_Drone && m_CameraTransform;

        /// <summary>
        /// 初始化相机
        /// </summary>
        /// <param name="drone">物体</param>
        /// <param name="mainCamera">相机</param>
        public void InitSingleCamera(Transform drone, Camera mainCamera)
        {
            m_ViewMode = ViewMode.Default;
            m_Drone = drone;
            m_CameraTransform = mainCamera.transform;
            m_MainCamera = mainCamera;
            m_MainCamera.fieldOfView = m_DefaultFOV;
            // The drone's right vector, scaled by the angle, is used as Euler angles. For an
            // unrotated drone this is a 25° pitch, turning (0, 0, -5) into about (0, 2.11, -4.53).
            var preLookAt = drone.right * m_TrackingDefaultLookAtAngle;
            var offset = Quaternion.Euler(preLookAt) * -drone.forward * m_TrackingDefaultDistance;
            m_TrackingOffset = m_DefaultOffset = offset;
            preLookAt = drone.right * m_RoamingDefaultLookAtAngle;
            // Same construction with 10° and distance 10; for an unrotated drone this gives about
            // (0, 1.74, -9.85), farther and flatter than tracking.
            m_RoamingOffset = Quaternion.Euler(preLookAt) * -drone.forward * m_RoamingDefaultDistance;
            m_CameraTransform.position = m_TrackingOffset + drone.position;
            m_CameraTransform.LookAt(drone);
        }

        private void LateUpdate()
        {
            // Runs after all Update calls, so the camera reads the drone's position from this
            // frame.
            UpdateCameraByViewMode();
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
        /// Roaming combines keyboard translation with free-look rotation; the scroll wheel is not
        /// read in this mode.
        /// </summary>
        private void UpdateRoamingView()
        {
            UpdateViewPosition();
            UpdateCameraRotationInRoamingViewMode();
        }

        private void UpdateTrackingView()
        {
            UpdateCameraRotationInTrackingViewMode();
            CameraLookAtTarget();
            UpdateCameraFOV();
        }

        private void UpdateFPVView()
        {
            FOVViewPositionAndRotation();
            UpdateCameraFOV();
        }

        private void FOVViewPositionAndRotation()
        {
            // Sits 0.116 above and 0.072 behind the drone along the drone's own axes and copies
            // its rotation, so the view turns with the drone.
            var cameraPosition = m_Drone.position + m_Drone.up * 0.116f + m_Drone.forward * -0.072f;
            m_CameraTransform.SetPositionAndRotation(cameraPosition, m_Drone.rotation);
        }

        private void UpdateTopView()
        {
            UpdateViewPosition();
            UpdateCameraFOV();
        }

        /// <summary>
        /// Applied once on entering top view: 5 units above the drone, pitched 90° to look straight
        /// down.
        /// </summary>
        private void TopViewPositionAndRotation()
        {
            var pos = m_Drone.position;
            pos.y = m_Drone.position.y + 5;
            var rot = Quaternion.Euler(Vector3.right * 90);
            m_CameraTransform.SetPositionAndRotation(pos, rot);
        }

        private void UpdateDefaultView()
        {
            UpdateCameraRotationInTrackingViewMode();
            CameraLookAtTarget();
            UpdateCameraFOV();
        }

        /// <summary>
        /// Resets the tracking offset, pose and FOV; it also places the camera when tracking,
        /// default or roaming from FPV/top view is entered.
        /// </summary>
        public void DefaultView()
        {
            m_TrackingOffset = m_DefaultOffset;
            m_CameraTransform.position = m_Drone.position + m_TrackingOffset;
            m_CameraTransform.LookAt(m_Drone);
            m_MainCamera.fieldOfView = m_DefaultFOV;
        }

        private void UpdateViewPosition()
        {
            var wDown = Input.GetKey(KeyCode.W);
            var sDown = Input.GetKey(KeyCode.S);
            var aDown = Input.GetKey(KeyCode.A);
            var dDown = Input.GetKey(KeyCode.D);
            var qDown = Input.GetKey(KeyCode.Q) && m_ViewMode == ViewMode.Roaming;
            var eDown = Input.GetKey(KeyCode.E) && m_ViewMode == ViewMode.Roaming;

            // Top view re-pins the height to 5 above the drone each frame; Q/E are masked, so only
            // horizontal movement remains.
            if (m_ViewMode == ViewMode.TopView)
            {
                var height = m_Drone.position.y + 5;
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

            // Saving the offset relative to the drone lets a later switch back to roaming restore
            // this spot, even after the drone has moved.
            if (m_ViewMode == ViewMode.Roaming)
            {
                m_RoamingOffset = m_CameraTransform.position - m_Drone.position;
            }
        }

        /// <summary>
        /// On success, x is the pitch delta from vertical mouse motion (inverted) and y is the yaw
        /// delta, each axis × deltaTime × 180. Axis 2 at deltaTime 0.02 gives 7.2°. Without a
        /// left-drag off the UI, both are 0 and it returns false.
        /// </summary>
        private bool UpdateCameraRotation(out float x, out float y)
        {
            x = y = 0;
            if (!Input.GetKey(KeyCode.Mouse0) ||
                EventSystem.current && EventSystem.current.IsPointerOverGameObject()) return false;
            var mouseX = Input.GetAxis(m_MouseX);
            var mouseY = -Input.GetAxis(m_MouseY);
            x = mouseY * Time.deltaTime * 180;
            y = mouseX * Time.deltaTime * 180;
            return true;
        }

        private void UpdateCameraRotationInRoamingViewMode()
        {
            if (!UpdateCameraRotation(out var x, out var y)) return;
            // Adds the deltas to the current Euler angles, then rejects the new rotation if its
            // forward is within about 14° of straight up or down (|dot| > 0.97).
            var newForward = m_CameraTransform.eulerAngles + new Vector3(x, y, 0);
            var rot = Quaternion.Euler(newForward);
            var dot = Vector3.Dot(Vector3.up, rot * Vector3.forward);
            if (dot > 0.97f || dot < -0.97f)
            {
                rot = m_CameraTransform.rotation;
            }
            m_CameraTransform.rotation = rot;
        }

        private void UpdateCameraRotationInTrackingViewMode()
        {
            if (!UpdateCameraRotation(out var x, out var y)) return;

            // The pitch is kept only if the offset's elevation stays between about 5.7° (dot 0.1)
            // and 76° (dot 0.97); yaw around world up is always applied afterwards.
            var preUp = Quaternion.AngleAxis(x, m_CameraTransform.right) * m_TrackingOffset;
            var dot = Vector3.Dot(Vector3.up, preUp.normalized);
            if (dot <= 0.97f && dot >= 0.1f) m_TrackingOffset = preUp;
            m_TrackingOffset = Quaternion.AngleAxis(y, Vector3.up) * m_TrackingOffset;

            var newPos = m_TrackingOffset + m_Drone.position;
            var rot = Quaternion.LookRotation(m_Drone.position - newPos);
            m_CameraTransform.SetPositionAndRotation(newPos, rot);
        }

        private void CameraLookAtTarget()
        {
            // With velocity reset to zero each call and a smooth time of 0, the position lands
            // essentially on drone + offset every frame.
            var newCameraPosition = m_TrackingOffset + m_Drone.position;
            var velocity = Vector3.zero;
            m_CameraTransform.position =
                Vector3.SmoothDamp(m_CameraTransform.position, newCameraPosition, ref velocity, 0);
            var targetEulerAngles = Quaternion.LookRotation(m_Drone.position - newCameraPosition, m_CameraTransform.up)
                .eulerAngles;
            // Removing roll keeps the horizon level. The slerp at t = deltaTime × 1.5 (about 0.025
            // at 60 fps) eases the turn.
            targetEulerAngles.z = 0;
            m_CameraTransform.rotation = Quaternion.Slerp(m_CameraTransform.rotation,
                Quaternion.Euler(targetEulerAngles), Time.deltaTime * 1.5f);
        }

        private void UpdateCameraFOV()
        {
            // Scrolling over a UI element leaves the zoom alone.
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            var mouseScrollWheel = -Input.GetAxis(m_MouseScrollWheel);
            // The negated scroll axis times deltaTime × 1000: a value of 0.1 at deltaTime 0.02
            // narrows the FOV by 2°, then the result is clamped to 45–90.
            var tempFOV = mouseScrollWheel * Time.deltaTime * 1000 + m_MainCamera.fieldOfView;
            tempFOV = Mathf.Clamp(tempFOV, 45, 90);
            m_MainCamera.fieldOfView = tempFOV;
        }

        /// <summary>
        /// Previous finger gap minus the current one: positive when the fingers pinch together, 0
        /// unless exactly two touches are present and the pointer is off the UI.
        /// </summary>
        private float MultiFingersDistance()
        {
            if (Input.touchCount != 2 || EventSystem.current && EventSystem.current.IsPointerOverGameObject())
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

        /// <summary>
        /// Each single- and multi-finger phase check returns false while the pointer is over UI.
        /// The single-finger checks need exactly one touch.
        /// </summary>
        private bool SingleFingerPhaseBegan()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).phase == TouchPhase.Began;
            }

            return false;
        }

        private bool SingleFingerPhaseMoved()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).phase == TouchPhase.Moved;
            }

            return false;
        }

        private bool SingleFingerPhaseStationary()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            if (Input.touchCount == 1)
            {
                return Input.GetTouch(0).phase == TouchPhase.Stationary;
            }

            return false;
        }

        /// <summary>
        /// True once every finger has lifted.
        /// </summary>
        private bool SingleFingerPhaseEnded()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            return Input.touchCount <= 0;
        }

        /// <summary>
        /// The two-finger checks look only at the first two touches. Began and Moved accept either
        /// finger, while Stationary needs both.
        /// </summary>
        private bool MultiFingersPhaseBegan()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            if (Input.touchCount >= 2)
            {
                return Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began;
            }

            return false;
        }

        private bool MultiFingersPhaseMoved()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            if (Input.touchCount >= 2)
            {
                return Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved;
            }

            return false;
        }

        private bool MultiFingersPhaseStationary()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            if (Input.touchCount >= 2)
            {
                return Input.GetTouch(0).phase == Input.GetTouch(1).phase &&
                       Input.GetTouch(1).phase == TouchPhase.Stationary;
            }

            return false;
        }

        private bool MultiFingersPhaseEnded()
        {
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
            {
                return false;
            }

            // True as soon as fewer than two fingers remain, including after one finger lifts.
            return Input.touchCount < 2;
        }

        public void UpdateViewMode(ViewMode viewMode)
        {
            switch (viewMode)
            {
                case ViewMode.Roaming:
                    // Coming from FPV or top view resets to the tracking pose. Otherwise the saved
                    // roaming offset is restored, looking at the drone.
                    if (m_ViewMode == ViewMode.FPVView || m_ViewMode == ViewMode.TopView)
                    {
                        DefaultView();
                    }
                    else
                    {
                        var newPosition = m_RoamingOffset + m_Drone.position;
                        var rot = Quaternion.LookRotation(m_Drone.position - newPosition);
                        m_CameraTransform.SetPositionAndRotation(newPosition, rot);
                    }
                    
                    var direction = GetRoamingDirection();
                    var dot = Vector3.Dot(Vector3.up, m_CameraTransform.forward);
                    // Falls back to world forward when the camera is straight above the drone or
                    // points straight down.
                    m_RoamingDirection = direction.magnitude <= 0.0f || dot <= -1 ? Vector3.forward : direction;
                    break;

                case ViewMode.Tracking:
                    DefaultView();
                    break;

                case ViewMode.FPVView:
                    FOVViewPositionAndRotation();
                    break;

                case ViewMode.TopView:
                    TopViewPositionAndRotation();
                    // The top-view pose is directly above the drone, so the direction is zero and
                    // W/S move along world forward.
                    direction = GetRoamingDirection();
                    m_RoamingDirection = direction.magnitude <= 0.0f ? Vector3.forward : direction;
                    break;

                case ViewMode.Default:
                    DefaultView();
                    break;
            }

            // Stored last, because the roaming branch above checks the mode being left.
            m_ViewMode = viewMode;
        }

        /// <summary>
        /// Flattens the drone's position to the camera's height, giving the horizontal unit vector
        /// from camera to drone, or zero when directly above.
        /// </summary>
        private Vector3 GetRoamingDirection()
        {
            var cameraPosition = m_CameraTransform.position;
            var newPosition = m_Drone.position;
            newPosition.y = cameraPosition.y;
            var roamingDirection = newPosition - cameraPosition;
            return roamingDirection.normalized;
        }
    }
}
