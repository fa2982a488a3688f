// Stand-in for UnityGameFramework's DebuggerComponent: plain, the debugger window is only a flag.
namespace UnityGameFramework.Runtime
{
    public sealed class DebuggerComponent : GameFrameworkComponent
    {
        public bool ActiveWindow { get; set; }
    }
}
