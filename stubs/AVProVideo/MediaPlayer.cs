// Stand-in for RenderHeads AVPro Video's player (RenderHeads.Media.AVProVideo.MediaPlayer and its control/info
// interfaces): a plain player. OpenMedia resolves the path; a missing local file raises Error/LoadFailed,
// otherwise ReadyToPlay is raised on the next frame. While playing, the clock advances with Time.deltaTime
// times PlaybackRate; at the end (duration read from an MP4 file's movie header, 0 = unknown) it loops or
// raises FinishedPlaying. Nothing is decoded or drawn.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType { AbsolutePathOrURL, RelativeToPersistentDataFolder }

    public enum FileFormat { AutoDetect }

    public enum ErrorCode { None, LoadFailed, DecodeFailed }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { ReadyToPlay, FinishedPlaying, Error }
    }

    public interface IMediaControl
    {
        bool IsPlaying();
        double GetCurrentTime();
        void Seek(double time);
        TimeRanges GetSeekableTimes();
    }

    public interface IMediaInfo
    {
        double GetDuration();
    }

    /// <summary>
    /// Unlike AVPro Video, which takes time and duration from the platform's player, a Session here
    /// only counts Time.deltaTime, and a location that is not a local file is reported ready at
    /// once with duration 0.
    /// </summary>
    public class MediaPlayer : MonoBehaviour
    {
        /// <summary>
        /// AutoOpen, AutoStart, Persistent, AudioMuted and ForceFileFormat are only stored here and
        /// never read. AVPro Video acts on them: opening on start, playing when ready, surviving
        /// scene loads and muting.
        /// </summary>
        public bool AutoOpen { get; set; } = true;
        public bool AutoStart { get; set; } = true;
        public bool Loop { get; set; }
        public float PlaybackRate { get; set; } = 1f;
        public bool Persistent { get; set; }
        public bool AudioMuted { get; set; }
        public FileFormat ForceFileFormat { get; set; }
        public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();

        private Session m_Session;
        public IMediaControl Control => m_Session;
        public IMediaInfo Info => m_Session;

        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            CloseMedia();
            if (string.IsNullOrEmpty(path)) return false;
            string location = pathType == MediaPathType.RelativeToPersistentDataFolder
                ? Path.Combine(Application.persistentDataPath, path) : path;
            Debug.Log("[AVProVideo] Opening " + location);
            m_Session = new Session(location) { WantPlay = autoPlay };
            return true;
        }

        public void Play()
        {
            if (m_Session == null) return;
            if (m_Session.Ready) m_Session.Playing = true;
            else m_Session.WantPlay = true;
        }

        public void Pause()
        {
            if (m_Session == null) return;
            m_Session.Playing = false;
            m_Session.WantPlay = false;
        }

        public void ForceDispose() => CloseMedia();

        private void CloseMedia()
        {
            m_Session = null;
        }

        private void Update()
        {
            Session s = m_Session;
            if (s == null) return;
            if (!s.Ready && !s.Failed)
            {
                if (!s.Load())
                {
                    Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                s.Playing = s.WantPlay;
                Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                return;
            }
            if (!s.Playing || m_Session != s) return;
            s.Time += Time.deltaTime * PlaybackRate;
            if (s.Duration > 0 && s.Time >= s.Duration)
            {
                if (Loop) { s.Time %= s.Duration; return; }
                s.Time = s.Duration;
                s.Playing = false;
                Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }
        }

        private void OnDestroy() => CloseMedia();

        private sealed class Session : IMediaControl, IMediaInfo
        {
            public readonly string Location;
            public bool Ready, Failed, Playing, WantPlay;
            public double Time, Duration;

            public Session(string location) { Location = location; }

            public bool Load()
            {
                bool remote = Uri.TryCreate(Location, UriKind.Absolute, out Uri uri) && !uri.IsFile;
                string file = !remote && uri != null ? uri.LocalPath : Location;
                if (!remote && !File.Exists(file)) { Failed = true; return false; }
                if (!remote) Duration = Mp4Duration.Read(file);
                Ready = true;
                return true;
            }

            public bool IsPlaying() => Playing;
            public double GetCurrentTime() => Time;
            public void Seek(double time) => Time = Math.Max(0, Duration > 0 ? Math.Min(time, Duration) : time);
            public double GetDuration() => Duration;
            public TimeRanges GetSeekableTimes() => Duration > 0 ? new TimeRanges(new TimeRange(0, Duration)) : new TimeRanges();
        }
    }
}
