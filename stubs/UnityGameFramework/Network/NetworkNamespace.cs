// Stand-in for the GameFramework.Network namespace: the app imports it but uses nothing from it, so it only has to exist.
namespace GameFramework.Network
{
    internal static class NetworkNamespace
    {
    }
}
