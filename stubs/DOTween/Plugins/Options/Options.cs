// Stand-in for DOTween's DG.Tweening.Plugins.Options (plugin option structs named by tween types).
namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct QuaternionOptions { }
    public struct PathOptions { }
    public struct NoOptions { }
}
