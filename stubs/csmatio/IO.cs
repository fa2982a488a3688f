// Stand-in for csmatio's csmatio.io namespace (MAT-file reader/writer). The first commit names the namespace
// in a using directive but calls nothing in it; this keeps the namespace present.
namespace csmatio.io
{
    internal static class NamespaceAnchor { }
}
