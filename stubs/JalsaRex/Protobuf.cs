// Stand-in for the JalsaRex.Protobuf namespace. The first commit only names the namespace in a using
// directive and calls nothing in it; this keeps the namespace present.
namespace JalsaRex.Protobuf
{
    internal static class NamespaceAnchor { }
}
