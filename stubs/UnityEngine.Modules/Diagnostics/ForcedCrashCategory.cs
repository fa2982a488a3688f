// Stand-in for Unity's UnityEngine.Diagnostics namespace: the app only imports it.
namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory { AccessViolation, FatalError, Abort, PureVirtualFunction }
}
