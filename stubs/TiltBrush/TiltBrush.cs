// Stand-in for the TiltBrush namespace. The app only names the namespace in a using directive and
// calls nothing in it; this keeps the namespace present.
namespace TiltBrush
{
    internal static class NamespaceAnchor { }
}
