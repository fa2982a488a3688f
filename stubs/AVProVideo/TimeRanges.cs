// Stand-in for RenderHeads AVPro Video's time ranges and Helper.GetTimelineRange (RenderHeads.Media.AVProVideo).
using System;

namespace RenderHeads.Media.AVProVideo
{
    public struct TimeRange
    {
        public TimeRange(double startTime, double duration) { this.startTime = startTime; this.duration = duration; }
        public double startTime;
        public double duration;
        public double EndTime => startTime + duration;
    }

    public class TimeRanges
    {
        private readonly TimeRange[] m_Ranges;
        public TimeRanges(params TimeRange[] ranges) { m_Ranges = ranges ?? Array.Empty<TimeRange>(); }
        public int Count => m_Ranges.Length;
        public TimeRange this[int index] => m_Ranges[index];
    }

    public static class Helper
    {
        // The whole seekable span when there is one, otherwise 0..duration.
        public static TimeRange GetTimelineRange(double duration, TimeRanges seekable)
        {
            if (seekable != null && seekable.Count > 0)
            {
                double start = seekable[0].startTime, end = seekable[0].EndTime;
                for (int i = 1; i < seekable.Count; i++)
                {
                    start = Math.Min(start, seekable[i].startTime);
                    end = Math.Max(end, seekable[i].EndTime);
                }
                return new TimeRange(start, end - start);
            }
            return new TimeRange(0, duration);
        }
    }
}
