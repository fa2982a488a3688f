// Stand-in for Unity's UnityEngine.LowLevel namespace: the app only imports it; the player loop itself is EngineLoop.
namespace UnityEngine.LowLevel
{
    /// <summary>
    /// Unity's PlayerLoop offers GetCurrentPlayerLoop and SetPlayerLoop; this one has no members.
    /// </summary>
    public static class PlayerLoop { }
}
