// Stand-in for the FrostweepGames.VoicePro namespace (Voice Pro asset). The app only names the
// namespace in a using directive and calls nothing in it; this keeps the namespace present.
namespace FrostweepGames.VoicePro
{
    internal static class NamespaceAnchor { }
}
