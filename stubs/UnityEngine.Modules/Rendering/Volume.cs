// Stand-in for Unity's UnityEngine.Rendering Volume framework (Volume, VolumeProfile, VolumeComponent, parameters):
// holds post-processing values, renders nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        VolumeProfile m_Profile;

        // As in Unity: the profile instance owned by this volume, created empty when none is assigned.
        public VolumeProfile profile
        {
            get { return m_Profile ?? (m_Profile = ScriptableObject.CreateInstance<VolumeProfile>()); }
            set { m_Profile = value; }
        }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T match) { component = match; return true; }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeParameter<T>
    {
        public T value;
        public VolumeParameter(T value) { this.value = value; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) : base(value) { }
    }
}
