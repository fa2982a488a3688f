// Stand-in for Unity URP's UnityEngine.Rendering.Universal post-processing overrides (ColorAdjustments, Bloom, Tonemapping): values only.
namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }

    public sealed class Bloom : VolumeComponent { }

    public sealed class Tonemapping : VolumeComponent { }
}
