/*
 * Turns touch or mouse input into a per-frame drag delta, a zoom amount and the list of objects
 * under the pointer. Android and iOS read touch data, and every other platform reads mouse data.
 * GetRaycastResults places a pointer event at the mouse or first-touch position and asks the
 * current EventSystem for every hit. GetClickedGameObjectHashCode reduces that list to the hash of
 * the first hit. CheckClickedIsChildren then tests such a hash against a parent's whole hierarchy.
 * Every call reads the Input state of the current frame, so the values belong to the frame in
 * which they are polled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameMain
{
    public static class InputUtility
    {
        /// <param name="mousePressingType">（鼠标按下模式）0:单击 1:左键按下 2:右键按下</param>
        public static Vector2 GetHorizontalAndVerticalValue(byte mousePressingType = 0)
        {
            float horizontalValue, verticalValue;
            // 多点触控
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On mobile the value is the first touch's movement in screen pixels since the
                // last frame. With no touch both axes are 0, and any further fingers are ignored.
                horizontalValue = Input.touchCount > 0 ? Input.GetTouch(0).deltaPosition.x : 0f;
                verticalValue = Input.touchCount > 0 ? Input.GetTouch(0).deltaPosition.y : 0f;
            }
            else
            {
                // mousePressingType 0 returns mouse movement whether or not a button is held.
                // Types 1 and 2 return it only while the left or right button is held, and any
                // other value yields (0, 0).
                switch (mousePressingType)
                {
                    //Single Clicking
                    case 0:
                        // Mouse X and Mouse Y are Input Manager axes, scaled by their axis
                        // settings rather than given in raw pixels like the touch branch above.
                        horizontalValue = Input.GetAxis("Mouse X");
                        verticalValue = Input.GetAxis("Mouse Y");
                        break;
                    // Holding left mouse button
                    case 1:
                        horizontalValue = Input.GetKey(KeyCode.Mouse0) ? Input.GetAxis("Mouse X") : 0f;
                        verticalValue = Input.GetKey(KeyCode.Mouse0) ? Input.GetAxis("Mouse Y") : 0f;
                        break;
                    // Holding right mouse button
                    case 2:
                        horizontalValue = Input.GetKey(KeyCode.Mouse1) ? Input.GetAxis("Mouse X") : 0f;
                        verticalValue = Input.GetKey(KeyCode.Mouse1) ? Input.GetAxis("Mouse Y") : 0f;
                        break;
                    default:
                        horizontalValue = verticalValue = 0f;
                        break;
                }
            }

            return new Vector2(horizontalValue, verticalValue);
        }

        
        /// <summary>
        /// 获取滚值
        /// </summary>
        public static float GetScrollValue()
        {

            // 多点触控
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On mobile the scroll amount is a pinch change in pixels, while desktop uses the
                // wheel axis, so callers see very different magnitudes per platform.
                return MultiFingersDistance();
            }
            else
            {
                return Input.GetAxis("Mouse ScrollWheel");
            }
        }

        /// <summary>
        /// 计算多点触控滚值
        /// </summary>
        public static float MultiFingersDistance()
        {
            // Only exactly two touches count as a pinch. One finger, or three and more, give 0.
            if (Input.touchCount != 2) return 0;

            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Find the position in the previous frame of each touch.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float prevTouchDeltaMag = Vector2.Distance(touchZeroPrevPos, touchOnePrevPos);

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float touchDeltaMag = Vector2.Distance(touchZero.position, touchOne.position);

            // Find the difference in the distances between each frame.
            float deltaMagDiff = touchDeltaMag - prevTouchDeltaMag;
            // Positive when the fingers spread and negative when they close. For example, fingers
            // 100 px apart last frame and 130 px apart now return 30.
            return deltaMagDiff;
        }


        /// <summary>
        /// 获取鼠标指针所点击的物体信息
        /// </summary>
        public static System.Collections.Generic.List<RaycastResult> GetRaycastResults()
        {
            // eventData stays null on any platform not listed below, which leads to an empty
            // result.
            PointerEventData eventData = null;
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.OSXPlayer:
                    {
                        eventData = new PointerEventData(EventSystem.current);
                        eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                        break;
                    }
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    // Without a touch there is no pointer position on mobile, so no event data is
                    // built.
                    eventData = (Input.touchCount > 0) ? new PointerEventData(EventSystem.current) : null;
                    if (eventData != null)
                        eventData.position = new Vector2(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
                    break;
            }

            // An empty list is returned instead of null, so callers can check Count without a null
            // test. This also covers a scene that has no EventSystem.
            if (eventData == null || EventSystem.current == null)
            {
                return new System.Collections.Generic.List<RaycastResult>();
            }

            var raycastResults = new System.Collections.Generic.List<RaycastResult>();
            // RaycastAll queries every active raycaster known to the EventSystem and writes all
            // their hits into the list.
            EventSystem.current.RaycastAll(eventData, raycastResults);
            return raycastResults; //返回raycastResults的第0个为最上层UI
        }

        public static int GetClickedGameObjectHashCode()
        {
            System.Collections.Generic.List<RaycastResult> raycastResults = GetRaycastResults();
            // Returns 0 when nothing is under the pointer. Otherwise it returns the hash code of
            // the first hit's GameObject, which CheckClickedIsChildren can compare against.
            return raycastResults.Count > 0 ? raycastResults[0].gameObject.GetHashCode() : 0;
        }


        public static bool CheckClickedIsChildren(GameObject parentGo, int targetHashCode)
        {
            if (parentGo == null) return false;
            // GetComponentsInChildren includes the parent's own Transform, so a hash of the parent
            // itself also returns true. By default it skips inactive children.
            Transform[] childrenTrs = parentGo.GetComponentsInChildren<Transform>();
            for (int i = 0; i < childrenTrs.Length; i++)
                if (targetHashCode == childrenTrs[i].gameObject.GetHashCode())
                    return true;

            return false;
        }
    }
}
