// Stand-in for Unity Input System's UnityEngine.InputSystem.OnScreen.OnScreenControl: an on-screen widget that
// feeds a virtual device control. No input devices exist here, so the value sent is only kept.
namespace UnityEngine.InputSystem.OnScreen
{
    public abstract class OnScreenControl : MonoBehaviour
    {
        object m_LastValue;

        protected abstract string controlPathInternal { get; set; }

        protected void SendValueToControl<TValue>(TValue value) where TValue : struct { m_LastValue = value; }
    }
}
