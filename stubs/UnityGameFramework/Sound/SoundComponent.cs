// Stand-in for UnityGameFramework's SoundComponent and GameFramework.Sound.ISoundGroup: plain, nothing is heard.
// Sound groups hold their mute flag; PlaySound gives serial ids of sounds that count as playing until stopped.
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Sound;

namespace GameFramework.Sound
{
    public interface ISoundGroup
    {
        string Name { get; }
        bool Mute { get; set; }
    }

    internal sealed class SoundGroup : ISoundGroup
    {
        public SoundGroup(string name) => Name = name;
        public string Name { get; }
        public bool Mute { get; set; }
    }
}

namespace UnityGameFramework.Runtime
{
    public sealed class SoundComponent : GameFrameworkComponent
    {
        private readonly Dictionary<string, SoundGroup> m_Groups = new Dictionary<string, SoundGroup>(StringComparer.Ordinal);
        private readonly Dictionary<int, (string AssetName, string GroupName)> m_Playing = new Dictionary<int, (string, string)>();
        private int m_Serial;

        public bool HasSoundGroup(string soundGroupName) => !string.IsNullOrEmpty(soundGroupName) && m_Groups.ContainsKey(soundGroupName);
        public ISoundGroup GetSoundGroup(string soundGroupName) => HasSoundGroup(soundGroupName) ? m_Groups[soundGroupName] : null;

        public bool AddSoundGroup(string soundGroupName)
        {
            if (string.IsNullOrEmpty(soundGroupName) || HasSoundGroup(soundGroupName)) return false;
            m_Groups.Add(soundGroupName, new SoundGroup(soundGroupName));
            return true;
        }

        public int PlaySound(string soundAssetName, string soundGroupName, int priority, object userData)
        {
            if (string.IsNullOrEmpty(soundAssetName)) throw new GameFrameworkException("Sound asset name is invalid.");
            if (!HasSoundGroup(soundGroupName)) throw new GameFrameworkException(Utility.Text.Format("Sound group '{0}' is not exist.", soundGroupName));
            // Nothing is loaded or heard and no play events are fired; the id counts as playing
            // until StopSound, whereas real sounds also end by themselves.
            int serialId = ++m_Serial;
            m_Playing.Add(serialId, (soundAssetName, soundGroupName));
            return serialId;
        }

        public bool StopSound(int serialId) => m_Playing.Remove(serialId);
    }
}
