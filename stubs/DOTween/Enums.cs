// Stand-in for DOTween's enums (DG.Tweening.Ease, LoopType, RotateMode, PathType, PathMode).
namespace DG.Tweening
{
    // OutQuad is the default ease of a tween; a Sequence defaults to Linear.
    public enum Ease { Linear, OutQuad, OutQuart, InExpo, OutExpo, OutCirc }

    public enum LoopType { Restart }

    // Fast: shortest way to the end rotation; FastBeyond360: euler angles tweened as given (may exceed 360);
    // WorldAxisAdd / LocalAxisAdd: the end value is added to the start rotation along world / local axes.
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public enum PathType { Linear }

    public enum PathMode { Full3D }
}
