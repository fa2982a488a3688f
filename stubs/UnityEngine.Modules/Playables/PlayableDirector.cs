// Stand-in for Unity's UnityEngine.Playables PlayableDirector and PlayableAsset: holds the timeline and its play state, animates nothing.
namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject { }

    public class PlayableDirector : Behaviour
    {
        bool m_Playing;
        public PlayableAsset playableAsset { get; set; }
        public bool playOnAwake { get; set; } = true;
        public double initialTime { get; set; }

        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
    }
}
