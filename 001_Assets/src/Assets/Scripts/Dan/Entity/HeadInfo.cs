/*
 * Mutable data holder grouping a frame number, a time in seconds, per-axis minimum and maximum
 * values and a drone number.
 */
using UnityEngine;

namespace GameMain
{
    public class HeadInfo
    {
        public int   DanceFrame;
        public double Seconds;
        public double MinX;
        public double MaxX;
        public double MinY;
        public double MaxY;
        public double MinZ;
        public double MaxZ;

        public int DroneNumber;
    }
}
