// Stand-in for the OpenCV for Unity namespaces that the app names in using directives but calls
// nothing from (OpenCVForUnity.ImgprocModule, .RectangleTrack, .UnityUtils.Helper, and the ARSample2020 sample
// shipped with it, EnoxSoftware.ARSample2020); this keeps them present.
namespace OpenCVForUnity.ImgprocModule { internal static class NamespaceAnchor { } }
namespace OpenCVForUnity.RectangleTrack { internal static class NamespaceAnchor { } }
namespace OpenCVForUnity.UnityUtils.Helper { internal static class NamespaceAnchor { } }
namespace EnoxSoftware.ARSample2020 { internal static class NamespaceAnchor { } }
