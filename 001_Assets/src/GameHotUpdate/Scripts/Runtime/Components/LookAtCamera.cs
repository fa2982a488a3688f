/*
 * Turns the object each frame to face the main camera, fetching Camera.main again while none is
 * cached.
 */
using UnityEngine;

namespace GameMain
{
    public class LookAtCamera : MonoBehaviour
    {
        private Camera m_Camera;

        private void Update()
        {
            if (!m_Camera)
            {
                m_Camera = Camera.main;
            }
            else
            {
                transform.LookAt(m_Camera.transform);
            }
        }
    }
}
