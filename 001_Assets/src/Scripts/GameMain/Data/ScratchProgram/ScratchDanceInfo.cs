/*
 * Builds each drone's flight as a list of frames and writes the frames out as binary dance files.
 * Each instance keeps parallel per-frame lists for position, yaw, a control byte and LED colour.
 * Every movement method appends frames that start from the last recorded values and returns how
 * many frames it added. The *WithLed methods add colour entries through DealWithLed, one entry per
 * unit of the count they are given, so a caller keeps the lists aligned by passing in the frame
 * count that the movement returned. CreateDanceByJson builds one instance per drone from a
 * program. CreateDanceFile pads the drones to a common length, writes one file per drone plus
 * header, info and offset files, and registers the result through OverWriteDanceStepInfos.
 */
using GameFramework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// One instance holds one drone's trajectory. X, Y, Z, Ctr and Yaw each get exactly one entry
    /// per frame from every movement method and from FillData, so those five lists always have the
    /// same length. The R, G and B lists grow only through DealWithLed.
    /// </summary>
    public class ScratchDanceInfo
    {
        /// <summary>
        /// These are the cycle lengths, in LED entries, of the LED effects. The Colorful effect
        /// moves to the next palette colour every 15 entries. The Bln and Flicker effects reverse
        /// their ramp every 20 entries.
        /// </summary>
        private readonly double m_Led15 = 15f;

        private readonly double m_Led20 = 20f;

        /// <summary>
        /// This palette has seven RGB triples for the Colorful effect. m_ColorArray indexes it per
        /// drone and wraps from 6 back to 0, so the row count and the wrap value of 7 in
        /// DealWithLed must change together.
        /// </summary>
        private readonly int[][] m_ColorsMultiArray = new int[][]
        {
            new int[] { 255, 140, 0 },
            new int[] { 255, 0, 0 },
            new int[] { 255, 255, 0 },
            new int[] { 0, 191, 255 },
            new int[] { 0, 255, 0 },
            new int[] { 153, 50, 204 },
            new int[] { 248, 248, 255 }
        };

        /// <summary>
        /// This is the upper Z limit, in the same units as the stored positions. MoveUp and
        /// MoveStraight clamp to it.
        /// </summary>
        private readonly double m_Height = 300d;

        /// <summary>
        /// These are the horizontal limits for the yaw-relative moves. A frame is only moved when
        /// the target it tests lies inside these bounds. The target is the next step shifted by
        /// m_DistanceInX and m_DistanceInY.
        /// </summary>
        private readonly double m_Left = -32d;

        private readonly double m_Right = 32d;

        private readonly double m_Front = 32d;

        private readonly double m_Back = -32d;

        /// <summary>
        /// These 0.5 offsets are added to the x and y of the next frame before that frame is
        /// compared with the left, right, front and back limits. They are added in every quadrant,
        /// whatever the direction of travel.
        /// </summary>
        private readonly double m_DistanceInX = 0.5;

        private readonly double m_DistanceInY = 0.5;

        /// <summary>
        /// SetInitialPosition sets this flag. WaitSeconds reads it and adds no frames until it is
        /// set.
        /// </summary>
        private bool m_SetPosition;

        /// <summary>
        /// These are per-drone counters, indexed by the clamped drone index. They keep their value
        /// across DealWithLed calls, so an effect continues its cycle from where the previous call
        /// left it.
        /// </summary>
        private readonly int[] m_LedFrequenceCountBreathing = new int[ScratchDanceInfo.m_DroneMaxCount];

        private readonly int[] m_LedFrequenceCountFlicker = new int[ScratchDanceInfo.m_DroneMaxCount];

        private readonly int[] m_LedFrequenceCountColorful = new int[ScratchDanceInfo.m_DroneMaxCount];

        /// <summary>
        /// This holds the current palette row for each drone in the Colorful effect. It starts at
        /// row 0 and advances each time that drone's Colorful counter reaches 15.
        /// </summary>
        private readonly int[] m_ColorArray = new int[ScratchDanceInfo.m_DroneMaxCount];

        /// <summary>
        /// This is the lower Z limit. MoveDown and MoveStraight use it to clamp downward travel.
        /// </summary>
        private readonly double m_Low;

        /// <summary>
        /// These are the start coordinates set by SetInitialPosition, stored as the input divided
        /// by 100. LastX, LastY and LastZ return them until frames exist. CreateDanceFile uses the
        /// first drone's X and Y as the offset it writes.
        /// </summary>
        public double InitialInX { get; private set; }

        public double InitialInY { get; private set; }

        public double InitialInZ { get; private set; }

        /// <summary>
        /// This ID becomes part of the drone's output file name, dancestep{DanceStepID}.dac. Two
        /// drones with the same ID would write to the same file.
        /// </summary>
        public int DanceStepID;

        /// <summary>
        /// This sets the per-frame step for moves, circles and curves, which is Speed divided by
        /// 120. At Speed 1, one unit of distance takes about 120 frames, which is 4 seconds at the
        /// 30 frames per second that WaitSeconds and GetHeadInfo use.
        /// </summary>
        public static double OtherFrameRate
        {
            get => 120.0;
        }

        /// <summary>
        /// TakeOff always adds this many frames, 180, no matter what Speed is. TakeOffWithLed
        /// passes the same value so that the LED entries match.
        /// </summary>
        public static double TakeOffFrameRate
        {
            get => 180.0;
        }

        /// <summary>
        /// Landing descends 1/45 of a unit per frame, plus a small constant. So one unit of descent
        /// takes about 45 frames.
        /// </summary>
        public static double LandingFrameRate
        {
            get => 45.0;
        }

        /// <summary>
        /// Speed and SurroundSpeed are static, so they are shared by every instance. A change to
        /// either one affects the moves of all drones from then on. Speed must not be 0, because
        /// MoveStraight divides by it.
        /// </summary>
        public static double Speed = 1.0;

        public static double SurroundSpeed = 1.0;

        private readonly double m_InitialInYaw;

        /// <summary>
        /// LastX, LastY, LastZ and LastYaw return the newest entry in their list, or the initial
        /// value when the list is empty. Every movement method reads them again after each Add, so
        /// each frame continues from the frame just written.
        /// </summary>
        public double LastX
        {
            get
            {
                if (m_XList.Count != 0)
                {
                    return m_XList[m_XList.Count - 1];
                }

                return InitialInX;
            }
        }

        public double LastY
        {
            get
            {
                if (m_YList.Count != 0)
                {
                    return m_YList[m_YList.Count - 1];
                }

                return InitialInY;
            }
        }

        public double LastZ
        {
            get
            {
                if (m_ZList.Count != 0)
                {
                    return m_ZList[m_ZList.Count - 1];
                }

                return InitialInZ;
            }
        }

        public double LastYaw
        {
            get
            {
                if (m_YawList.Count != 0)
                {
                    return m_YawList[m_YawList.Count - 1];
                }

                return m_InitialInYaw;
            }
        }

        /// <summary>
        /// This is the size of the per-drone LED state arrays. DealWithLed clamps indices above 39
        /// to 39. A negative index is not clamped, and indexing the arrays with it throws. AddHead
        /// also uses this constant as the byte offset of the last header field.
        /// </summary>
        private const int m_DroneMaxCount = 40;

        /// <summary>
        /// The per-frame X, Y and Z positions, at one hundredth of the input scale. CreateDanceFile
        /// multiplies each value by 100 and rounds it to an Int16, so values must stay within about
        /// ±327.67.
        /// </summary>
        private readonly List<double> m_XList = new List<double>();

        private readonly List<double> m_YList = new List<double>();

        private readonly List<double> m_ZList = new List<double>();

        /// <summary>
        /// The per-frame LED colour components. CreateDanceFile reads them by the same index as
        /// m_XList and casts each one to a byte, so they need at least as many entries as the
        /// position list after FillData.
        /// </summary>
        private readonly List<int> m_RList = new List<int>();

        private readonly List<int> m_GList = new List<int>();

        private readonly List<int> m_BList = new List<int>();

        /// <summary>
        /// A per-frame control value that is written as one byte. TakeOff sets 1 and Landing sets 4
        /// while the new Z is between 0 and 0.4. Every other frame gets 0.
        /// </summary>
        private readonly List<int> m_CtrList = new List<int>();

        private readonly List<double> m_YawList = new List<double>();
        
        /// <summary>
        /// Example: input (150, -200, 0) gives initial coordinates (1.5, -2.0, 0). Calling this
        /// also enables WaitSeconds.
        /// </summary>
        public void SetInitialPosition(double x, double y, double z)
        {
            m_SetPosition = true;
            InitialInX = x / 100.0;
            InitialInY = y / 100.0;
            InitialInZ = z / 100.0;
        }

        /// <summary>
        /// Trajectory generation starts with the take-off sequence. Nothing checks whether
        /// SetInitialPosition was called, so without it the take-off starts from X = Y = 0.
        /// </summary>
        public void StartGenerateDance()
        {
            TakeOff();
        }

        /// <summary>
        /// Adds LED colour entries. The loop runs while distance &gt; 0 and subtracts step each
        /// time, so with step 1 the count of entries is the distance rounded up. A distance of 180
        /// gives 180 entries, 2.5 gives 3, and 0 or less gives none. An unrecognised mode adds
        /// nothing.
        /// </summary>
        public void DealWithLed(int index, double distance, double step, int r, int g, int b, string mode)
        {
            // Only the upper end is clamped. Indices above 39 share the state of drone 39.
            int maxIndex = m_DroneMaxCount - 1;
            if (index > maxIndex)
            {
                index = maxIndex;
            }

            switch (mode)
            {
                // The Bln effect starts a local ramp flag at 0 on every call, while the counter
                // carries over between calls. Counter values 0 to 19 give colour times k/20,
                // rising. When the counter reaches 20 it resets and the flag flips, and the next
                // 20 entries give colour times (20-k)/20, falling. Example with r = 200: k = 10
                // gives 100 on the way up. The first falling entry gives 200.
                case "Bln":
                    int isInt = 0;
                    while (distance > 0)
                    {
                        if (m_LedFrequenceCountBreathing[index] == m_Led20)
                        {
                            m_LedFrequenceCountBreathing[index] = 0;
                            // ~0 is -1, and ~(-1) is 0, so this switches between the rising branch
                            // and the falling branch.
                            isInt = ~isInt;
                        }

                        int redValue, greenValue, blueValue;

                        if (isInt == 0)
                        {
                            redValue = (int)(r * (m_LedFrequenceCountBreathing[index] / m_Led20));
                            greenValue = (int)(g * (m_LedFrequenceCountBreathing[index] / m_Led20));
                            blueValue = (int)(b * (m_LedFrequenceCountBreathing[index] / m_Led20));
                        }
                        else
                        {
                            redValue = (int)(r * ((m_Led20 - m_LedFrequenceCountBreathing[index]) / m_Led20));
                            greenValue = (int)(g * ((m_Led20 - m_LedFrequenceCountBreathing[index]) / m_Led20));
                            blueValue = (int)(b * ((m_Led20 - m_LedFrequenceCountBreathing[index]) / m_Led20));
                        }

                        m_RList.Add(redValue);
                        m_GList.Add(greenValue);
                        m_BList.Add(blueValue);

                        m_LedFrequenceCountBreathing[index] += 1;
                        distance -= step;
                    }

                    break;
                // Each palette colour is emitted for 15 entries and then the next row is used.
                // With the counter and row both starting at 0, entries 0 to 14 are palette row 0
                // and entries 15 to 29 are row 1. After row 6 it wraps back to row 0.
                case "Colorful":
                    while (distance > 0)
                    {
                        if (m_LedFrequenceCountColorful[index] == m_Led15)
                        {
                            m_LedFrequenceCountColorful[index] = 0;
                            m_ColorArray[index] = m_ColorArray[index] + 1;
                            if (m_ColorArray[index] == 7)
                            {
                                m_ColorArray[index] = 0;
                            }
                        }

                        m_RList.Add(m_ColorsMultiArray[m_ColorArray[index]][0]);
                        m_GList.Add(m_ColorsMultiArray[m_ColorArray[index]][1]);
                        m_BList.Add(m_ColorsMultiArray[m_ColorArray[index]][2]);

                        m_LedFrequenceCountColorful[index] += 1;
                        distance -= step;
                    }

                    break;
                // LightOn repeats the given colour and LightOff repeats black. Neither one touches
                // the per-drone counters.
                case "LightOn":
                    while (distance > 0)
                    {
                        m_RList.Add(r);
                        m_GList.Add(g);
                        m_BList.Add(b);

                        distance -= step;
                    }

                    break;
                case "LightOff":
                    while (distance > 0)
                    {
                        m_RList.Add(0);
                        m_GList.Add(0);
                        m_BList.Add(0);
                        distance -= step;
                    }

                    break;
                // Flicker uses the same 20-entry rising and falling ramp as Bln, but with its own
                // counter array, so the two effects advance independently for the same drone.
                case "Flicker":
                    int i = 0;
                    while (distance > 0)
                    {
                        if (m_LedFrequenceCountFlicker[index] == m_Led20)
                        {
                            m_LedFrequenceCountFlicker[index] = 0;
                            i = ~i;
                        }

                        int r1, g1, b1;

                        if (i == 0)
                        {
                            r1 = (int)(r * (m_LedFrequenceCountFlicker[index] / m_Led20));
                            g1 = (int)(g * (m_LedFrequenceCountFlicker[index] / m_Led20));
                            b1 = (int)(b * (m_LedFrequenceCountFlicker[index] / m_Led20));
                        }
                        else
                        {
                            r1 = (int)(r * ((m_Led20 - m_LedFrequenceCountFlicker[index]) / m_Led20));
                            g1 = (int)(g * ((m_Led20 - m_LedFrequenceCountFlicker[index]) / m_Led20));
                            b1 = (int)(b * ((m_Led20 - m_LedFrequenceCountFlicker[index]) / m_Led20));
                        }

                        m_RList.Add(r1);
                        m_GList.Add(g1);
                        m_BList.Add(b1);

                        m_LedFrequenceCountFlicker[index] += 1;
                        distance -= step;
                    }

                    break;
            }
        }

        /// <summary>
        /// Adds exactly 180 frames at a fixed X, Y and yaw 0. Z starts at 0, rises by about
        /// 0.0055656 each frame, and is set to exactly 1 on the final frame. For example, frame 178
        /// is about 0.9907 and frame 179 is 1. Z is not added to LastZ; it always starts from 0.
        /// </summary>
        public void TakeOff()
        {
            double frames = TakeOffFrameRate;
            // 1/180 plus a small constant gives about 0.0055656 per frame.
            double translation = 1 / frames + 0.00001f;
            for (int i = 0; i < frames; i++)
            {
                // X and Y are added first, so they repeat the previous frame. The Ctr test below
                // runs after Z is added, so it sees the new height.
                m_XList.Add(LastX);
                m_YList.Add(LastY);

                if (i == 0)
                {
                    m_ZList.Add(0);
                }
                else if (i < frames - 1)
                {
                    m_ZList.Add(translation + LastZ);
                }
                else
                {
                    m_ZList.Add(1);
                }

                // With this step size, frames 1 to 71 have heights between 0 and 0.4 and get 1.
                // Frame 0 (z = 0) and frames 72 onward get 0.
                if (LastZ > 0 && LastZ < 0.4f)
                {
                    m_CtrList.Add(1);
                }
                else
                {
                    m_CtrList.Add(0);
                }

                m_YawList.Add(0f);
            }
        }

        /// <summary>
        /// 起飞，亮灯
        /// </summary>
        /// <param name="index">无人机索引</param>
        /// <param name="mode">灯模式</param>
        /// <param name="r">红</param>
        /// <param name="g">绿</param>
        /// <param name="b">蓝</param>
        public void TakeOffWithLed(int index, string mode, int r, int g, int b)
        {
            // This adds 180 LED entries, matching the 180 frames that TakeOff adds.
            DealWithLed(index, TakeOffFrameRate, 1, r, g, b, mode);
        }

        /// <summary>
        /// 降落
        /// </summary>
        /// <returns>飞行帧数</returns>
        public int Landing()
        {
            // Returns 0 and adds nothing when no frames exist. Otherwise it descends to Z = 0 at
            // about 0.0222322 per frame, regardless of Speed. Example from Z = 1: 44 steps leave
            // about 0.0218, which is less than one step, so the 45th frame writes 0 and the method
            // returns 45.
            int frames = 0;
            if (m_ZList.Count == 0)
            {
                return frames;
            }

            double translation = 1 / LandingFrameRate + 0.00001f;
            // Above height 1 the descent writes control 0 on every frame. Below 1, the next loop
            // handles the last part of the descent.
            while (m_ZList[m_ZList.Count - 1] > 1)
            {
                frames++;
                m_ZList.Add(LastZ - translation);
                m_XList.Add(LastX);
                m_YList.Add(LastY);
                m_CtrList.Add(0);
                m_YawList.Add(LastYaw);
            }

            // When the remaining height is smaller than a step, a frame at exactly 0 is added.
            // This is what ends the loop. Steps that take Z below 0.4 get control 4; from height 1
            // this is about the last 18 descending frames.
            while (m_ZList[m_ZList.Count - 1] > 0)
            {
                frames++;
                if (LastZ > translation)
                {
                    m_ZList.Add(LastZ - translation);
                    m_XList.Add(LastX);
                    m_YList.Add(LastY);

                    if (LastZ > 0 && LastZ < 0.4f)
                    {
                        m_CtrList.Add(4);
                    }
                    else
                    {
                        m_CtrList.Add(0);
                    }

                    m_YawList.Add(LastYaw);
                }
                else
                {
                    m_XList.Add(LastX);
                    m_YList.Add(LastY);
                    m_ZList.Add(0);
                    m_CtrList.Add(0);
                    m_YawList.Add(LastYaw);
                }
            }

            // Forces the final Z to exactly 0.
            m_ZList[m_ZList.Count - 1] = 0f;

            return frames;
        }

        /// <summary>
        /// Pass the frame count that Landing returned so that the LED entries line up with the
        /// landing frames.
        /// </summary>
        public void LandingWithLed(int index, int count, string mode, int r, int g, int b)
        {
            DealWithLed(index, count, 1, r, g, b, mode);
        }

        public void MoveWithLed(int index, double distance, string mode, int r, int g, int b)
        {
            DealWithLed(index, distance, 1, r, g, b, mode);
        }

        /// <summary>
        /// Raises Z by distance. Each frame moves min(step, remaining), and the step is 1/120 for
        /// bounces or Speed/120 otherwise, plus a small constant. Example at Speed 1 from Z = 1
        /// with distance 0.02: the frames reach about 1.00834, 1.01669 and then exactly 1.02, and
        /// the method returns 3.
        /// </summary>
        public int MoveUp(double distance, bool bounce)
        {
            // Bounces ignore Speed, so Bounce always runs at the base rate.
            double translation = (bounce ? 1 : Speed) / OtherFrameRate + 0.00001f;
            // Distance is clamped so the climb stops at m_Height. If the drone is already above
            // it, the distance becomes negative and no frames are added.
            if (LastZ + distance > m_Height)
            {
                distance = m_Height - LastZ;
            }

            int frames = 0;
            while (distance > 0)
            {
                if (LastZ + translation < m_Height) //若规划到最大高度300之内，开始规划轨迹
                {
                    if (distance > translation)
                    {
                        m_ZList.Add(LastZ + translation);
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_CtrList.Add(0);
                        m_YawList.Add(LastYaw);
                    }
                    else
                    {
                        m_ZList.Add(LastZ + distance);
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_CtrList.Add(0);
                        m_YawList.Add(LastYaw);
                    }
                }
                else                //若规划到最大高度300之外，直接飞到最大高度规划轨迹
                {
                    m_ZList.Add(m_Height);
                    m_XList.Add(LastX);
                    m_YList.Add(LastY);
                    m_CtrList.Add(0);
                    m_YawList.Add(LastYaw);
                }

                frames++;
                // The step is subtracted as a float. The final partial frame still subtracts a
                // full step, which makes the remaining distance negative and ends the loop.
                distance -= (float)translation;
            }

            return frames;
        }

        /// <summary>
        /// This mirrors MoveUp, going down towards m_Low. It uses the same step sizes, and distance
        /// is clamped so that Z never goes below m_Low.
        /// </summary>
        public int MoveDown(double distance, bool bounce)
        {
            double translation = (bounce ? 1 : Speed) / OtherFrameRate + 0.00001f;
            if (LastZ - distance < m_Low)
            {
                distance = LastZ - m_Low;
            }

            int frames = 0;
            while (distance > 0)
            {
                if (LastZ - translation > m_Low)
                {
                    if (distance > translation)
                    {
                        m_ZList.Add(LastZ - translation);
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_CtrList.Add(0);
                        m_YawList.Add(LastYaw);
                    }
                    else
                    {
                        m_ZList.Add(LastZ - distance);
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_CtrList.Add(0);
                        m_YawList.Add(LastYaw);
                    }
                }
                else
                {
                    m_ZList.Add(m_Low);
                    m_XList.Add(LastX);
                    m_YList.Add(LastY);
                    m_CtrList.Add(0);
                    m_YawList.Add(LastYaw);
                }

                frames++;
                distance -= (float)translation;
            }

            return frames;
        }

        /// <summary>
        /// Moves to the drone's left relative to its yaw, keeping Z and yaw. Each frame moves
        /// min(step, remaining) along the yaw direction. At yaw 0 the move reduces X and leaves Y
        /// unchanged. The return value is the number of frames added, including frames held at the
        /// boundary.
        /// </summary>
        public int MoveLeft(double distance)
        {
            double translation = Speed / OtherFrameRate + 0.00001f;
            double yaw = LastYaw;
            int frames = 0;
            double yaw1;

            // C# % keeps the sign of the dividend, so a negative yaw first lands in (-2π, 0] and
            // is then shifted up by 2π. Example: -π/2 becomes 3π/2. A positive yaw of 5π/2 becomes
            // π/2.
            if (yaw < 0)
            {
                yaw1 = yaw % (-1 * (6.283185307179586));
            }
            else
            {
                yaw1 = yaw % 6.283185307179586;
            }

            if (yaw1 < 0)
            {
                yaw1 += 6.283185307179586;
            }

            // The reduced yaw picks a quadrant. Each quadrant fixes the signs applied to |cos| and
            // |sin|, which together form the direction vector for the move. Here the bound is ≤
            // π/2, while the other three movement methods use < π/2 for their first quadrant.
            if (yaw1 >= 0.0 && yaw1 <= 1.5707963267948966)
            {
                while (distance > 0)
                {
                    double z;
                    double x;
                    double y;

                    // 这里计算出的是下一帧的位置
                    z = LastZ;
                    x = LastX - translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInX;
                    y = LastY + translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInY;

                    // Only the two limits that this quadrant's direction can cross are tested.
                    // They are tested against the next step shifted by the 0.5 offsets.
                    if (x > m_Left && y < m_Front)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX - translation * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY + translation * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX - distance * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY + distance * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        // A blocked step repeats the last position but still counts as a frame and
                        // uses up distance. So a move against a limit keeps its full duration and
                        // stays in place.
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    frames++;
                    // The loop ends after about distance / step frames. For example, a distance of
                    // 1 at Speed 1 takes 120 frames.
                    distance -= (float)translation;
                }
            }
            else if (yaw1 > 1.5707963267948966 && yaw1 <= 3.141592653589793)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX + translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInX;
                    double y = LastY + translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInY;

                    if (x < m_Right && y < m_Front)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX + translation * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY + translation * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX + distance * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY + distance * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }
            else if (yaw1 > 3.141592653589793 && yaw1 <= 4.71238898038469)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX + translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInX;
                    double y = LastY - translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInY;

                    if (x < m_Right && y > m_Back)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX + translation * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY - translation * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX + distance * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY - distance * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }
            else if (yaw1 > 4.71238898038469 && yaw1 <= 6.283185307179586)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX - translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInX;
                    double y = LastY - translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInY;

                    if (x > m_Left && y > m_Back)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX - translation * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY - translation * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX - distance * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY - distance * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }

            return frames;
        }

        /// <summary>
        /// Moves to the drone's right relative to its yaw, mirroring MoveLeft. At yaw 0 the move
        /// increases X and leaves Y unchanged. Blocked frames hold the position but are still
        /// counted.
        /// </summary>
        public int MoveRight(double distance)
        {
            double translation = Speed / OtherFrameRate + 0.00001f;
            double yaw = LastYaw;
            double yaw1;
            int frames = 0;

            if (yaw < 0)
            {
                yaw1 = yaw % (-1 * (6.283185307179586));
            }
            else
            {
                yaw1 = yaw % 6.283185307179586;
            }

            if (yaw1 < 0)
            {
                yaw1 += 6.283185307179586;
            }

            // The quadrants are split at exactly π/2 by < and >. A reduced yaw of exactly π/2
            // matches no branch, so the method adds no frames and returns 0.
            if (yaw1 >= 0.0 && yaw1 < 1.5707963267948966)
            {
                while (distance > 0)
                {
                    double z;
                    double x;
                    double y;
                    // 这里计算出的是下一帧的位置
                    z = LastZ;
                    x = LastX + translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInX;
                    y = LastY - translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInY;

                    if (x < m_Right && y > m_Back)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX + translation * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY - translation * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX + distance * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY - distance * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }
            else if (yaw1 > 1.5707963267948966 && yaw1 <= 3.141592653589793)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX - translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInX;
                    double y = LastY - translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInY;

                    if (x > m_Left && y > m_Back)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX - translation * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY - translation * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX - distance * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY - distance * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }
            else if (yaw1 > 3.141592653589793 && yaw1 <= 4.71238898038469)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX - translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInX;
                    double y = LastY + translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInY;

                    if (x > m_Left && y < m_Front)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX - translation * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY + translation * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX - distance * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY + distance * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }
            else if (yaw1 > 4.71238898038469 && yaw1 <= 6.283185307179586)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX + translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInX;
                    double y = LastY + translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInY;

                    if (x < m_Right && y < m_Front)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX + translation * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY + translation * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX + distance * Math.Abs(Math.Cos(yaw1)));
                            m_YList.Add(LastY + distance * Math.Abs(Math.Sin(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }

            return frames;
        }

        /// <summary>
        /// Moves forward relative to yaw. Here sin drives X and cos drives Y, so at yaw 0 the drone
        /// moves along +Y and at yaw π/2 it moves along +X. The boundary handling is the same as in
        /// MoveLeft.
        /// </summary>
        public int MoveFront(double distance)
        {
            double yaw = LastYaw;
            double translation = Speed / OtherFrameRate + 0.00001f;
            double yaw1;
            int frames = 0;

            if (yaw < 0)
            {
                yaw1 = yaw % (-1 * (6.283185307179586));
            }
            else
            {
                yaw1 = yaw % 6.283185307179586;
            }

            if (yaw1 < 0)
            {
                yaw1 += 6.283185307179586;
            }

            // As in MoveRight, a reduced yaw of exactly π/2 falls into no branch and the method
            // returns 0.
            if (yaw1 >= 0.0 && yaw1 < 1.5707963267948966)
            {
                while (distance > 0)
                {
                    double z;
                    double x;
                    double y;
                    // 这里计算出的是下一帧的位置
                    z = LastZ;
                    x = LastX + translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInX;
                    y = LastY + translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInY;

                    if (x < m_Right && y < m_Front)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX + translation * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY + translation * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX + distance * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY + distance * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }
            else if (yaw1 > 1.5707963267948966 && yaw1 <= 3.141592653589793)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX + translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInX;
                    double y = LastY - translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInY;

                    if (x < m_Right && y > m_Back)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX + translation * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY - translation * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX + distance * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY - distance * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }
            else if (yaw1 > 3.141592653589793 && yaw1 <= 4.71238898038469)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX - translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInX;
                    double y = LastY - translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInY;

                    if (x > m_Left && y > m_Back)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX - translation * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY - translation * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX - distance * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY - distance * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }
            else if (yaw1 > 4.71238898038469 && yaw1 <= 6.283185307179586)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX - translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInX;
                    double y = LastY + translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInY;

                    if (x > m_Left && y < m_Front)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX - translation * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY + translation * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX - distance * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY + distance * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    distance -= (float)translation;
                    frames++;
                }
            }

            return frames;
        }

        /// <summary>
        /// Moves backward relative to yaw, the reverse of MoveFront. At yaw 0 Y decreases. A
        /// blocked frame holds the position and is still counted.
        /// </summary>
        public int MoveBack(double distance)
        {
            double yaw = LastYaw;
            double translation = Speed / OtherFrameRate + 0.00001f;
            double yaw1;
            int frames = 0;

            if (yaw < 0)
            {
                yaw1 = yaw % (-1 * (6.283185307179586));
            }
            else
            {
                yaw1 = yaw % 6.283185307179586;
            }

            if (yaw1 < 0)
            {
                yaw1 += 6.283185307179586;
            }

            if (yaw1 >= 0.0 && yaw1 < 1.5707963267948966)
            {
                while (distance > 0)
                {
                    double z;
                    double x;
                    double y;
                    // 这里计算出的是下一帧的位置
                    z = LastZ;
                    x = LastX - translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInX;
                    y = LastY - translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInY;

                    if (x > m_Left && y > m_Back)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX - translation * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY - translation * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX - distance * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY - distance * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    frames++;
                    distance -= (float)translation;
                }
            }
            else if (yaw1 > 1.5707963267948966 && yaw1 <= 3.141592653589793)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX - translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInX;
                    double y = LastY + translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInY;

                    if (x > m_Left && y < m_Front)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX - translation * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY + translation * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX - distance * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY + distance * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    frames++;
                    distance -= (float)translation;
                }
            }
            else if (yaw1 > 3.141592653589793 && yaw1 <= 4.71238898038469)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX + translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInX;
                    double y = LastY + translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInY;

                    if (x < m_Right && y < m_Front)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX + translation * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY + translation * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX + distance * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY + distance * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    frames++;
                    distance -= (float)translation;
                }
            }
            else if (yaw1 > 4.71238898038469 && yaw1 <= 6.283185307179586)
            {
                while (distance > 0)
                {
                    double z = LastZ;
                    double x = LastX + translation * Math.Abs(Math.Sin(yaw1)) + m_DistanceInX;
                    double y = LastY - translation * Math.Abs(Math.Cos(yaw1)) + m_DistanceInY;

                    if (x < m_Right && y > m_Back)
                    {
                        if (distance > translation)
                        {
                            m_XList.Add(LastX + translation * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY - translation * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                        else
                        {
                            m_XList.Add(LastX + distance * Math.Abs(Math.Sin(yaw1)));
                            m_YList.Add(LastY - distance * Math.Abs(Math.Cos(yaw1)));
                            m_ZList.Add(z);
                            m_CtrList.Add(0);
                            m_YawList.Add(yaw);
                        }
                    }
                    else
                    {
                        m_XList.Add(LastX);
                        m_YList.Add(LastY);
                        m_ZList.Add(z);
                        m_CtrList.Add(0);
                        m_YawList.Add(yaw);
                    }

                    frames++;
                    distance -= (float)translation;
                }
            }

            return frames;
        }

        /// <summary>
        /// Holds position and yaw for floor(seconds × 30) frames. Example: 1.5 s gives 45 frames.
        /// It returns 0 and adds nothing if SetInitialPosition was never called.
        /// </summary>
        public int WaitSeconds(float seconds)
        {
            if (!m_SetPosition)
            {
                return 0;
            }

            // The 30 frames per second here matches the Seconds calculation in GetHeadInfo.
            int frames = Mathf.FloorToInt(seconds * 30f);
            for (int i = 0; i < frames; i++)
            {
                m_XList.Add(LastX);
                m_YList.Add(LastY);
                m_ZList.Add(LastZ);
                m_CtrList.Add(0);
                m_YawList.Add(LastYaw);
            }

            return frames;
        }

        /// <summary>
        /// The count is a float frame count here. A fractional value rounds up to one more LED
        /// entry, while WaitSeconds floors its frame count, so pass the returned frame count.
        /// </summary>
        public void WaitSecondsWithLed(int index, float count, string mode, int r, int g, int b)
        {
            DealWithLed(index, count, 1, r, g, b, mode);
        }

        /// <summary>
        /// Returns 0 unless distance is between 0.2 and 2 inclusive. Each loop goes up by d, down
        /// by 2d and up by d, ending at the starting height unless a clamp cuts a leg short.
        /// Example: d = 0.5 gives about 60 + 120 + 60 = 240 frames per loop.
        /// </summary>
        public int Bounce(int loops, double distance)
        {
            if (distance < 0.2f || distance > 2)
            {
                return 0;
            }

            int frames = 0;
            for (int i = 0; i < loops; i++)
            {
                // The bounce flag makes these legs use the 1/120 step whatever Speed is.
                frames += MoveUp(distance, true);
                frames += MoveDown(distance * 2, true);
                frames += MoveUp(distance, true);
            }

            return frames;
        }

        public void BounceWithLed(int index, float distance, string mode, int r, int g, int b)
        {
            DealWithLed(index, distance, 1, r, g, b, mode);
        }

        /// <summary>
        /// Flies in a straight line to a target point. X and Y are limited to within 5 of the
        /// current position, and Z is clamped to [m_Low, m_Height]. It returns 0 when the clamped
        /// target equals the current point.
        /// </summary>
        public int MoveStraight(double x, double y, double z)
        {
            double translation = Speed / OtherFrameRate + 0.00001f;
            double lastZ = LastZ;
            double lastX = LastX;
            double lastY = LastY;

            // Example: from X = 1, a target of 9 becomes 6.
            if ((x - lastX) > 5)
            {
                x = lastX + 5;
            }
            else if ((x - lastX) < -5)
            {
                x = lastX - 5;
            }

            if ((y - lastY) > 5)
            {
                y = lastY + 5;
            }
            else if ((y - lastY) < -5)
            {
                y = lastY - 5;
            }

            if (z > m_Height)
            {
                z = m_Height;
            }
            else if (z < m_Low)
            {
                z = m_Low;
            }

            double lastYaw;
            double volume = Math.Sqrt(Math.Pow(x - lastX, 2) + Math.Pow(y - lastY, 2) + Math.Pow(z - lastZ, 2));
            if (volume == 0)
            {
                return 0;
            }

            // Whole frames are distance / Speed × 120. Example at Speed 1 with distance 0.51: 61.2
            // gives 61 whole frames, and the 0.2 that is left becomes the remainder below.
            int frames = (int)(volume / Speed * OtherFrameRate + 0.00001f);
            double restTranslation = volume / Speed * OtherFrameRate - (int)(volume / Speed * OtherFrameRate);
            // Each axis step is that axis's share of one step, and each also gets the small
            // constant added. Even an axis that does not move gets this constant each frame.
            double translateTranslation = (x - lastX) / volume * translation + 0.00001f;
            double translateTranslationY = (y - lastY) / volume * translation + 0.00001f;
            double translateTranslationZ = (z - lastZ) / volume * translation + 0.00001f;

            for (int i = 0; i < frames; i++)
            {
                lastZ = LastZ;
                lastX = LastX;
                lastY = LastY;
                lastYaw = LastYaw;

                m_XList.Add(lastX + translateTranslation);
                m_YList.Add(lastY + translateTranslationY);
                m_ZList.Add(lastZ + translateTranslationZ);
                m_CtrList.Add(0);
                m_YawList.Add(lastYaw);
            }

            // A fractional remainder adds one shortened frame scaled by that fraction. In the 0.51
            // example this is 0.2 of a step, about 0.00167 on X, and the method returns 62.
            if (restTranslation > 0)
            {
                lastZ = LastZ;
                lastX = LastX;
                lastY = LastY;
                lastYaw = LastYaw;

                m_XList.Add(lastX + translateTranslation * restTranslation);
                m_YList.Add(lastY + translateTranslationY * restTranslation);
                m_ZList.Add(lastZ + translateTranslationZ * restTranslation);
                m_CtrList.Add(0);
                m_YawList.Add(lastYaw);
                return frames + 1;
            }

            return frames;
        }

        public void MoveStraightWithLed(int index, double steps, string mode, int r, int g, int b)
        {
            DealWithLed(index, steps, 1, r, g, b, mode);
        }

        /// <summary>
        /// Flies one full circle of radius r at constant Z and yaw, starting and ending at the
        /// current point. frames = ceil(2πr / SurroundSpeed × 120). Example: r = 1 at speed 1 gives
        /// 754 frames, each advancing 2π/754 rad.
        /// </summary>
        public int Surround(double r, string direction)
        {
            double length = 2 * 3.141592653589793 * r;
            double speed = SurroundSpeed;
            double frames = Math.Ceiling(length / speed * OtherFrameRate + 0.00001f);
            double refAngle = 2 * 3.141592653589793 / frames;
            double centerX;
            double centerY;
            // Any direction string other than "clockwise" takes the other branch.
            if (direction == "clockwise")
            {
                // For clockwise, the centre is placed r units along +X. At angle 3π/2 the sin term
                // is -1, which puts the point back at the start. Example from (0,0) with r = 1: a
                // quarter of the way round the drone is at (1,1), halfway it is at (2,0).
                centerX = LastX + r;
                centerY = LastY;
                for (int i = 0; i < frames; i++)
                {
                    // Using (i + 1) makes the first frame one step along the circle. The last
                    // frame reaches a full turn and returns to the start.
                    double x = centerX + r * Math.Sin(3.141592653589793 * 3 / 2 + (i + 1) * refAngle);
                    double y = centerY + r * Math.Cos(3.141592653589793 * 3 / 2 + (i + 1) * refAngle);
                    m_XList.Add(x);
                    m_YList.Add(y);
                    m_ZList.Add(LastZ);
                    m_CtrList.Add(0);
                    m_YawList.Add(LastYaw);
                }
            }
            else
            {
                // For the other direction, the centre is placed r units along -X. Example from
                // (0,0) with r = 1: a quarter of the way round the drone is at (-1,1).
                centerX = LastX - r;
                centerY = LastY;
                for (int j = 0; j < frames; j++)
                {
                    double x = centerX - r * Math.Sin(3.141592653589793 * 3 / 2 - (j + 1) * refAngle);
                    double y = centerY - r * Math.Cos(3.141592653589793 * 3 / 2 - (j + 1) * refAngle);
                    m_XList.Add(x);
                    m_YList.Add(y);
                    m_ZList.Add(LastZ);
                    m_CtrList.Add(0);
                    m_YawList.Add(LastYaw);
                }
            }

            return (int)frames;
        }

        public void CircleWithLed(int index, double distance, string mode, int r, int g, int b)
        {
            DealWithLed(index, distance, 1, r, g, b, mode);
        }

        /// <summary>
        /// Flies a half circle whose diameter is the chord from the current XY to (x, y), changing
        /// Z linearly on the way. The final frame snaps exactly to (x, y, z). Z is not clamped
        /// here.
        /// </summary>
        public int Curve(double x, double y, double z, string direction)
        {
            double xCenter = (x + LastX) / 2;
            double yCenter = (y + LastY) / 2;
            double curveRadius = Math.Sqrt(Math.Pow(x - LastX, 2) + Math.Pow(y - LastY, 2)) / 2;
            // The radius is capped at 2.5. For chords longer than 5 the arc is drawn on the
            // smaller circle, and the final frame jumps to the target.
            if (curveRadius > 2.5f)
            {
                curveRadius = 2.5f;
            }

            double length = 3.141592653589793 * curveRadius;
            // When x equals the current X and y does not, the division gives infinity and Atan
            // gives π/2. When both are equal, the radius is 0 and a single frame is written at the
            // target.
            double angle = Math.Abs(Math.Atan((y - LastY) / (x - LastX)));
            // Example: from (0,0) to (2,0) at Speed 1, the radius is 1 and the arc length is π,
            // which gives ceil(376.99…) = 377 frames, each π/377 rad of arc.
            double frames = Math.Ceiling(length / Speed * OtherFrameRate + 0.00001f);
            double refAngle = 3.141592653589793 / frames;
            // Each intermediate frame adds this to the previous Z. The final frame sets z
            // outright, so rounding errors do not build up.
            double eachZ = (z - LastZ) / frames;
            double directionY;
            if (y > LastY)
            {
                directionY = 1;
            }
            else
            {
                directionY = 0;
            }

            double directionX;
            if (x > LastX)
            {
                directionX = 1;
            }
            else
            {
                directionX = 0;
            }

            // directionX and directionY are 1 when the target is at a larger X or Y than the
            // start, and 0 otherwise. They choose the start-angle offset (3π/2 or π/2, ± angle)
            // and the direction the angle moves, so that angle 0 of the arc falls on the current
            // point.
            for (int i = 0; i < frames; i++)
            {
                if (directionX == 1)
                {
                    if (direction == "clockwise")
                    {
                        if (directionY == 1)
                        {
                            if (i != frames - 1)
                            {
                                // Traced for (0,0) to (2,0) clockwise: angle is 0, so the angle
                                // runs from 3π/2 to 5π/2. The midpoint is (1,1) and the end is
                                // (2,0).
                                double angle1 = 3.141592653589793 * 3 / 2 - angle + (i + 1) * refAngle;
                                m_XList.Add(xCenter + curveRadius * Math.Sin(angle1));
                                m_YList.Add(yCenter + curveRadius * Math.Cos(angle1));
                                m_ZList.Add(LastZ + eachZ);
                            }
                            else
                            {
                                m_XList.Add(x);
                                m_YList.Add(y);
                                m_ZList.Add(z);
                            }
                        }
                        else
                        {
                            if (i != frames - 1)
                            {
                                double angle1 = 3.141592653589793 * 3 / 2 + angle + (i + 1) * refAngle;
                                m_XList.Add(xCenter + curveRadius * Math.Sin(angle1));
                                m_YList.Add(yCenter + curveRadius * Math.Cos(angle1));
                                m_ZList.Add(LastZ + eachZ);
                            }
                            else
                            {
                                m_XList.Add(x);
                                m_YList.Add(y);
                                m_ZList.Add(z);
                            }
                        }
                    }
                    else if (directionY == 1)
                    {
                        if (i != frames - 1)
                        {
                            double angle1 = 3.141592653589793 * 3 / 2 - angle - (i + 1) * refAngle;
                            m_XList.Add(xCenter + curveRadius * Math.Sin(angle1));
                            m_YList.Add(yCenter + curveRadius * Math.Cos(angle1));
                            m_ZList.Add(LastZ + eachZ);
                        }
                        else
                        {
                            m_XList.Add(x);
                            m_YList.Add(y);
                            m_ZList.Add(z);
                        }
                    }
                    else
                    {
                        if (i != frames - 1)
                        {
                            double angle1 = 3.141592653589793 * 3 / 2 + angle - (i + 1) * refAngle;
                            m_XList.Add(xCenter + curveRadius * Math.Sin(angle1));
                            m_YList.Add(yCenter + curveRadius * Math.Cos(angle1));
                            m_ZList.Add(LastZ + eachZ);
                        }
                        else
                        {
                            m_XList.Add(x);
                            m_YList.Add(y);
                            m_ZList.Add(z);
                        }
                    }
                }
                else if (direction == "clockwise")
                {
                    if (directionY == 1)
                    {
                        if (i != frames - 1)
                        {
                            double value = 3.141592653589793 / 2 + angle + (i + 1) * refAngle;
                            m_XList.Add(xCenter + curveRadius * Math.Sin(value));
                            m_YList.Add(yCenter + curveRadius * Math.Cos(value));
                            m_ZList.Add(LastZ + eachZ);
                        }
                        else
                        {
                            m_XList.Add(x);
                            m_YList.Add(y);
                            m_ZList.Add(z);
                        }
                    }
                    else
                    {
                        if (i != frames - 1)
                        {
                            double value = 3.141592653589793 / 2 - angle + (i + 1) * refAngle;
                            m_XList.Add(xCenter + curveRadius * Math.Sin(value));
                            m_YList.Add(yCenter + curveRadius * Math.Cos(value));
                            m_ZList.Add(LastZ + eachZ);
                        }
                        else
                        {
                            m_XList.Add(x);
                            m_YList.Add(y);
                            m_ZList.Add(z);
                        }
                    }
                }
                else if (directionY == 1)
                {
                    if (i != frames - 1)
                    {
                        double value = 3.141592653589793 / 2 + angle - (i + 1) * refAngle;
                        m_XList.Add(xCenter + curveRadius * Math.Sin(value));
                        m_YList.Add(yCenter + curveRadius * Math.Cos(value));
                        m_ZList.Add(LastZ + eachZ);
                    }
                    else
                    {
                        m_XList.Add(x);
                        m_YList.Add(y);
                        m_ZList.Add(z);
                    }
                }
                else if (i != frames - 1)
                {
                    double value = 3.141592653589793 / 2 - angle - (i + 1) * refAngle;
                    m_XList.Add(xCenter + curveRadius * Math.Sin(value));
                    m_YList.Add(yCenter + curveRadius * Math.Cos(value));
                    m_ZList.Add(LastZ + eachZ);
                }
                else
                {
                    m_XList.Add(x);
                    m_YList.Add(y);
                    m_ZList.Add(z);
                }

                m_CtrList.Add(0);
                m_YawList.Add(LastYaw);
            }

            return (int)frames;
        }

        /// <summary>
        /// Pass the frame count that Curve returned.
        /// </summary>
        public void CurveWithLed(int index, double steps, string mode, int r, int g, int b)
        {
            DealWithLed(index, steps, 1, r, g, b, mode);
        }

        /// <summary>
        /// Turns left by value degrees, one degree per frame, with position held. frames =
        /// round(value), so 90 degrees gives 90 frames and yaw goes from 0 down to -π/2.
        /// </summary>
        public int TurnLeft(double value)
        {
            double angle = 1;
            double frames = Math.Round(value / angle);
            double refAngle = 2 * 3.141592653589793 * angle / 360;
            for (int i = 0; i < frames; i++)
            {
                // Once yaw reaches -π or below, 2π is added before the decrement, which keeps the
                // stored yaw near (-π, π]. Example: -π becomes π - π/180.
                if (LastYaw <= -3.141592653589793)
                {
                    double lastYaw = LastYaw;
                    lastYaw += 2 * 3.141592653589793;
            
                    m_YawList.Add(lastYaw - refAngle);
                }
                else
                {
                    m_YawList.Add(LastYaw - refAngle);
                }
            
                m_XList.Add(LastX);
                m_YList.Add(LastY);
                m_ZList.Add(LastZ);
                m_CtrList.Add(0);
            }
            return (int)frames;

        }

        /// <summary>
        /// Turns right by value degrees, adding one degree per frame with position held. The branch
        /// below can shift the stored yaw by whole turns of 2π. The reduction modulo 2π in the
        /// movement methods and modulo 360 in CreateDanceFile removes these shifts.
        /// </summary>
        public int TurnRight(double value)
        {
            double angle = 1;
            double frames = Math.Round(value / angle);
            double refAngle = 2 * 3.141592653589793 * angle / 360;
            for (int i = 0; i < frames; i++)
            {
                if (LastYaw >= -3.141592653589793)
                {
                    double lastYaw = LastYaw;
                    lastYaw -= 2 * 3.141592653589793;
            
                    m_YawList.Add(lastYaw + refAngle);
                }
                else
                {
                    m_YawList.Add(LastYaw + refAngle);
                }
            
                m_XList.Add(LastX);
                m_YList.Add(LastY);
                m_ZList.Add(LastZ);
                m_CtrList.Add(0);
            }
            return (int)frames;

        }

        /// <summary>
        /// Pass the frame count that the turn returned.
        /// </summary>
        public void TurnWithLed(int index, double steps, string mode, int r, int g, int b)
        {
            DealWithLed(index, steps, 1, r, g, b, mode);
        }

        /// <summary>
        /// Spins in place number full turns. Example: 2 turns clockwise gives TurnRight(720), which
        /// adds 720 frames.
        /// </summary>
        public int SelfRotate(int number, string direction)
        {
            int frames;
            if (direction == "clockwise")
            {
                frames = TurnRight(number * 360f);
            }
            else
            {
                frames = TurnLeft(number * 360f);
            }
            return frames;
        }

        /// <summary>
        /// Parses the program JSON. Only when meta.pattern is "ADVENTURE" does it check the targets
        /// and build one instance per numbered drone target. For any other pattern it returns null
        /// with status Normal. A parse or generation exception is logged and returns null, and the
        /// status may still read Normal in that case.
        /// </summary>
        public static List<ScratchDanceInfo> CreateDanceByJson(string json, bool singleProgram,
            out ScratchResultStatus scratchResultStatus)
        {
            scratchResultStatus = ScratchResultStatus.Normal;
            try
            {
                JObject jObject = (JObject)JToken.Parse(json);
                JArray jsonArr = jObject.OptJArray("targets");
                string pattern = jObject.OptJObject("meta").OptString("pattern");
                string mode = "ADVENTURE";
                List<ScratchDanceInfo> steps = null;
                if (pattern == mode)
                {
                    // When the check fails, its status is passed back through the out parameter
                    // and null is returned before any instance is built.
                    ResultCondition resultCondition = ScratchDanceUtility.CheckCreateConditions(jsonArr, singleProgram);
                    if (resultCondition.ScratchResultStatus != ScratchResultStatus.Normal)
                    {
                        scratchResultStatus = resultCondition.ScratchResultStatus;
                        return null;
                    }

                    // The limit is 18000 frames, which at 30 frames per second is 600 seconds.
                    int maxDroneFrame = 30 * 60 * 10; // 30 * 60 * 10
                    if (resultCondition.MaxDroneFrame > maxDroneFrame)
                    {
                        scratchResultStatus = ScratchResultStatus.FrameOverLimit;
                        return null;
                    }

                    steps = new List<ScratchDanceInfo>();
                    if (jsonArr.Length() > 0)
                    {
                        // The sorted array keeps only the "UAV" targets, in ascending numeric
                        // order, so the drones are generated in ID order.
                        jsonArr = JsonArraySort(jsonArr);
                    }

                    for (int i = 0; i < jsonArr.Length(); i++)
                    {
                        JObject jObj = jsonArr.OptJObject(i);
#pragma warning disable 168
                        bool isStage = jObj.OptBoolean("isStage");
                        int id;
                        // The ID is the name with "UAV " removed. Example: "UAV 7" gives 7. Names
                        // that do not parse to a number are skipped, as are stage targets.
                        bool isNumber = int.TryParse(jObj.OptString("name").Replace("UAV ", ""), out id);
#pragma warning restore 168
                        if (isStage || !isNumber) continue;
                        ScratchDanceInfo info = ScratchDanceUtility.GenerateDance(jObj, id);
                        steps.Add(info);
                    }
                }

                return steps;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a new array of the targets whose name starts with "UAV" and is not "Stage",
        /// sorted by the number after "UAV ". If anything throws, such as a name like "UAVx" that
        /// int.Parse rejects, the error is logged and the original unsorted array is returned.
        /// </summary>
        public static JArray JsonArraySort(JArray jsonArr)
        {
            try
            {
                JArray jArray = new JArray();
                List<JObject> uavList = new List<JObject>();
                for (int i = 0; i < jsonArr.Length(); i++)
                {
                    string name = jsonArr.GetJObject(i).OptString("name");
                    if (name != "Stage" && name.StartsWith("UAV"))
                    {
                        uavList.Add(jsonArr.GetJObject(i));
                    }
                }

                uavList.Sort((a, b) =>
                    {
                        int idA = int.Parse(a.OptString("name").Replace("UAV ", ""));
                        int idB = int.Parse(b.OptString("name").Replace("UAV ", ""));
                        // Equal IDs compare as -1; the comparison never returns 0.
                        return idA > idB ? 1 : -1;
                    }
                );
                for (int i = 0; i < uavList.Count; i++)
                {
                    jArray.Put(uavList.Get(i));
                }

                return jArray;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            return jsonArr;
        }

        /// <summary>
        /// Writes one .dac file per drone plus header, info and offset files into a folder named
        /// after the timestamp. It returns the shared HeadInfo, or null when there are no frames or
        /// a drone file fails. It pads every drone's lists in place, so the instances change as a
        /// side effect.
        /// </summary>
        public static HeadInfo CreateDanceFile(List<ScratchDanceInfo> steps, ulong timestamp)
        {
            HeadInfo headInfo = GetHeadInfo(steps);
            // DanceFrame is the longest list among the drones. Zero means nothing was generated,
            // and no files are written.
            if (headInfo.DanceFrame == 0)
            {
                return null;
            }

            byte[] headBuffer = AddHead(headInfo);

            StringBuilder stringBuilderMd5 = new StringBuilder();
            // The header text has a version line, then "seconds 30.0 count count", then the six
            // bounds, and then one digest line per drone file in order. Example second line for 3
            // drones over 20 s: "20.000000 30.0 3 3".
            stringBuilderMd5.AppendLine("V2.0.0");
            stringBuilderMd5.AppendLine(string.Format("{0:F6} 30.0 {1} {2}", headInfo.Seconds, steps.Count,
                steps.Count));
            stringBuilderMd5.AppendLine(string.Format("{0:F6} {1:F6} {2:F6} {3:F6} {4:F6} {5:F6}", headInfo.MinX,
                headInfo.MaxX, headInfo.MinY, headInfo.MaxY, headInfo.MinZ, headInfo.MaxZ));
            string userID = GameEntry.Setting.GetString("UserId", "NullValue");
            string directory = string.Format("{0}/{1}/ScratchDanceSteps/", Application.persistentDataPath, userID);
            string directoryTimestamp = string.Format("{0}/{1}/", directory, timestamp);
            // Any earlier output for the same timestamp is deleted first, so no stale drone files
            // remain.
            if (Directory.Exists(directoryTimestamp))
            {
                Directory.Delete(directoryTimestamp, true);
            }

            Directory.CreateDirectory(directoryTimestamp);
            Vector2 offset = Vector2.zero;
            for (int stepIndex = 0; stepIndex < steps.Count; stepIndex++)
            {
                ScratchDanceInfo info = steps.Get(stepIndex);
                // Padding to the longest drone makes every file the same length. The 44-byte
                // header is shared, and this step must come before the records are read.
                info.FillData(headInfo.DanceFrame);
                if (stepIndex == 0)
                {
                    // The offset file records the first drone's start X and Y, already divided by
                    // 100 by SetInitialPosition.
                    offset = new Vector2((float)info.InitialInX, (float)info.InitialInY);
                }

                // The same header buffer is reused for every drone, and only byte 3 changes: it
                // holds the low 8 bits of the drone's position in the list. Position 258 would
                // give 2.
                headBuffer[3] = (byte)(stepIndex & 0xFF);
                try
                {
                    string stepFileName = string.Format("dancestep{0}.dac", info.DanceStepID);
                    string path = directoryTimestamp + "/" + stepFileName;
                    using (var stream = File.Create(path))
                    {
                        stream.Write(headBuffer, 0, headBuffer.Length);

                        // Each frame becomes a 12-byte record: X, Y and Z as Int16 values of the
                        // coordinate × 100; R, G, B and Ctr as bytes; and yaw as an Int16 of
                        // degrees × 100. BitConverter uses the machine's byte order.
                        for (int js = 0; js < info.m_XList.Count(); js++)
                        {
                            // Example: X = 1.234 becomes 123.4, which rounds to 123.
                            double xTrans = info.m_XList.Get(js) * 100;
                            double yTrans = info.m_YList.Get(js) * 100;
                            double zTrans = info.m_ZList.Get(js) * 100;
                            byte[] xBytes = BitConverter.GetBytes((Int16)Math.Round(xTrans));
                            byte[] yBytes = BitConverter.GetBytes((Int16)Math.Round(yTrans));
                            byte[] zBytes = BitConverter.GetBytes((Int16)Math.Round(zTrans));
                            byte r = (byte)info.m_RList.Get(js);
                            byte g = (byte)info.m_GList.Get(js);
                            byte b = (byte)info.m_BList.Get(js);
                            byte ctr = (byte)info.m_CtrList.Get(js);
                            // Yaw in radians becomes degrees reduced modulo 360 and folded into
                            // [-180, 180]. Example: 3π/2 gives 270, which becomes -90 and is
                            // stored as -9000. -270 becomes 90.
                            double yaw = (info.m_YawList.Get(js) / (2 * 3.141592653589793) * 360) % 360;
                            if (yaw < -180)
                            {
                                yaw += 360;
                            }
                            else if (yaw > 180)
                            {
                                yaw -= 360;
                            }

                            byte[] yawBytes = BitConverter.GetBytes((Int16)(yaw * 100));
                            byte[] buffer =
                            {
                                xBytes[0], xBytes[1],
                                yBytes[0], yBytes[1],
                                zBytes[0], zBytes[1],
                                r, g, b,
                                ctr,
                                yawBytes[0], yawBytes[1]
                            };
                            stream.Write(buffer, 0, buffer.Length);
                        }
                    }

                    // The 32768 passed here is a buffer size argument to FileUtility.GetFileMD5. A
                    // null result still adds an empty line, so the digest lines stay in the same
                    // order as the drones.
                    string result = FileUtility.GetFileMD5(path, 32768, true);
                    stringBuilderMd5.AppendLine(result ?? "");
                }
                catch (Exception e)
                {
                    // Files already written for earlier drones are left in the folder. The header,
                    // info and offset files are not written.
                    Debug.LogError(e.Message);
                    return null;
                }
            }

            // UTF8Encoding(false) writes the text without a byte-order mark.
            File.WriteAllText(directoryTimestamp + "/dancestep_header.dac", stringBuilderMd5.ToString(),
                new UTF8Encoding(false));

            StringBuilder infoStringBuilder = new StringBuilder();
            infoStringBuilder.AppendLine();
            // Only the drone count, the duration and the bounds in this text come from the data.
            // The speed, distance and index lines are fixed text.
            infoStringBuilder.AppendLine("***************************************************************************");
            infoStringBuilder.AppendLine("output.mat Dance Step Info:");
            infoStringBuilder.AppendLine(string.Format("Quads:{0},Times:{1:F6}", steps.Count, headInfo.Seconds));
            infoStringBuilder.AppendLine("Max Vxy:    1.272794,Max Vz:    0.900006,Min Vz:   -0.900006");
            infoStringBuilder.AppendLine(string.Format("Max   X:    {0:F6},Max  Y:    {1:F6},Max  Z:    {2:F6}",
                headInfo.MaxX, headInfo.MaxY, headInfo.MaxZ));
            infoStringBuilder.AppendLine(string.Format("Min   X:   {0:F6},Min  Y:   {1:F6},Min  Z:   {2:F6}",
                headInfo.MinX, headInfo.MinY, headInfo.MinZ));
            infoStringBuilder.AppendLine("Min Dist:0.616523,Index:772");
            infoStringBuilder.AppendLine("Dynamic Min Distance Error!!!,Limited dist<=1.440000,[1-6765]");
            infoStringBuilder.AppendLine("***************************************************************************");
            File.WriteAllText(string.Format("{0}/DanceStepInfo.txt", directoryTimestamp), infoStringBuilder.ToString(),
                new UTF8Encoding(false));


            string offsetInfo = string.Format("xoffset:{0}\nyoffset:{1}", offset.x, offset.y);
            File.WriteAllText(string.Format("{0}/offset.txt", directoryTimestamp), offsetInfo, new UTF8Encoding(false));

            // The duration is passed in milliseconds. Example: 20.5 s becomes 20500.
            var dronenum = (ushort)steps.Count;
            var duration = (int)(headInfo.Seconds * 1000);
            OverWriteDanceStepInfos(timestamp, dronenum, duration);
            return headInfo;
        }

        /// <summary>
        /// Adds or replaces the catalogue entry for this program, then saves the whole list in
        /// Program store mode. The location mode comes from settings, with 2 as the default.
        /// </summary>
        private static void OverWriteDanceStepInfos(ulong timestamp, ushort droneNumber, int duration)
        {
            string name = GameEntry.Setting.GetString("LabProgramName");
            int programLocationModeValue = GameEntry.Setting.GetInt("ProgramLocationMode", 2);
            var fullDanceStepInfos = GameEntry.ExternalData.FullDanceStepInfos;
            // fileId is the timestamp modulo 10^9, so 12345678901 gives "345678901". Two
            // timestamps that match in their last nine digits share an entry. fileFullPath keeps
            // the full timestamp as text.
            var danceStepInfo = new DanceStepInfo
            {
                fileId = string.Format("{0}", timestamp % 1000000000UL),
                fileFullPath = string.Format("{0}", timestamp),
                fileUrl = null,
                bookType = (byte)ProgramType.UserProgram,
                dronenum = droneNumber,
                duration = duration,
                name = name,
                nameTw = name,
                nameEn = name,
                nameRu = name,
                nameJap = name,
                nameKr = name,
                droneEnvEnableFlag = 0,
                md5 = null,
                width = 2.0f,
                previewImageFullPath = null,
                previewImageUrl = null,
                positionType = (byte)programLocationModeValue
            };
                
            // With no existing list, the new entry becomes the whole list.
            if (fullDanceStepInfos == null || fullDanceStepInfos.Length == 0)
            {
                fullDanceStepInfos = new[]
                    {
                        danceStepInfo
                    };
            }
            else
            {
                var existDanceStepInfoLength = fullDanceStepInfos.Length;
                // A result whose fileId is null is taken to mean that no entry with this ID
                // exists. A new entry is put first; a matching one is replaced where it is.
                var localDanceStepInfo = Array.Find(fullDanceStepInfos, info => info.fileId == danceStepInfo.fileId);
                if (localDanceStepInfo.fileId == null)
                {
                    var newFullDanceStepInfos = new DanceStepInfo[existDanceStepInfoLength + 1];
                    newFullDanceStepInfos[0] = danceStepInfo;
                    Array.Copy(fullDanceStepInfos, 0, newFullDanceStepInfos, 1, existDanceStepInfoLength);
                    fullDanceStepInfos = newFullDanceStepInfos;
                }
                else
                {
                    fullDanceStepInfos[Array.IndexOf(fullDanceStepInfos, localDanceStepInfo)] = danceStepInfo;
                }
                // Sorted in descending order of fileFullPath compared as strings. Timestamps with
                // the same number of digits come out newest first, but "9" would sort ahead of
                // "10".
                Array.Sort(fullDanceStepInfos, (s1, s2) => s2.fileFullPath.CompareTo(s1.fileFullPath));
            }

            GameEntry.ExternalData.OverWriteDanceStepInfos(fullDanceStepInfos, StoreMode.Program,
                (LocationMode)programLocationModeValue);
        }

        /// <summary>
        /// Builds the 44-byte file header. Byte 0 is 2. Byte 3 is set per drone by CreateDanceFile.
        /// Bytes 4–7 hold the duration as a float, and bytes 12 onward hold the drone count. Bytes
        /// 20–43 hold six floats: min and max of X, then of Y, then of Z.
        /// </summary>
        private static byte[] AddHead(HeadInfo headInfo)
        {
            byte[] headBuffer = new byte[44];
            headBuffer[0] = 0x02;
            headBuffer[1] = 0x00;
            headBuffer[2] = 0x00;
            headBuffer[3] = 0x00;

            // Seconds is narrowed to a 4-byte float to fill exactly bytes 4–7.
            byte[] timeBytes = BitConverter.GetBytes((float)headInfo.Seconds);
            Array.Copy(timeBytes, 0, headBuffer, 4, timeBytes.Length);

            byte[] hzBytes = new[] { (byte)0x00, (byte)0x00, (byte)0xF0, (byte)0x41 };
            Array.Copy(hzBytes, 0, headBuffer, 8, hzBytes.Length);

            byte[] droneNumberBytes = BitConverter.GetBytes(headInfo.DroneNumber);
            Array.Copy(droneNumberBytes, 0, headBuffer, 12, droneNumberBytes.Length);

            byte[] lightTime = new[] { (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x41 };
            Array.Copy(lightTime, 0, headBuffer, 16, lightTime.Length);
            // 活动范围
            // 活动范围 min x
            byte[] minXBytes = BitConverter.GetBytes((float)headInfo.MinX); // minx-x
            Array.Copy(minXBytes, 0, headBuffer, 20, minXBytes.Length);
            // 活动范围 max x
            byte[] maxXBytes = BitConverter.GetBytes((float)headInfo.MaxX); // maxx-x
            Array.Copy(maxXBytes, 0, headBuffer, 24, maxXBytes.Length);

            // 活动范围 min y
            byte[] minYBytes = BitConverter.GetBytes((float)headInfo.MinY); // miny-y
            Array.Copy(minYBytes, 0, headBuffer, 28, minYBytes.Length);
            // 活动范围 max y
            byte[] maxYBytes = BitConverter.GetBytes((float)headInfo.MaxY); // maxy-y
            Array.Copy(maxYBytes, 0, headBuffer, 32, maxYBytes.Length);

            // 活动范围 min z
            byte[] minZBytes = BitConverter.GetBytes((float)headInfo.MinZ); // minz-z
            Array.Copy(minZBytes, 0, headBuffer, 36, minZBytes.Length);
            // 活动范围 max z
            byte[] maxZBytes = BitConverter.GetBytes((float)headInfo.MaxZ); // maxz-z
            // The last float goes at byte 40, which is the value of m_DroneMaxCount. It fills
            // bytes 40–43, the end of the 44-byte buffer.
            Array.Copy(maxZBytes, 0, headBuffer, m_DroneMaxCount, maxZBytes.Length);

            return headBuffer;
        }

        /// <summary>
        /// Combines all drones into one frame count, duration and bounding box. Min Z comes only
        /// from the trimmed in-flight part of each drone's heights, while Max Z uses every frame.
        /// </summary>
        private static HeadInfo GetHeadInfo(List<ScratchDanceInfo> steps)
        {
            // -1 marks Min Z as unset, so the first drone's value is taken directly and the
            // minimum is tracked from there.
            HeadInfo headInfo = new HeadInfo
            {
                MinZ = -1
            };
            foreach (var stepInfo in steps)
            {
                // The longest drone decides DanceFrame. FillData later pads the shorter ones to
                // this length.
                headInfo.DanceFrame = Mathf.Max(headInfo.DanceFrame, stepInfo.m_XList.Count());
                double maxX = stepInfo.m_XList.Count == 0 ? 0 : stepInfo.m_XList.Max();
                double minX = stepInfo.m_XList.Count == 0 ? 0 : stepInfo.m_XList.Min();
                double maxY = stepInfo.m_YList.Count == 0 ? 0 : stepInfo.m_YList.Max();
                double minY = stepInfo.m_YList.Count == 0 ? 0 : stepInfo.m_YList.Min();
                List<double> effectiveZ = GetEffectiveZ(stepInfo.m_ZList);
                // The first 90 and last 90 in-flight heights are dropped, which skips the take-off
                // ramp and the end of the landing. When there are 180 or fewer heights, the value
                // 1 is used. Example: 500 entries gives the minimum of entries 90 to 409.
                double minZ = effectiveZ.Count > 180 ? effectiveZ.GetRange(90, effectiveZ.Count - 180).Min() : 1;
                if (headInfo.MinZ == -1)
                {
                    headInfo.MinZ = minZ;
                }
                double maxZ = stepInfo.m_ZList.Count == 0 ? 0 : stepInfo.m_ZList.Max();
                if (headInfo.MinX > minX)
                {
                    headInfo.MinX = minX;
                }

                if (headInfo.MaxX < maxX)
                {
                    headInfo.MaxX = maxX;
                }

                if (headInfo.MinY > minY)
                {
                    headInfo.MinY = minY;
                }

                if (headInfo.MaxY < maxY)
                {
                    headInfo.MaxY = maxY;
                }

                if (headInfo.MinZ > minZ)
                {
                    headInfo.MinZ = minZ;
                }

                if (headInfo.MaxZ < maxZ)
                {
                    headInfo.MaxZ = maxZ;
                }
            }

            // 30 frames per second, so 600 frames give 20 s.
            headInfo.Seconds = headInfo.DanceFrame / 30f;
            headInfo.DroneNumber = steps.Count;
            return headInfo;
        }

        /// <summary>
        /// Returns a leading 0, then the heights from index 1 onward. Zeros before the first
        /// nonzero height are skipped, and the list stops at the first zero after flight has begun,
        /// that is at the first landing. An empty input gives just [0].
        /// </summary>
        private static List<double> GetEffectiveZ(List<double> z)
        {
            List<double> effectiveZ = new List<double>();
            bool temp = false;
            effectiveZ.Add(0d);
            for (int i = 1; i < z.Count; i++)
            {
                // Exact comparison works here because Landing and FillData write a literal 0.
                if (z.Get(i) == 0)
                {
                    if (temp)
                        break;
                    continue;
                }

                temp = true;
                effectiveZ.Add(z.Get(i));
            }

            return effectiveZ;
        }

        /// <summary>
        /// Pads all eight lists until X reaches length. Padding frames stay at the last X, Y and
        /// yaw on the ground (Z = 0) with LEDs off. If the LED lists were shorter or longer than X
        /// beforehand, they stay that much shorter or longer after padding.
        /// </summary>
        public void FillData(int length)
        {
            while (m_XList.Count() < length)
            {
                m_XList.Add(LastX);
                m_YList.Add(LastY);
                m_ZList.Add(0);
                m_RList.Add(0);
                m_GList.Add(0);
                m_BList.Add(0);
                m_CtrList.Add(0);
                m_YawList.Add(LastYaw);
            }
        }
    }
}
