/*
 * Lets the player slide a UI panel sideways by dragging with the left mouse button, but only while
 * the tips image is active. Update tracks press, hold and release. While the button is held,
 * DetectDragDirection compares the pointer with the last processed position and moves the panel by
 * half the horizontal change, kept between -720 and 30.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouseDragDetection : MonoBehaviour
{
    [SerializeField]
    private float minDragDistance = 20f; // 定义拖拽操作的最小距离

    private Vector2 mouseStartPosition; // 鼠标按下时的位置
    private bool isDragging = false; // 是否正在拖拽

    [SerializeField]
    RectTransform OperateImageRectTransform;
    [SerializeField]
    Image CenterPanel_tips;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0) && CenterPanel_tips.IsActive())
        {
            // 鼠标左键按下，记录起始位置
            mouseStartPosition = Input.mousePosition;
            isDragging = true;
        }

        if (isDragging && Input.GetMouseButton(0) && CenterPanel_tips.IsActive())
        {
            // 鼠标左键按住且正在拖拽，获取当前鼠标位置
            Vector2 currentMousePosition = Input.mousePosition;
            DetectDragDirection(currentMousePosition);
        }

        if (Input.GetMouseButtonUp(0))
        {
            // 鼠标左键释放，停止拖拽
            isDragging = false;
        }
    }

    /// <summary>
    /// 判断拖拽的方向
    /// </summary>
    /// <param name="currentMousePosition"></param>
    void DetectDragDirection(Vector2 currentMousePosition)
    {
        // 判断方向
        Vector2 direction = currentMousePosition - mouseStartPosition;
        // Moves under 20 pixels return without resetting the start point, so small steps add up
        // until together they pass the threshold.
        if (direction.magnitude < minDragDistance)
        {
            return;
        }
        // Only mostly horizontal moves shift the panel; a 40 pixel drag to the right adds 20 to
        // local x.
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
        {
            OperateImageRectTransform.SetLocalPositionX(OperateImageRectTransform.localPosition.x + direction.x * 0.5f);
            if (OperateImageRectTransform.localPosition.x > 30)
            {
                OperateImageRectTransform.SetLocalPositionX(30);
            }
            if (OperateImageRectTransform.localPosition.x < -720)
            {
                OperateImageRectTransform.SetLocalPositionX(-720);
            }
        }
        // Mostly vertical moves are used up here too, so they never carry into a later horizontal
        // shift.
        mouseStartPosition = currentMousePosition;
    }

}
