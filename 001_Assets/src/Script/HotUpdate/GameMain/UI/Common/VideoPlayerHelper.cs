/*
 * Drives an AVPro MediaPlayer from a Unity UI made of a play/pause button, a position slider and a
 * time label. Awake sets up the player and wires the player events, the button click and the
 * slider's pointer events. Update then refreshes the label and slider each frame according to
 * m_PlayStatus. m_PlayStatus is the shared state: only UpdatePlayButtonSprite writes it, and the
 * click handler, the per-frame helpers and the player events all branch on it. Callers open a
 * video with Initialized and release it with Shutdown, and a slider drag pauses playback on
 * PointerDown and resumes it on PointerUp.
 */
using GameFramework.Event;
using RenderHeads.Media.AVProVideo;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GameMain
{
    /// <summary>
    /// 使用AVPro实现的视频播放器（依赖于AVPro组件）
    /// </summary>
    [RequireComponent(typeof(MediaPlayer))]
    [DisallowMultipleComponent]
    public class VideoPlayerHelper : MonoBehaviour
    {
        [SerializeField] private MediaPlayer m_MediaPlayer = null;

        [SerializeField, Space(5)] private Text m_VideoTimeText = null;
        [SerializeField] private Slider m_PositionSlider = null;
        [SerializeField] private Button m_PlayButton = null;
        [SerializeField] private Image m_PlayButtonIconImage = null;
        [SerializeField] private Sprite m_PlaySprite = null;
        [SerializeField] private Sprite m_PauseSprite = null;

        /// <summary>
        /// 是否在进度条拖拽之前正在播放
        /// </summary>
        private bool m_WasPlayingBeforeTimelineDrag;

        /// <summary>
        /// Serialized so the current state is visible in the Inspector; it starts as Stoped, which
        /// makes Update clear the slider and label until a video is opened.
        /// </summary>
        [SerializeField]
        private PlayStatus m_PlayStatus = PlayStatus.Stoped;

        private void Awake()
        {
            // RequireComponent guarantees a MediaPlayer on this object, so this fallback only runs
            // when the Inspector reference was left empty.
            if (m_MediaPlayer == null)
            {
                m_MediaPlayer = GetComponent<MediaPlayer>();
            }

            //设置视频播放器的视频自动加载和播放
            m_MediaPlayer.AutoOpen = true;
            m_MediaPlayer.AutoStart = true;
            // Looping is off, so reaching the end is left to the FinishedPlaying branch of
            // OnMediaPlayerEvent, which rewinds and pauses.
            m_MediaPlayer.Loop = false;
            m_MediaPlayer.PlaybackRate = 1;
            m_MediaPlayer.Persistent = false;
            m_MediaPlayer.ForceFileFormat = FileFormat.AutoDetect;

            m_MediaPlayer.Events.AddListener(OnMediaPlayerEvent);
            m_PlayButton.onClick.AddListener(OnPlayButtonClickEvent);

            // PointerDown, Drag and PointerUp map to the begin, dragging and end handlers;
            // OnDestroy removes the same three pairs.
            m_PositionSlider.AddEventTriggerEvent(EventTriggerType.PointerDown, OnPositionSliderBeginDrag);
            m_PositionSlider.AddEventTriggerEvent(EventTriggerType.Drag, OnPositionSliderDragging);
            m_PositionSlider.AddEventTriggerEvent(EventTriggerType.PointerUp, OnPositionSliderEndDrag);
        }

        /// <summary>
        /// 当视频播放器的事件状态变化时调用
        /// </summary>
        private void OnMediaPlayerEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
        {
            switch (eventType)
            {
                // Plays as soon as the media is ready and shows the Playing state, so Update
                // starts refreshing the label and slider.
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    mediaPlayer.Play();
                    this.UpdatePlayButtonSprite(PlayStatus.Playing);
                    break;
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    {
                        // Rewinds to the start and clears the label; because the status becomes
                        // Pause, Update stops refreshing both until playback resumes.
                        m_PositionSlider.value = 0;
                        m_MediaPlayer.Control.Seek(0);
                        m_VideoTimeText.text = null;

                        mediaPlayer.Pause();
                        this.UpdatePlayButtonSprite(PlayStatus.Pause);
                    }
                    break;
                case MediaPlayerEvent.EventType.Error:
                    {
                        this.UpdatePlayButtonSprite(PlayStatus.Stoped);

                        // The time is captured once, and each tip gets a predicate that turns true
                        // once 2.5 seconds have passed since this moment.
                        DateTime now = DateTime.Now;
                        switch (errorCode)
                        {
                            case ErrorCode.LoadFailed:
                                {
                                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("11207"), () =>
                                    {
                                        DateTime after = DateTime.Now;
                                        TimeSpan ts = after.Subtract(now);
                                        return ts.TotalSeconds >= 2.5;
                                    }, TipItem.TipsLevel.Warning);
                                }
                                return;
                            case ErrorCode.DecodeFailed:
                                {
                                    GameEntry.ShowMessageMgr.ShowTip(GameEntry.Localization.GetString("11208"), () =>
                                    {
                                        DateTime after = DateTime.Now;
                                        TimeSpan ts = after.Subtract(now);
                                        return ts.TotalSeconds >= 2.5;
                                    }, TipItem.TipsLevel.Warning);
                                }
                                return;
                        }
                    }
                    // Error codes other than LoadFailed and DecodeFailed only switch the button to
                    // the Stoped state, with no tip.
                    break;
            }
        }

        private void Update()
        {
            this.UpdateVideoCurrentTime();
            this.UpdateVideoSliderValue();
        }

        private void OnDestroy()
        {
            // Player listeners are removed before ForceDispose, and the button loses all its click
            // listeners, not only this component's.
            m_MediaPlayer.Events.RemoveAllListeners();
            m_MediaPlayer.ForceDispose();

            m_PlayButton.onClick.RemoveAllListeners();

            m_PositionSlider.RemoveEventTriggerEvent(EventTriggerType.PointerDown, OnPositionSliderBeginDrag);
            m_PositionSlider.RemoveEventTriggerEvent(EventTriggerType.Drag, OnPositionSliderDragging);
            m_PositionSlider.RemoveEventTriggerEvent(EventTriggerType.PointerUp, OnPositionSliderEndDrag);
        }

        /// <summary>
        /// 切换视频播放状态
        /// </summary>
        private void OnPlayButtonClickEvent()
        {
            // Both Pause and Stoped resume playback; any other status, that is Playing, pauses.
            switch (m_PlayStatus)
            {
                case PlayStatus.Pause:
                case PlayStatus.Stoped:
                    {
                        this.UpdatePlayButtonSprite(PlayStatus.Playing);
                        m_MediaPlayer.Play();
                    }
                    break;
                default:
                    {
                        this.UpdatePlayButtonSprite(PlayStatus.Pause);
                        m_MediaPlayer.Pause();
                    }
                    break;
            }
        }

        /// <summary>
        /// 当进度条开始拖拽时调用
        /// </summary>
        private void OnPositionSliderBeginDrag(BaseEventData baseEventData)
        {
            if (m_MediaPlayer && (m_MediaPlayer.Control != null))
            {
                // Records whether the video was playing so the drag can pause it, then seeks right
                // away to the slider's press position.
                m_WasPlayingBeforeTimelineDrag = m_MediaPlayer.Control.IsPlaying();
                if (m_WasPlayingBeforeTimelineDrag)
                {
                    m_MediaPlayer.Pause();
                }
                this.OnPositionSliderDragging(baseEventData);
            }
        }

        /// <summary>
        /// 设置视频播放进度
        /// </summary>
        private void OnPositionSliderDragging(BaseEventData baseEventData)
        {
            if (m_MediaPlayer && (m_MediaPlayer.Control != null))
            {
                TimeRange timeRange = this.GetTimelineRange();
                // Maps the 0–1 slider value into the seekable range; for example, a start of 0, a
                // duration of 120 s and a value 0.25 seek to 30 s. When GetTimelineRange falls
                // back to the default range this computes 0.
                double toSeekTime = timeRange.startTime + (m_PositionSlider.value * timeRange.duration);
                m_MediaPlayer.Control.Seek(toSeekTime);
                // Setting the flag here means the following PointerUp resumes playback, whatever
                // the state at PointerDown was.
                m_WasPlayingBeforeTimelineDrag = true;
            }
        }

        /// <summary>
        /// 当视频进度条结束拖拽时调用
        /// </summary>
        private void OnPositionSliderEndDrag(BaseEventData baseEventData)
        {
            if (m_MediaPlayer && (m_MediaPlayer.Control != null))
            {
                if (m_WasPlayingBeforeTimelineDrag)
                {
                    // Playback resumes only when the flag is set, and the flag is then cleared for
                    // the next drag.
                    m_MediaPlayer.Play();
                    this.UpdatePlayButtonSprite(PlayStatus.Playing);
                    m_WasPlayingBeforeTimelineDrag = false;
                }
            }
        }

        /// <summary>
        /// 获取视频时间范围
        /// </summary>
        private TimeRange GetTimelineRange()
        {
            // Without media info the default TimeRange is returned, with zero start and duration;
            // callers treat zero duration as position 0.
            if (m_MediaPlayer.Info != null)
            {
                return Helper.GetTimelineRange(m_MediaPlayer.Info.GetDuration(), m_MediaPlayer.Control.GetSeekableTimes());
            }
            return default(TimeRange);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialized(string filePath, MediaPathType mediaPathType = MediaPathType.RelativeToPersistentDataFolder)
        {
            // Resets the slider and drag flag and marks the state as Playing before the media is
            // opened.
            m_PositionSlider.value = 0;
            this.UpdatePlayButtonSprite(PlayStatus.Playing);
            m_WasPlayingBeforeTimelineDrag = false;

            //默认打开视频就自动播放
            m_MediaPlayer.OpenMedia(mediaPathType, filePath, true);
            m_MediaPlayer.Play();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Shutdown()
        {
            // Disposes the player, then sets Stoped, which makes every later Update keep the
            // slider at 0 and the label empty.
            m_MediaPlayer.ForceDispose();
            this.UpdatePlayButtonSprite(PlayStatus.Stoped);

            m_PositionSlider.value = 0;
            m_VideoTimeText.text = null;
            m_WasPlayingBeforeTimelineDrag = false;
        }

        /// <summary>
        /// 设置播放按钮样式
        /// </summary>
        /// <param name="playStatus"></param>
        private void UpdatePlayButtonSprite(PlayStatus playStatus)
        {
            m_PlayStatus = playStatus;
            // Playing, Stoped and any unknown status show m_PlaySprite; only Pause shows
            // m_PauseSprite.
            m_PlayButtonIconImage.overrideSprite = (playStatus switch
            {
                PlayStatus.Playing => m_PlaySprite,
                PlayStatus.Pause => m_PauseSprite,
                PlayStatus.Stoped => m_PlaySprite,
                _ => m_PlaySprite
            });
        }

        /// <summary>
        /// 更新视频当前时间
        /// </summary>
        private void UpdateVideoCurrentTime()
        {
            switch (m_PlayStatus)
            {
                case PlayStatus.Playing:
                    {
                        double duration = m_MediaPlayer.Info.GetDuration();
                        double currentTime = m_MediaPlayer.Control.GetCurrentTime();

                        // Splits seconds into minutes and seconds by truncating casts; for
                        // example, 125.7 s gives 2 and 5, shown as "02:05".
                        byte current_minute = (byte)(currentTime / 60);
                        byte current_seconds = (byte)(currentTime % 60);
                        // A minute count of exactly 60 (3600–3659 s) is shown as 00, and other
                        // counts pass through, so 3661 s shows as "61:01".
                        current_minute = (current_minute == 60 ? (byte)0 : current_minute);
                        current_seconds = (current_seconds == 60 ? (byte)0 : current_seconds);

                        byte total_minute = (byte)(duration / 60);
                        byte total_seconds = (byte)(duration % 60);
                        total_minute = (total_minute == 60 ? (byte)0 : total_minute);
                        total_seconds = (total_seconds == 60 ? (byte)0 : total_seconds);

                        // Shows current and total time as mm:ss/mm:ss, each part padded to two
                        // digits.
                        m_VideoTimeText.text = $"{current_minute:D2}:{current_seconds:D2}/{total_minute:D2}:{total_seconds:D2}";
                    }
                    break;
            }
        }

        /// <summary>
        /// 更新视频滑动条值
        /// </summary>
        private void UpdateVideoSliderValue()
        {
            switch (m_PlayStatus)
            {
                // While stopped the slider and label are reset every frame; Pause leaves both
                // untouched.
                case PlayStatus.Stoped:
                    m_PositionSlider.value = 0;
                    m_VideoTimeText.text = null;
                    break;
                case PlayStatus.Playing:
                    {
                        TimeRange timeRange = this.GetTimelineRange();
                        // Turns the current time into a fraction of the seekable range; for
                        // example, 30 s into a range starting at 0 with a 120 s duration gives
                        // 0.25. Zero duration gives 0, and Clamp01 holds the result inside the
                        // slider's 0–1 range.
                        double timeValue = timeRange.duration > 0 ? (m_MediaPlayer.Control.GetCurrentTime() - timeRange.startTime) / timeRange.duration : 0.0;
                        m_PositionSlider.value = Mathf.Clamp01((float)timeValue);
                        break;
                    }
            }
        }

        /// <summary>
        /// 视频播放状态
        /// </summary>
        enum PlayStatus : byte
        {
            Playing = 0,
            Pause = 1,
            Stoped = 2,
        }
    }
}
