/*
 * Builds frame-by-frame flight scripts for drones and writes them out as JSON text or binary dance
 * files. A single-drone instance adds one entry per frame to the parallel lists x, y, z, ctr and
 * yaw through motion methods such as take_off, the move_ methods, a2b and landing. Each motion
 * method returns how many frames it added, and the matching WithLed method then takes that count
 * to fill r, g and b. A group instance instead fills eight per-drone dictionaries from formation
 * matrices loaded by file name. createDanceByJson turns target JSON into instances;
 * generatedAllStep and createDanceFile pad every drone to the longest script and serialise it,
 * with getHeadInfo giving the bounds and the duration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Manager;
using csmatio.io;
using csmatio.types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Modules.Communication
{
    public partial class DanceGeneratedUtils
    {
        /// <summary>
        /// Per-frame script for one drone. Every motion method here appends exactly one entry to
        /// each of x, y, z, ctr and yaw per frame, so those five lists stay the same length. r, g
        /// and b are appended separately by handle_led, which only keeps them aligned when it gets
        /// the same frame count.
        /// </summary>
        public List<double> x = new List<double>();
        public List<double> y = new List<double>();
        public List<double> z = new List<double>();
        /// <summary>
        /// Colour channels, one entry per frame. handle_led appends them, using the count a motion
        /// method returned; no motion method writes them directly.
        /// </summary>
        public List<int> r = new List<int>();
        public List<int> g = new List<int>();
        public List<int> b = new List<int>();
        /// <summary>
        /// Per-frame control code. Motion methods write 0, take_off writes 1 while 0 &lt; z &lt;
        /// 0.4, landing writes 4 in that same band, and the tumble methods write 0x10 to 0x40 on a
        /// single frame.
        /// </summary>
        public List<int> ctr = new List<int>();
        /// <summary>
        /// Heading in radians. The move_ methods reduce it into one turn to pick a direction, and
        /// createDanceFile converts it to hundredths of a degree.
        /// </summary>
        public List<double> yaw = new List<double>();

        //设置起飞初始位置
        private bool isSetPosition = false;

        /// <summary>
        /// Size of the per-drone LED counter arrays. handle_led clamps any larger index to 39, so
        /// drones past that point share the last slot's counters.
        /// </summary>
        private const int drone_max_cnt = 40;
        /// <summary>
        /// Start position used by LastX, LastY and LastZ while the lists are still empty.
        /// setInitPosition stores its inputs divided by 100, so an input of 150 becomes 1.5.
        /// </summary>
        private double initX; //init position
        private double initY;
        private double initZ;
        private double initYaw;

        /// <summary>
        /// Accumulated shift of the group formation. The all_ transition methods add xoffset and
        /// yoffset to every matrix point and build fixed heights from zoffset. The all_move methods
        /// grow or shrink these offsets, so later formations start from where the group has moved.
        /// </summary>
        public double xoffset;
        public double yoffset;
        public double zoffset;

        /// <summary>
        /// speed is distance per second and frequent is frames per second. Most per-frame distances
        /// are speed / frequent; with the defaults that is 1/30, and waitSec(2) adds 60 frames.
        /// </summary>
        private double speed = 1;
        private double frequent = 30;

        //stage must to use

        public Dictionary<int, List<double>> px8 = new Dictionary<int, List<double>>();
        /// <summary>
        /// Group-mode scripts keyed by drone index 0 to 7 and created on demand by init8Drones.
        /// Each all_ motion method appends one frame to every drone's px8, py8, pz8, ctr8 and yaw8
        /// list. handle_leds fills r8, g8 and b8 separately.
        /// </summary>
        public Dictionary<int, List<double>> pz8 = new Dictionary<int, List<double>>();
        public Dictionary<int, List<double>> py8 = new Dictionary<int, List<double>>();
        public Dictionary<int, List<int>> r8 = new Dictionary<int, List<int>>();
        public Dictionary<int, List<int>> g8 = new Dictionary<int, List<int>>();
        public Dictionary<int, List<int>> b8 = new Dictionary<int, List<int>>();
        public Dictionary<int, List<int>> ctr8 = new Dictionary<int, List<int>>();
        public Dictionary<int, List<double>> yaw8 = new Dictionary<int, List<double>>();

        /// <summary>
        /// Returns a folder under Unity's per-user persistent data directory. createDanceFile
        /// builds its own paths from Constants.DATA_PATH rather than from this property.
        /// </summary>
        public static string DefaultDanceStepsPath
        {
            get
            {
                return Application.persistentDataPath + "/detail/1/";
            }
        }
        /// <summary>
        /// Sets the flight box that the clamps and boundary checks use. Heights limit z; left and
        /// right limit x; back and front limit y.
        /// </summary>
        public void setDanceRange(float low_thr, float height_thr, float left_thr, float right_thr, float front_thr,
            float back_thr)
        {
            this.height_thr = height_thr;
            this.low_thr = low_thr;
            this.left_thr = left_thr;
            this.right_thr = right_thr;
            this.front_thr = front_thr;
            this.back_thr = back_thr;
        }

        /// <summary>
        /// Changes only the ceiling and leaves the other five bounds as they were.
        /// </summary>
        public void setDanceRange(float height_thr)
        {
            this.height_thr = height_thr;
        }

        //设置初始位置
        public void setInitPosition(double x, double y, double z)
        {
            // Only waitSec reads this flag. Until a position is set, waitSec adds no frames and
            // returns 0, and the tumble methods then add just their one flagged frame.
            isSetPosition = true;
            // Inputs are divided by 100 before they are stored, so they share scale with the x, y
            // and z values. createDanceFile multiplies by 100 again when it writes.
            initX = x / 100;
            initY = y / 100;
            initZ = z / 100;
        }

        /// <summary>
        /// Per-frame distance used by landing and the group moves. With speed 1 and frequent 30 it
        /// is 1/30 + 0.00001 ≈ 0.033343. setSpeed(2) doubles it to about 0.06668.
        /// </summary>
        private double step
        {
            get { return (1.0f * speed / frequent + 0.00001); }
        }

        /// <summary>
        /// Frame periods for the LED effects. Breathing ramps over 20 frames per half-cycle, and
        /// the colourful mode changes palette entry every 15 frames.
        /// </summary>
        private double led_thr15 = 15;
        private double led_thr20 = 20;

        /// <summary>
        /// Seven RGB triples. handle_led and handle_leds step through them in order and wrap from
        /// index 6 back to 0.
        /// </summary>
        private int[][] colors = new int[][]
        {
            new int[] {255, 140, 0},
            new int[] {255, 0, 0},
            new int[] {255, 255, 0},
            new int[] {0, 191, 255},
            new int[] {0, 255, 0},
            new int[] {153, 50, 204},
            new int[] {248, 248, 255}
        };

        /// <summary>
        /// Default flight box, in the same units as x, y and z. height_thr and low_thr bound z,
        /// left_thr and right_thr bound x, back_thr and front_thr bound y.
        /// </summary>
        private double height_thr = 30;
        private double low_thr = 1;
        private double left_thr = -32;
        private double right_thr = 32;
        private double front_thr = 32;
        private double back_thr = -32;

        /// <summary>
        /// Margin added to the candidate x and y before the single-drone move methods compare
        /// against the box bounds.
        /// </summary>
        private double xdist = 0.5;
        private double ydist = 0.5;

        /// <summary>
        /// Per-drone LED state kept between handle_led and handle_leds calls. It holds the
        /// breathing and colourful frame counters and the current palette index, so an effect
        /// continues across consecutive motion segments.
        /// </summary>
        private int[] led_freq_cnt_breathing = new int[drone_max_cnt];
        private int[] led_freq_cnt_colorful = new int[drone_max_cnt];
        private int[] color_list = new int[drone_max_cnt];
        private int[] colors_list = new int[drone_max_cnt];


        //上一步的坐标 x,y,z坐标位置 无人机朝向
        public double LastX()
        {
            // Falls back to initX on an empty script, so the first motion starts from the position
            // given to setInitPosition. LastY, LastZ and LastYaw work the same way with their own
            // start values.
            if (x.Count == 0)
            {
                return initX;
            }

            return x[x.Count - 1];
        }

        public double LastY()
        {
            if (y.Count == 0)
            {
                return initY;
            }

            return y[(int)y.Count - 1];
        }

        public double LastZ()
        {
            if (z.Count == 0)
            {
                return initZ;
            }

            return z[z.Count - 1];
        }

        public double LastYaw()
        {
            if (yaw.Count == 0)
            {
                return initYaw;
            }

            return yaw[yaw.Count - 1];
        }


        /// <summary>
        /// The json argument is not read; the call only appends the take-off sequence.
        /// </summary>
        public void startGenerateDance(string json)
        {
            take_off();
        }

        /// <summary>
        /// Appends one colour entry per loop pass. The loop runs while dist &gt; 0 and subtracts
        /// step_ each time, so dist 45 with step_ 1 gives 45 entries and dist 2.5 gives 3. A mode
        /// string other than "0" to "3" adds nothing.
        /// </summary>
        public void handle_led(int idx, double dist, double step_, int r, int g, int b, string mode_)
        {
            // Keeps idx inside the 40-slot counter arrays; for example, drone 55 uses slot 39.
            if (idx > drone_max_cnt - 1)
            {
                idx = drone_max_cnt - 1;
            }

            // Breathing mode. The flag is local and restarts at 0 on every call, but the frame
            // counter for the drone carries over.
            if ("0".Equals(mode_))
            {
                int flag = 0;
                // Each pass is one frame, matching the frame count the caller got from a motion
                // method.
                for (; dist > 0; dist -= step_)
                {
                    // After 20 frames the counter resets and the ramp direction flips, giving 20
                    // frames up, then 20 frames down.
                    if (led_freq_cnt_breathing[idx] == led_thr20)
                    {
                        led_freq_cnt_breathing[idx] = 0;
                        flag = flag ^ 1;
                    }


                    if (flag == 0)
                    {
                        // Ramp up. led_thr20 is a double, so the division is fractional: r = 200
                        // with counter 5 gives 200 * 0.25 = 50.
                        this.r.Add((int)(r * (led_freq_cnt_breathing[idx] / led_thr20)));
                        this.g.Add((int)(g * (led_freq_cnt_breathing[idx] / led_thr20)));
                        this.b.Add((int)(b * (led_freq_cnt_breathing[idx] / led_thr20)));
                    }
                    else
                    {
                        // Ramp down from full colour. With counter 5, r = 200 gives 200 * 15 / 20
                        // = 150.
                        this.r.Add((int)(r * ((led_thr20 - led_freq_cnt_breathing[idx]) / led_thr20)));
                        this.g.Add((int)(g * ((led_thr20 - led_freq_cnt_breathing[idx]) / led_thr20)));
                        this.b.Add((int)(b * ((led_thr20 - led_freq_cnt_breathing[idx]) / led_thr20)));
                    }

                    // The counter is stored per drone, so the next call picks up mid-ramp.
                    led_freq_cnt_breathing[idx]++;
                }
            }

            // Colourful mode ignores r, g and b and shows palette colours, moving to the next one
            // every 15 frames.
            if ("1".Equals(mode_))
            {
                for (; dist > 0; dist -= step_)
                {
                    // On reaching 15 the counter resets and the palette index advances; the index
                    // wraps from 7 back to 0 so the palette is reused in a loop.
                    if (led_freq_cnt_colorful[idx] == led_thr15)
                    {
                        led_freq_cnt_colorful[idx] = 0;
                        color_list[idx]++;
                        if (color_list[idx] == 7)
                        {
                            color_list[idx] = 0;
                        }
                    }

                    // The palette index is per drone and persists between calls, so each segment
                    // continues where the last one stopped.
                    this.r.Add(colors[color_list[idx]][0]);
                    this.g.Add(colors[color_list[idx]][1]);
                    this.b.Add(colors[color_list[idx]][2]);

                    led_freq_cnt_colorful[idx]++;
                }
            }

            // Steady mode: the given colour on every frame.
            if ("2".Equals(mode_))
            {
                for (; dist > 0; dist -= step_)
                {
                    this.r.Add(r);
                    this.g.Add(g);
                    this.b.Add(b);
                }
            }

            // Off mode: black on every frame.
            if ("3".Equals(mode_))
            {
                for (; dist > 0; dist -= step_)
                {
                    this.r.Add(0);
                    this.g.Add(0);
                    this.b.Add(0);
                }
            }
        }


        /// <summary>
        /// Appends exactly 45 frames. z rises from 0 in equal steps and the last frame is set to 1.
        /// x, y are held at their last values, or at the start position when the script is empty.
        /// </summary>
        public void take_off()
        {
            float max_z = 45; //起飞高度
            // About 0.02223 per frame. After 43 increments z is near 0.956, and the final frame
            // then sets z to 1.
            float f_speed = 1 / max_z + 0.00001f;

            // max_z is the number of frames here, not a height; takeOffWithLed uses the same 45 so
            // the colour lists line up with these frames.
            for (int i = 0; i < max_z; i++)
            {
                //起飞
                x.Add(LastX());
                // y is appended before z, so LastZ in the following branch still reads the
                // previous frame's height.
                y.Add(LastY());
                // The first frame always starts on the ground, whatever z held before.
                if (i == 0)
                {
                    z.Add(0);
                }
                else if (i < max_z - 1)
                {
                    // Each middle frame adds f_speed to the previous frame's z.
                    z.Add(f_speed + LastZ());
                }
                else
                {
                    // Forces the final height to exactly 1 rather than the accumulated sum.
                    z.Add(1);
                }

                // z for this frame has already been appended, so the test uses the new height.
                // Frames 1 to 17 (z up to about 0.378) get code 1; frame 18 reaches about 0.4002
                // and gets 0.
                if (LastZ() < 0.4f && LastZ() > 0)
                {
                    ctr.Add(1);
                }
                else
                {
                    ctr.Add(0);
                }

                // Take-off always resets the heading to 0.
                yaw.Add(0);
            }
        }

        /// <summary>
        /// Fills 45 colour entries to match the 45 frames take_off appends.
        /// </summary>
        public void takeOffWithLed(int idx, string mode_, int r, int g, int b)
        {
            //起飞
            int max_z = 45; //起飞高度
            handle_led(idx, max_z, 1, r, g, b, mode_);
        }

        /// <summary>
        /// Descends in two phases and returns the number of frames added, or 0 when the script is
        /// empty. Starting from z = 2.0, phase one takes 30 frames down to about 0.9997, and phase
        /// two takes about 45 more.
        /// </summary>
        public int landing()
        {
            int res = 0;
            if (z.Count == 0)
            {
                return res;
            }

            // Phase one descends by step (about 0.0333) per frame until z is 1 or lower. It can
            // end slightly below 1.
            while (z[z.Count - 1] > 1)
            {
                res++;
                z.Add(LastZ() - step);
                x.Add(LastX());
                y.Add(LastY());
                ctr.Add(0);
                yaw.Add(LastYaw());
            }

            // Phase two uses a smaller fixed step of about 0.0222. From z = 1 it takes 44 frames
            // to reach about 0.0218, then one more frame on the ground.
            float f_speed = 0.022232223f; //f_speed

            while (z[z.Count - 1] > 0)
            {
                res++;
                // While more than one step remains, z goes down by a full step.
                if (LastZ() > f_speed)
                {
                    z.Add(LastZ() - f_speed);
                    x.Add(LastX());
                    y.Add(LastY());
                    // Code 4 marks frames between 0 and 0.4 on the way down, which is about the
                    // last 17 frames before touchdown.
                    if (LastZ() < 0.4f && LastZ() > 0)
                    {
                        ctr.Add(4);
                    }
                    else
                    {
                        ctr.Add(0);
                    }


                    yaw.Add(LastYaw());
                }
                else
                {
                    // When less than one step remains, the drone drops straight to 0 on this
                    // frame, and this ends the loop.
                    x.Add(LastX());
                    y.Add(LastY());
                    z.Add(0);
                    ctr.Add(0);
                    yaw.Add(LastYaw());
                }
            }

            // Makes sure the last height is exactly 0.
            z[z.Count - 1] = 0;

            return res;
        }

        /// <summary>
        /// cnt should be the value landing returned, so that one colour entry is made per landing
        /// frame.
        /// </summary>
        public void landingWithLed(int idx, int cnt, string mode_, int r, int g, int b)
        {
            handle_led(idx, cnt, 1, r, g, b, mode_);
        }

        public void moveWithLed(int idx, double dist, string mode_, int r, int g, int b)
        {
            handle_led(idx, dist, 1, r, g, b, mode_);
        }

        /// <summary>
        /// Climbs by f_speed per frame, clamped to height_thr, and returns the frame count.
        /// move_up(0.1) gives 3 frames, the third adding only the 0.0333 that is left, so z rises
        /// by 0.1 in total.
        /// </summary>
        public int move_up(double dist)
        {
            // Same as step: about 0.033343 per frame at speed 1.
            double f_speed = 1.0 * speed / frequent + 0.00001f; //f_speed
            // Shortens the climb so it ends at the ceiling. At z 29.9 with ceiling 30, move_up(1)
            // becomes 0.1 and gives 3 frames. If the drone is already above the ceiling, dist
            // becomes negative and no frames are added.
            if (LastZ() + dist > height_thr)
            {
                dist = (float)height_thr - LastZ();
            }


            int res = 0;
            // One frame per pass, even on passes that clamp to the ceiling.
            while (dist > 0)
            {
                // A full step is taken only if it stays strictly below the ceiling.
                if (LastZ() + f_speed < height_thr)
                {
                    if (dist > f_speed)
                    {
                        z.Add(LastZ() + f_speed);
                        x.Add(LastX());
                        y.Add(LastY());
                        ctr.Add(0);
                        yaw.Add(LastYaw());
                    }
                    else
                    {
                        // The last, partial step uses only the distance that is left, so the total
                        // equals the requested climb.
                        z.Add(LastZ() + dist);
                        x.Add(LastX());
                        y.Add(LastY());
                        ctr.Add(0);
                        yaw.Add(LastYaw());
                    }
                }
                else
                {
                    // Near the ceiling the drone is pinned at height_thr, and the frame still
                    // counts.
                    z.Add((float)height_thr);
                    x.Add(LastX());
                    y.Add(LastY());
                    ctr.Add(0);
                    yaw.Add(LastYaw());
                }

                res++;
                // The step is cast to float before it is subtracted, so the remaining distance
                // moves in float-rounded amounts.
                dist -= (float)f_speed;
            }

            return res;
        }

        /// <summary>
        /// Mirrors move_up downwards, using low_thr as the floor. At z 1.5 with floor 1,
        /// move_down(2) is cut to 0.5 and gives 15 frames.
        /// </summary>
        public int move_down(double dist)
        {
            double f_speed = 1.0 * speed / frequent + 0.00001; //f_speed
            // Shortens the descent so it stops at low_thr; if the drone is already below the
            // floor, no frames are added.
            if (LastZ() - dist < low_thr)
            {
                dist = LastZ() - low_thr;
            }

            int res = 0;
            while (dist > 0)
            {
                // A full step is taken only if it stays strictly above the floor; otherwise the
                // frame pins z to low_thr.
                if (LastZ() - f_speed > low_thr)
                {
                    if (dist > f_speed)
                    {
                        z.Add(LastZ() - f_speed);
                        x.Add(LastX());
                        y.Add(LastY());
                        ctr.Add(0);
                        yaw.Add(LastYaw());
                    }
                    else
                    {
                        z.Add(LastZ() - dist);
                        x.Add(LastX());
                        y.Add(LastY());
                        ctr.Add(0);
                        yaw.Add(LastYaw());
                    }
                }
                else
                {
                    // Pins to the floor while the frame count keeps going.
                    z.Add((float)low_thr);
                    x.Add(LastX());
                    y.Add(LastY());
                    ctr.Add(0);
                    yaw.Add(LastYaw());
                }

                res++;
                dist -= (float)f_speed;
            }

            return res;
        }


        /// <summary>
        /// Moves sideways relative to the current heading and returns the frame count. The heading
        /// is reduced into one turn, and one of four quadrant branches picks the signs of the x and
        /// y steps. Each frame moves f_speed times |cos yaw| along x and f_speed times |sin yaw|
        /// along y.
        /// </summary>
        public int move_left(double dist)
        {
            double f_speed = 1.0 * speed / frequent + 0.00001;
            double current_angle = LastYaw();
            int res = 0;
            // This local variable hides the yaw field; that is why the loops append to this.yaw.
            double yaw = 0;
            // C# % keeps the sign of the dividend, so negative headings are reduced towards zero
            // first and then lifted by 2π. For example, -π/2 becomes -π/2 and then 3π/2.
            if (current_angle < 0)
            {
                yaw = current_angle % (-(Math.PI * 2));
            }
            else
            {
                yaw = current_angle % (Math.PI * 2);
            }

            // After this step yaw lies between 0 and 2π, so exactly one quadrant branch below
            // applies.
            if (yaw < 0)
            {
                yaw = yaw + Math.PI * 2;
            }

            // Headings 0 to π/2 move towards -x and +y. At yaw 0 each frame subtracts f_speed from
            // x and leaves y unchanged.
            if (yaw >= 0 && yaw <= Math.PI / 2)
            {
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    // The candidate position plus the xdist/ydist margin must stay inside left_thr
                    // and front_thr. Otherwise the frame holds position.
                    if ((x_ - f_speed * Math.Abs(Math.Cos(yaw)) + xdist) > left_thr
                        && (y_ + f_speed * Math.Abs(Math.Sin(yaw)) + ydist) < front_thr)
                    {
                        // Full step while more than one f_speed remains; the last frame moves only
                        // the remaining distance.
                        if (dist > f_speed)
                        {
                            x.Add(x_ - f_speed * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ + f_speed * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ - dist * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ + dist * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        // A blocked frame still counts and still uses up distance, so the frame
                        // count always matches the requested distance whatever the bounds.
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    // res counts every frame appended in this branch.
                    res++;
                    dist -= (float)f_speed;
                }
            }
            else if (yaw > Math.PI / 2 && yaw <= Math.PI)
            {
                // Headings above π/2 up to π move towards +x and +y. At yaw π each frame adds
                // f_speed to x.
                while (dist > 0)
                {
                    //上一步坐标
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    // Checks right_thr and front_thr, because this quadrant moves towards +x and
                    // +y.
                    if ((x_ + f_speed * Math.Abs(Math.Cos(yaw)) + xdist) < right_thr
                        && (y_ + f_speed * Math.Abs(Math.Sin(yaw)) + ydist) < front_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ + f_speed * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ + f_speed * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ + dist * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ + dist * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }
            else if (Math.PI < yaw && yaw <= Math.PI * 1.5)
            {
                // Headings above π up to 3π/2 move towards +x and -y, checked against right_thr
                // and back_thr.
                while (dist > 0)
                {
                    //上一步坐标
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    if ((x_ + f_speed * Math.Abs(Math.Cos(yaw)) + xdist) < right_thr
                        && (y_ - f_speed * Math.Abs(Math.Sin(yaw)) + ydist) > back_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ + f_speed * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ - f_speed * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ + dist * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ - dist * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }
            else if (Math.PI * 1.5 < yaw && yaw <= Math.PI * 2)
            {
                // Headings above 3π/2 up to 2π move towards -x and -y, checked against left_thr
                // and back_thr.
                while (dist > 0)
                {
                    //上一步坐标
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    if ((x_ - f_speed * Math.Abs(Math.Cos(yaw)) + xdist) > left_thr
                        && (y_ - f_speed * Math.Abs(Math.Sin(yaw)) + ydist) > back_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ - f_speed * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ - f_speed * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ - dist * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ - dist * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }

            return res;
        }

        /// <summary>
        /// Same structure as move_left with the step directions reversed per quadrant. At yaw 0
        /// each frame adds f_speed to x. Returns the number of frames appended.
        /// </summary>
        public int move_right(double dist)
        {
            double f_speed = 1.0 * speed / frequent + 0.00001; //f_speed
            double current_angle = LastYaw();
            double yaw;
            int res = 0;
            if (current_angle < 0)
            {
                // Same reduction of the heading into one turn as move_left.
                yaw = current_angle % (-(Math.PI * 2));
            }
            else
            {
                yaw = current_angle % (Math.PI * 2);
            }

            if (yaw < 0)
            {
                yaw = yaw + Math.PI * 2;
            }

            // Headings from 0 up to π/2 move towards +x and -y; at yaw 0 that is pure +x.
            if (yaw >= 0 && yaw < Math.PI / 2)
            {
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ + f_speed * Math.Abs(Math.Cos(yaw)) + xdist) < right_thr
                        && (y_ - f_speed * Math.Abs(Math.Sin(yaw)) + ydist) > back_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ + f_speed * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ - f_speed * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ + dist * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ - dist * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }
            else if (yaw > Math.PI / 2 && yaw <= Math.PI)
            {
                // Headings above π/2 up to π move towards -x and -y, checked against left_thr and
                // back_thr.
                while (dist > 0)
                {
                    //上一步坐标
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ - f_speed * Math.Abs(Math.Cos(yaw)) + xdist) > left_thr
                        && (y_ - f_speed * Math.Abs(Math.Sin(yaw)) + ydist) > back_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ - f_speed * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ - f_speed * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ - dist * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ - dist * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }
            else if (Math.PI < yaw && yaw <= Math.PI * 1.5)
            {
                // Headings above π up to 3π/2 move towards -x and +y, checked against left_thr and
                // front_thr.
                while (dist > 0)
                {
                    //上一步坐标
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ - f_speed * Math.Abs(Math.Cos(yaw)) + xdist) > left_thr
                        && (y_ + f_speed * Math.Abs(Math.Sin(yaw)) + ydist) < front_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ - f_speed * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ + f_speed * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ - dist * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ + dist * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }
            else if (Math.PI * 1.5 < yaw && yaw <= Math.PI * 2)
            {
                // Headings above 3π/2 up to 2π move towards +x and +y, checked against right_thr
                // and front_thr.
                while (dist > 0)
                {
                    //上一步坐标
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ + f_speed * Math.Abs(Math.Cos(yaw)) + xdist) < right_thr
                        && (y_ + f_speed * Math.Abs(Math.Sin(yaw)) + ydist) < front_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ + f_speed * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ + f_speed * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ + dist * Math.Abs(Math.Cos(yaw)));
                            y.Add(y_ + dist * Math.Abs(Math.Sin(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }

            return res;
        }

        /// <summary>
        /// Moves forward relative to the heading, with sin and cos swapped compared with the
        /// sideways moves. Each frame moves f_speed times |sin yaw| along x and f_speed times |cos
        /// yaw| along y. At yaw 0 each frame adds f_speed to y. Returns the frame count.
        /// </summary>
        public int move_front(double dist)
        {
            double current_angle = LastYaw();
            double f_speed = 1.0 * speed / frequent + 0.00001; //f_speed
            double yaw;
            int res = 0;
            if (current_angle < 0)
            {
                yaw = current_angle % (-(Math.PI * 2));
            }
            else
            {
                yaw = current_angle % (Math.PI * 2);
            }

            if (yaw < 0)
            {
                yaw = yaw + Math.PI * 2;
            }

            // Headings from 0 up to π/2 move towards +x and +y.
            if (yaw >= 0 && yaw < Math.PI / 2)
            {
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ + f_speed * Math.Abs(Math.Sin(yaw)) + xdist) < right_thr
                        && (y_ + f_speed * Math.Abs(Math.Cos(yaw)) + ydist) < front_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ + f_speed * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ + f_speed * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ + dist * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ + dist * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }
            else if (yaw > Math.PI / 2 && yaw <= Math.PI)
            {
                // Headings above π/2 up to π move towards +x and -y; at yaw π that is pure -y.
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ + f_speed * Math.Abs(Math.Sin(yaw)) + xdist) < right_thr
                        && (y_ - f_speed * Math.Abs(Math.Cos(yaw)) + ydist) > back_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ + f_speed * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ - f_speed * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ + dist * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ - dist * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }
            else if (Math.PI < yaw && yaw <= Math.PI * 1.5)
            {
                // Headings above π up to 3π/2 move towards -x and -y, checked against left_thr and
                // back_thr.
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ - f_speed * Math.Abs(Math.Sin(yaw)) + xdist) > left_thr
                        && (y_ - f_speed * Math.Abs(Math.Cos(yaw)) + ydist) > back_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ - f_speed * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ - f_speed * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ - dist * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ - dist * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }
            else if (Math.PI * 1.5 < yaw && yaw <= Math.PI * 2)
            {
                // Headings above 3π/2 up to 2π move towards -x and +y, checked against left_thr
                // and front_thr.
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ - f_speed * Math.Abs(Math.Sin(yaw)) + xdist) > left_thr
                        && (y_ + f_speed * Math.Abs(Math.Cos(yaw)) + ydist) < front_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ - f_speed * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ + f_speed * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ - dist * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ + dist * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    dist -= (float)f_speed;
                    res++;
                }
            }

            return res;
        }

        /// <summary>
        /// Opposite of move_front for each quadrant; at yaw 0 each frame subtracts f_speed from y.
        /// Blocked frames still count, as in the other moves.
        /// </summary>
        public int move_back(double dist)
        {
            double current_angle = LastYaw();
            double f_speed = 1.0 * speed / frequent + 0.00001; //f_speed
            double yaw;
            int res = 0;
            if (current_angle < 0)
            {
                yaw = current_angle % (-(Math.PI * 2));
            }
            else
            {
                yaw = current_angle % (Math.PI * 2);
            }

            if (yaw < 0)
            {
                yaw = yaw + Math.PI * 2;
            }

            // Headings from 0 up to π/2 move towards -x and -y, checked against left_thr and
            // back_thr.
            if (yaw >= 0 && yaw < Math.PI / 2)
            {
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ - f_speed * Math.Abs(Math.Sin(yaw)) + xdist) > left_thr
                        && (y_ - f_speed * Math.Abs(Math.Cos(yaw)) + ydist) > back_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ - f_speed * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ - f_speed * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ - dist * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ - dist * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    res++;
                    dist -= (float)f_speed;
                }
            }
            else if (yaw > Math.PI / 2 && yaw <= Math.PI)
            {
                // Headings above π/2 up to π move towards -x and +y, checked against left_thr and
                // front_thr.
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ - f_speed * Math.Abs(Math.Sin(yaw)) + xdist) > left_thr
                        && (y_ + f_speed * Math.Abs(Math.Cos(yaw)) + ydist) < front_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ - f_speed * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ + f_speed * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ - dist * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ + dist * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    res++;
                    dist -= (float)f_speed;
                }
            }
            else if (Math.PI < yaw && yaw <= Math.PI * 1.5)
            {
                // Headings above π up to 3π/2 move towards +x and +y, checked against right_thr
                // and front_thr.
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ + f_speed * Math.Abs(Math.Sin(yaw)) + xdist) < right_thr
                        && (y_ + f_speed * Math.Abs(Math.Cos(yaw)) + ydist) < front_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ + f_speed * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ + f_speed * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ + dist * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ + dist * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    res++;
                    dist -= (float)f_speed;
                }
            }
            else if (Math.PI * 1.5 < yaw && yaw <= Math.PI * 2)
            {
                // Headings above 3π/2 up to 2π move towards +x and -y, checked against right_thr
                // and back_thr.
                while (dist > 0)
                {
                    double ctr_ = LastZ();
                    double x_ = LastX();
                    double y_ = LastY();
                    current_angle = LastYaw();
                    //判断区域
                    if ((x_ + f_speed * Math.Abs(Math.Sin(yaw)) + xdist) < right_thr
                        && (y_ - f_speed * Math.Abs(Math.Cos(yaw)) + ydist) > back_thr)
                    {
                        if (dist > f_speed)
                        {
                            x.Add(x_ + f_speed * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ - f_speed * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                        else
                        {
                            x.Add(x_ + dist * Math.Abs(Math.Sin(yaw)));
                            y.Add(y_ - dist * Math.Abs(Math.Cos(yaw)));
                            z.Add(ctr_);
                            ctr.Add(0);
                            this.yaw.Add(current_angle);
                        }
                    }
                    else
                    {
                        x.Add(x_);
                        y.Add(y_);
                        z.Add(ctr_);
                        ctr.Add(0);
                        this.yaw.Add(current_angle);
                    }

                    res++;
                    dist -= (float)f_speed;
                }
            }

            return res;
        }


        //等待
        public int waitSec(int sec)
        {
            // Without an initial position nothing is appended and 0 is returned. Callers that pass
            // this count on to an LED method then add no colours either.
            if (!isSetPosition)
            {
                return 0;
            }

            // sec is whole seconds, so waitSec(3) adds 90 frames at 30 frames per second.
            int wait_step = (int)(sec * frequent);
            for (int i = 0; i < wait_step; i++)
            {
                x.Add(LastX());
                y.Add(LastY());
                z.Add(LastZ());
                ctr.Add(0);
                yaw.Add(LastYaw());
            }

            return wait_step;
        }

        //等待 with led
        public void waitSecWithLed(int idx, double cnt, string mod_, int r, int g, int b)
        {
            // cnt should be the value waitSec returned.
            handle_led(idx, cnt, 1, r, g, b, mod_);
        }


        //跳跃
        public int jump(double dist)
        {
            // Only hops from 0.2 to 2 are accepted; anything else adds no frames and returns 0.
            // This range check runs before the ceiling clamp.
            if (dist < 0.2 || dist > 2)
            {
                return 0;
            }

            // Keeps the raised height from passing the ceiling.
            if (LastZ() + dist >= height_thr)
            {
                dist = (float)height_thr - LastZ(); //防止无人机飞出表演范围
            }

            int res = 0;

            // This local value hides the speed field: the hop is held for one frame per 0.01 of
            // distance, whatever setSpeed has set.
            double speed = 0.01;
            // Hops of 0.25 or less are raised to a height change of exactly 0.25: for 0.22 this
            // gives 0.22 + (0.05 - 0.02) = 0.25. Larger hops use dist as it is.
            double backdist = dist > 0.25 ? dist : dist + (0.05 - (dist - 0.2));
            double newZ = LastZ() + backdist;

            // Every frame in this phase sits at the raised height with no ramp. A 0.5 hop from z
            // 1.0 holds about 50 frames at 1.5.
            while (dist > 0)
            {
                x.Add(LastX());
                y.Add(LastY());
                z.Add(newZ);
                ctr.Add(0);
                yaw.Add(LastYaw());
                dist -= speed;
                res++;
                Debug.Log(string.Format("jump:{0}/{1}/{2}", LastX(), LastY(), LastZ()));
            }

            // The lowered height is taken from the raised one, so the drone returns to its
            // starting height.
            newZ = LastZ() - backdist;
            // The descent phase repeats the same number of frames as the rise.
            for (int i = 0; i < res; i++)
            {
                x.Add(LastX());
                y.Add(LastY());
                z.Add(newZ);
                ctr.Add(0);
                yaw.Add(LastYaw());
                Debug.Log(string.Format("jump:{0}/{1}/{2}", LastX(), LastY(), LastZ()));
            }

            // Rise and descent have equal length, so the total frame count is twice res.
            return res * 2;
        }

        public void jumpWithLed(int idx, double dist, string mode_, int r, int g, int b)
        {
            // dist should be the frame count jump returned, not the hop height.
            handle_led(idx, dist, 1, r, g, b, mode_);
        }


        //a2b
        public int a2b(double x, double y, double z)
        {
            // Flies in a straight line to a target, clamped to at most 5 away in x and y and to
            // the height limits. Each frame moves the unit direction times f_speed. The returned
            // count includes a final partial frame when the distance does not divide evenly.
            double f_speed = 1.0 * speed / frequent + 0.00001; //f_speed
            double end_z = LastZ();
            double end_x = LastX();
            double end_y = LastY();
            double end_yaw = LastYaw();

            // Limits the x leg: from x 0, a target of 8 becomes 5. y is limited the same way; z is
            // clamped to the flight box instead.
            if ((x - end_x) > 5)
            {
                x = end_x + 5;
            }
            else if ((x - end_x) < -5)
            {
                x = end_x - 5;
            }

            if ((y - end_y) > 5)
            {
                y = end_y + 5;
            }
            else if ((y - end_y) < -5)
            {
                y = end_y - 5;
            }

            if (z > height_thr)
            {
                z = height_thr;
            }
            else if (z < low_thr)
            {
                z = low_thr;
            }

            // Straight-line distance to the clamped target. When the target equals the current
            // point it is 0, no frames are added, and 0 is returned.
            double mo = Math.Sqrt(Math.Pow((x - end_x), 2) + Math.Pow((y - end_y), 2) + Math.Pow((z - end_z), 2));
            if (mo == 0)
            {
                return 0;
            }

            // Number of whole frames at the current speed. A 0.5 move at speed 1 gives 15; a 5
            // move, such as to (3, 4), gives 150.
            int steps = (int)(mo / speed * frequent + 0.00001);
            // Fractional frame left over. For a distance of 0.51 it is 15.3 - 15 = 0.3, which adds
            // a sixteenth frame of 0.3 times a step.
            double yushu = mo / speed * frequent - (int)(mo / speed * frequent);


            // Per-frame movement on each axis. Every component also gets +0.00001, so moving 0.5
            // along x gives 0.033353 per frame.
            double new_x = (x - end_x) / mo * f_speed + 0.00001;
            double new_y = (y - end_y) / mo * f_speed + 0.00001;
            double new_z = (z - end_z) / mo * f_speed + 0.00001;
            // Each frame adds the fixed step to the previous point instead of interpolating
            // between start and end.
            for (int i = 0; i < steps; i++)
            {
                end_z = LastZ();
                end_x = LastX();
                end_y = LastY();
                end_yaw = LastYaw();
                this.x.Add(end_x + new_x);
                this.y.Add(end_y + new_y);
                this.z.Add(end_z + new_z);
                ctr.Add(0);
                yaw.Add(end_yaw);
                Debug.Log(string.Format("a2b:{0}/{1}/{2}", LastX(), LastY(), LastZ()));
            }

            // Adds the leftover fraction of a step and counts it in the result.
            if (yushu > 0)
            {
                end_z = LastZ();
                end_x = LastX();
                end_y = LastY();
                end_yaw = LastYaw();
                this.x.Add(end_x + new_x * yushu);
                this.y.Add(end_y + new_y * yushu);
                this.z.Add(end_z + new_z * yushu);
                ctr.Add(0);
                yaw.Add(end_yaw);
                Debug.Log(string.Format("a2b:{0}/{1}/{2}", LastX(), LastY(), LastZ()));
                return steps + 1;
            }
            else
            {
                return steps;
            }
        }

        public void a2bWithLed(int idx, double steps, string mode_, int r, int g, int b)
        {
            // steps should be the value a2b returned.
            handle_led(idx, steps, 1, r, g, b, mode_);
        }


        //围绕自己
        public int encircle(double r, double direc)
        {
            // Flies one full circle that starts and ends at the current point, in the horizontal
            // plane at the current height. It returns the frame count.
            double C = 2 * Math.PI * r;
            double f_speed = r / 3.0;
            // The speed is r/3, so the radius cancels out: 2πr / (r/3) * 30 = 565.49, which rounds
            // up to 566 frames for any positive r. This local variable hides the step property.
            double step = Math.Ceiling(C / f_speed * frequent + 0.00001);
            // Angle covered per frame, so that 566 frames add up to exactly 2π.
            double f_yaw = 2 * Math.PI / step;

            double circle_point_x;
            double circle_point_y;

            // With direc 0 the centre is r to the +x side. Starting from (0,0) with r 1, the path
            // passes (1,1) a quarter of the way round and (2,0) halfway.
            if (direc == 0)
            {
                circle_point_x = (LastX() + r);
                circle_point_y = LastY();
                for (int i = 0; i < step; i++)
                {
                    // The 3π/2 phase puts angle zero at the current point: sin gives -1 and cos
                    // gives 0, so the point is the centre minus r in x.
                    double new_x = circle_point_x + r * Math.Sin(3 * Math.PI / 2 + (i + 1) * f_yaw);
                    double new_y = circle_point_y + r * Math.Cos(3 * Math.PI / 2 + (i + 1) * f_yaw);
                    x.Add(new_x);
                    y.Add(new_y);
                    z.Add(LastZ());
                    ctr.Add(0);
                    double current_yaw = LastYaw();
                    yaw.Add(current_yaw);
                }
            }
            else
            {
                // Any other direc puts the centre on the -x side, with the angle swept the other
                // way and the offsets subtracted, so the path still starts at the current point.
                circle_point_x = (LastX() - r);
                circle_point_y = LastY();
                for (int i = 0; i < step; i++)
                {
                    double new_x = circle_point_x - r * Math.Sin(3 * Math.PI / 2 - (i + 1) * f_yaw);
                    double new_y = circle_point_y - r * Math.Cos(3 * Math.PI / 2 - (i + 1) * f_yaw);
                    x.Add(new_x);
                    y.Add(new_y);
                    z.Add(LastZ());
                    ctr.Add(0);
                    double current_yaw = LastYaw();
                    yaw.Add(current_yaw);
                }
            }

            // Same count that encircleWithLed needs for its colour entries.
            return (int)step;
        }

        public void encircleWithLed(int idx, double dist, string mode_, int r, int g, int b)
        {
            handle_led(idx, dist, 1, r, g, b, mode_);
        }


        //飞行曲线
        public int flycurve(double x, double y, double z, double direc)
        {
            // Flies a half-circle whose diameter runs from the current point to the target in x
            // and y, while z changes linearly to the target height. The last frame snaps to the
            // exact target. It returns the frame count.
            double x_ = (x + LastX()) / 2;
            double y_ = (y + LastY()) / 2;
            double r = Math.Sqrt(Math.Pow((x - LastX()), 2) + Math.Pow((y - LastY()), 2)) / 2;
            // Radius is half the horizontal distance, capped at 2.5.
            if (r > 2.5)
            {
                r = 2.5;
            }

            double C = Math.PI * r;
            // Slope angle of the chord, folded to 0 to π/2 by Abs. The tu and nixu flags below
            // choose the quadrant that gets restored.
            double ang = Math.Abs(Math.Atan((y - LastY()) / (x - LastX())));
            // Half-circle length divided by speed, in frames. From (0,0) to (2,0) the radius is 1
            // and π * 30 = 94.25, which rounds up to 95 frames.
            double step = Math.Ceiling(C / speed * frequent + 0.00001);
            double f_yaw = Math.PI / step;
            // Equal height change per frame, so z reaches the target over the step frames; the
            // last frame sets it exactly.
            double f_z = (z - LastZ()) / step;

            //判断凸凹性
            double tu;
            // tu records whether the target lies towards +y. It picks the sign of ang in the start
            // angle.
            if (y > LastY())
            {
                tu = 1;
            }
            else
            {
                tu = 0;
            }

            //判断应该顺时针还是逆时针
            double nixu;
            // nixu records whether the target lies towards +x. It picks which base phase (3π/2 or
            // π/2) puts angle zero at the current point.
            if (x > LastX())
            {
                nixu = 1;
            }
            else
            {
                nixu = 0;
            }

            // Eight branches below: nixu by direc by tu. Each sets a start angle and a sweep
            // direction.
            for (int i = 0; i < step; i++)
            {
                if (nixu == 1)
                {
                    if (direc == 0)
                    {
                        if (tu == 1)
                        {
                            // The final frame of every branch places the drone exactly on the
                            // target, whatever the arc computed.
                            if (i == step - 1)
                            {
                                this.x.Add(x);
                                this.y.Add(y);
                                this.z.Add(z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                            else
                            {
                                // 3π/2 - ang makes sin and cos point from the centre back to the
                                // current point, and sweeping π ends on the target. In the (0,0)
                                // to (2,0) example with direc 0, the path bulges towards +y
                                // through about (1,1).
                                double jiao = 3 * Math.PI / 2 - ang + (i + 1) * f_yaw;
                                double new_x = x_ + r * Math.Sin(jiao);
                                double new_y = y_ + r * Math.Cos(jiao);
                                this.x.Add(new_x);
                                this.y.Add(new_y);
                                this.z.Add(LastZ() + f_z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                        }
                        else
                        {
                            if (i == step - 1)
                            {
                                this.x.Add(x);
                                this.y.Add(y);
                                this.z.Add(z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                            else
                            {
                                double jiao = 3 * Math.PI / 2 + ang + (i + 1) * f_yaw;
                                double new_x = x_ + r * Math.Sin(jiao);
                                double new_y = y_ + r * Math.Cos(jiao);
                                this.x.Add(new_x);
                                this.y.Add(new_y);
                                this.z.Add(LastZ() + f_z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                        }
                    }
                    else
                    {
                        // Any nonzero direc sweeps the angle the other way, which puts the arc on
                        // the opposite side of the chord.
                        if (tu == 1)
                        {
                            if (i == step - 1)
                            {
                                this.x.Add(x);
                                this.y.Add(y);
                                this.z.Add(z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                            else
                            {
                                double jiao = 3 * Math.PI / 2 - ang - (i + 1) * f_yaw;
                                double new_x = x_ + r * Math.Sin(jiao);
                                double new_y = y_ + r * Math.Cos(jiao);
                                this.x.Add(new_x);
                                this.y.Add(new_y);
                                this.z.Add(LastZ() + f_z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                        }
                        else
                        {
                            if (i == step - 1)
                            {
                                this.x.Add(x);
                                this.y.Add(y);
                                this.z.Add(z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                            else
                            {
                                double jiao = 3 * Math.PI / 2 + ang - (i + 1) * f_yaw;
                                double new_x = x_ + r * Math.Sin(jiao);
                                double new_y = y_ + r * Math.Cos(jiao);
                                this.x.Add(new_x);
                                this.y.Add(new_y);
                                this.z.Add(LastZ() + f_z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                        }
                    }
                }
                else
                {
                    // Target on the -x side: the base phase π/2 puts angle zero at the current
                    // point.
                    if (direc == 0)
                    {
                        if (tu == 1)
                        {
                            if (i == step - 1)
                            {
                                this.x.Add(x);
                                this.y.Add(y);
                                this.z.Add(z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                            else
                            {
                                this.x.Add(x_ + r * Math.Sin(Math.PI / 2 + ang + (i + 1) * f_yaw));
                                this.y.Add(y_ + r * Math.Cos(Math.PI / 2 + ang + (i + 1) * f_yaw));
                                this.z.Add(LastZ() + f_z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                        }
                        else
                        {
                            if (i == step - 1)
                            {
                                this.x.Add(x);
                                this.y.Add(y);
                                this.z.Add(z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                            else
                            {
                                double jiao = Math.PI / 2 - ang + (i + 1) * f_yaw;
                                double new_x = x_ + r * Math.Sin(jiao);
                                double new_y = y_ + r * Math.Cos(jiao);
                                this.x.Add(new_x);
                                this.y.Add(new_y);
                                this.z.Add(LastZ() + f_z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                        }
                    }
                    else
                    {
                        if (tu == 1)
                        {
                            if (i == step - 1)
                            {
                                this.x.Add(x);
                                this.y.Add(y);
                                this.z.Add(z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                            else
                            {
                                double jiao = Math.PI / 2 + ang - (i + 1) * f_yaw;
                                double new_x = x_ + r * Math.Sin(jiao);
                                double new_y = y_ + r * Math.Cos(jiao);
                                this.x.Add(new_x);
                                this.y.Add(new_y);
                                this.z.Add(LastZ() + f_z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                        }
                        else
                        {
                            if (i == step - 1)
                            {
                                this.x.Add(x);
                                this.y.Add(y);
                                this.z.Add(z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                            else
                            {
                                this.x.Add(x_ + r * Math.Sin(Math.PI / 2 - ang - (i + 1) * f_yaw));
                                this.y.Add(y_ + r * Math.Cos(Math.PI / 2 - ang - (i + 1) * f_yaw));
                                this.z.Add(LastZ() + f_z);
                                ctr.Add(0);
                                yaw.Add(LastYaw());
                            }
                        }
                    }
                }
            }

            // Frame count for flycurvewithled.
            return (int)step;
        }

        public void flycurvewithled(int idx, double steps, string mode, int r, int g, int b)
        {
            handle_led(idx, steps, 1, r, g, b, mode);
        }


        //前后翻滚5
        public void front_tumble()
        {
            // Adds one frame with a tumble code, holding position, then a 3-second hover through
            // waitSec. Without an initial position the hover adds nothing.
            ctr.Add(0x10);
            x.Add(LastX());
            y.Add(LastY());
            z.Add(LastZ());
            yaw.Add(LastYaw());
            // The hover frames that follow carry code 0, so only the first frame holds the tumble
            // code.
            waitSec(3);
            //wait 3 sec
        }

        public void back_tumble()
        {
            // Same layout as front_tumble with code 0x20.
            ctr.Add(0x20);
            x.Add(LastX());
            y.Add(LastY());
            z.Add(LastZ());
            yaw.Add(LastYaw());
            waitSec(3);
        }


        //左右翻滚5
        public void left_tumble()
        {
            // Same layout with code 0x30.
            ctr.Add(0x30);
            x.Add(LastX());
            y.Add(LastY());
            z.Add(LastZ());
            yaw.Add(LastYaw());
            waitSec(3);
        }

        public void right_tumble()
        {
            // Same layout with code 0x40.
            ctr.Add(0x40);
            x.Add(LastX());
            y.Add(LastY());
            z.Add(LastZ());
            yaw.Add(LastYaw());
            waitSec(3);
        }

        public void tumbleWithLed(int idx, string mode_, int r, int g, int b)
        {
            // 3 * 30 + 1 = 91 colour entries. That matches the one flagged frame plus the 90 hover
            // frames waitSec(3) adds when an initial position is set.
            double len = 3 * frequent + 1;
            handle_led(idx, len, 1, r, g, b, mode_);
        }


        /// <summary>
        /// Turns in steps of one degree, with x, y and z held. theta is in degrees and gives one
        /// frame per degree: 90 gives 90 frames that move the heading from 0 to about -π/2.
        /// </summary>
        public int turnLeft(double theta)
        {
            float direc_step = 1f;
            double step = Math.Round(theta / direc_step); //转动路程
            // One degree in radians, about 0.017453.
            double cur = 2 * Math.PI * direc_step / 360.0;

            for (int i = 0; i < step; i++)
            {
                // At or below -π the heading is first lifted by 2π before it is decreased, so it
                // stays near the -π to π range.
                if (LastYaw() <= -Math.PI)
                {
                    double lastyaw_ = LastYaw();
                    lastyaw_ += 2 * Math.PI;
                    yaw.Add((lastyaw_ - cur));
                }
                else
                {
                    yaw.Add((LastYaw() - cur));
                }

                x.Add(LastX());
                y.Add(LastY());
                z.Add(LastZ());
                ctr.Add(0);
            }

            return (int)step;
        }

        /// <summary>
        /// Like turnLeft, but each frame adds one degree to the heading. The 2π wrap is applied
        /// when the last heading is at or above -π.
        /// </summary>
        public int turnRight(double theta)
        {
            float direc_step = 1f;
            double step = Math.Round(theta / direc_step); //转动路程
            double cur = 2 * Math.PI * direc_step / 360.0;
            for (int i = 0; i < step; i++)
            {
                if (LastYaw() >= -Math.PI)
                {
                    double lastyaw_ = LastYaw();
                    lastyaw_ -= 2 * Math.PI;
                    yaw.Add((lastyaw_ + cur));
                }
                else
                {
                    yaw.Add((LastYaw() + cur));
                }

                x.Add(LastX());
                y.Add(LastY());
                z.Add(LastZ());
                ctr.Add(0);
            }

            return (int)step;
        }

        public void turnWithLed(int idx, double steps, string mode_, int r, int g, int b)
        {
            handle_led(idx, steps, 1, r, g, b, mode_);
        }


        //自转
        public int selfRotate(int num, double direc)
        {
            // Full turns with x, y and z held: num 2 gives 720 frames. direc 0 turns right and any
            // other value turns left. Returns the frame count.
            int step;
            if (direc == 0)
            {
                step = turnRight(num * 360);
            }
            else
            {
                step = turnLeft(num * 360);
            }

            return step;
        }



        /// <summary>
        /// Parses a script JSON into one instance per drone. ADVENTURE scripts make one instance
        /// per non-stage target, in drone-number order. Any other pattern expands each stage target
        /// into eight instances. Returns null when the checks fail or an exception is thrown.
        /// </summary>
        public static List<DanceGeneratedUtils> createDanceByJson(string data, bool isSkill = false)
        {
            try
            {
                // The cast throws if the root is not a JSON object; the catch below turns that
                // into null.
                JObject jsonObject = (JObject)JToken.Parse(data);
                JArray arrayObject = jsonObject.optJArray("targets");
                string pattern = jsonObject.optJObject("meta").optString("pattern");
                List<DanceGeneratedUtils> res = null;
                if ("ADVENTURE".Equals(pattern))
                {
                    // Solo-script checks. Generation goes on only when errorDroneResult is 1 and
                    // the longest drone stays within 18000 frames.
                    ResultCondition resultCondition = DealScratchJsonUtils.Instance.checkCreateConditions(arrayObject);
                    Debug.Log("conditions==" + resultCondition.ToString());
                    if (resultCondition.errorDroneResult != 1)
                    {
                        return null;
                    }

                    // 6000 * 3 is 18000, the same cap the group branch uses.
                    if (resultCondition.maxDroneFrame > 6000 * 3)
                    {
                        return null;
                    }

                    res = new List<DanceGeneratedUtils>();

                    // Sorting drops anything not named "UAV n" and orders the rest by n. If
                    // sorting fails, the unsorted array is kept.
                    if (arrayObject.Length() > 0)
                    {
                        arrayObject = jsonArraySort(arrayObject);
                    }


                    // idx counts only the drones actually generated, so it is the position within
                    // the sorted non-stage targets.
                    int idx = 0;
                    for (int i = 0; i < arrayObject.Length(); i++)
                    {
                        JObject itemObject = arrayObject.optJObject(i);
                        // Stage targets are skipped here; only drone targets make scripts.
                        if (!itemObject.optBoolean("isStage"))
                        {
                            DanceGeneratedUtils tmp = DealScratchJsonUtils.Instance.generateDance(itemObject, idx, isSkill);
                            idx++;
                            res.Add(tmp);
                        }
                    }
                }
                else
                {
                    // Group scripts use the group checks with the same two rejection rules.
                    ResultCondition resultCondition =
                        DealScratchJsonUtils.Instance.checkGroupCreateConditions(arrayObject);
                    Debug.Log("conditions==" + resultCondition.ToString());
                    if (resultCondition.errorDroneResult != 1)
                    {
                        return null;
                    }

                    if (resultCondition.maxDroneFrame > 18000)
                    {
                        return null;
                    }

                    res = new List<DanceGeneratedUtils>();
                    for (int i = 0; i < arrayObject.Length(); i++)
                    {
                        JObject itemObject = arrayObject.optJObject(i);
                        if (itemObject.optBoolean("isStage"))
                        {
                            // One stage target fills all eight per-drone dictionaries of a single
                            // instance. The loop below copies each drone's lists into its own
                            // plain instance.
                            DanceGeneratedUtils temp =
                                DealScratchJsonUtils.Instance.genrateAllDance(itemObject);
                            // Fixed eight drones per stage target; two stage targets would give
                            // sixteen instances.
                            for (int jj = 0; jj < 8; jj++)
                            {
                                DanceGeneratedUtils danceTempUtils = new DanceGeneratedUtils();
                                danceTempUtils.x.AddRange(temp.px8.get(jj));
                                danceTempUtils.y.AddRange(temp.py8.get(jj));
                                danceTempUtils.z.AddRange(temp.pz8.get(jj));
                                danceTempUtils.r.AddRange(temp.r8.get(jj));
                                danceTempUtils.g.AddRange(temp.g8.get(jj));
                                danceTempUtils.b.AddRange(temp.b8.get(jj));
                                danceTempUtils.ctr.AddRange(temp.ctr8.get(jj));
                                danceTempUtils.yaw.AddRange(temp.yaw8.get(jj));
                                res.Add(danceTempUtils);
                            }
                        }
                    }
                }

                return res;
            }
            catch (System.Exception e)
            {
                // Exceptions are logged, and the caller gets null, the same result as failing a
                // check.
                Debug.Log(e.Message);
                Debug.Log(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Follows the same checks as createDanceByJson without building scripts and returns the
        /// drone count. When a check fails or parsing throws it returns 1. For ADVENTURE it also
        /// queues one start coordinate per drone, in sorted order.
        /// </summary>
        public static int GetDanceCount(string data, out Queue<Vector3> coordinates)
        {
            // Set before the try, so the out value is an empty queue even on failure.
            coordinates = new Queue<Vector3>();
            try
            {
                JObject jsonObject = (JObject)JToken.Parse(data);
                JArray arrayObject = jsonObject.optJArray("targets");
                string pattern = jsonObject.optJObject("meta").optString("pattern");
                var count = 0;
                if ("ADVENTURE".Equals(pattern))
                {
                    ResultCondition resultCondition = DealScratchJsonUtils.Instance.checkCreateConditions(arrayObject);
                    Debug.Log("conditions==" + resultCondition.ToString());
                    if (resultCondition.errorDroneResult != 1)
                    {
                        // A failed check reports 1 rather than 0.
                        return 1;
                    }

                    if (resultCondition.maxDroneFrame > 6000 * 3)
                    {
                        return 1;
                    }


                    if (arrayObject.Length() > 0)
                    {
                        arrayObject = jsonArraySort(arrayObject);
                    }


                    for (int i = 0; i < arrayObject.Length(); i++)
                    {
                        JObject itemObject = arrayObject.optJObject(i);
                        if (!itemObject.optBoolean("isStage"))
                        {
                            count++;
                            // Start coordinate from the drone's coordinate block, or a zero vector
                            // when none is found.
                            var pos = GetDanceCoordinates(itemObject);
                            coordinates.Enqueue(pos);
                        }
                    }
                }
                else
                {
                    ResultCondition resultCondition =
                        DealScratchJsonUtils.Instance.checkGroupCreateConditions(arrayObject);
                    Debug.Log("conditions==" + resultCondition.ToString());
                    if (resultCondition.errorDroneResult != 1)
                    {
                        return 1;
                    }

                    if (resultCondition.maxDroneFrame > 18000)
                    {
                        return 1;
                    }

                    for (int i = 0; i < arrayObject.Length(); i++)
                    {
                        JObject itemObject = arrayObject.optJObject(i);
                        if (itemObject.optBoolean("isStage"))
                        {
                            // Each stage target counts as eight drones; no coordinates are queued
                            // in this branch.
                            for (int jj = 0; jj < 8; jj++)
                            {
                                count++;
                            }
                        }
                    }
                }

                return count;
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
                Debug.Log(e.StackTrace);
                // Exceptions also give 1 and leave whatever coordinates were queued before the
                // failure.
                return 1;
            }
        }

        /// <summary>
        /// Finds the drone's coordinate block and returns its X and Y inputs as a ground-plane
        /// vector, with Y placed on the z axis. Any missing part or parse failure gives a zero
        /// vector.
        /// </summary>
        private static Vector3 GetDanceCoordinates(JObject itemObject)
        {
            var blocks = itemObject.optJObject("blocks");
            UserUtils.getDroneType();
            // A plain text search of the serialised blocks for a flag-click event; scripts without
            // one get a zero vector.
            if (blocks == null || !blocks.ToString().Contains("event_whenflagclicked")) return new Vector3();
            var robj = new DealScratchJsonUtils();
            var bks = blocks.Properties().GetEnumerator();
            // Map of every block by id, used when input values point to other blocks.
            Dictionary<string, JObject> varBk = new Dictionary<string, JObject>();
            //添加坐标编程
            JObject admainBlockCoordinate = null;
            //添加遍历
            while (bks.MoveNext())
            {
                string ids = bks.Current.Name;
                JObject temp = blocks.optJObject(ids);
                varBk.put(ids, temp);
                var opcode = temp.optString("opcode");
                // If several coordinate blocks exist, the last one enumerated is kept.
                if ("droneNormal_coordinate".Equals(opcode))
                {
                    admainBlockCoordinate = temp;
                }
            }

            if (admainBlockCoordinate == null) return new Vector3();
            var inputs = admainBlockCoordinate.optJObject("inputs");
            if (inputs != null)
            {
                // Values are read through getValueNew together with the block map, so inputs
                // linked to other blocks can be resolved.
                var xValue = robj.getValueNew(inputs, "X", varBk);
                var yValue = robj.getValueNew(inputs, "Y", varBk);

                try
                {
                    // Only whole numbers parse; "1.5" throws and is logged, and the method then
                    // returns a zero vector.
                    var x = int.Parse(xValue);
                    var y = int.Parse(yValue);
                    return new Vector3(x, 0, y);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }

            return new Vector3();
        }

        //按无人机号排序
        public static JArray jsonArraySort(JArray jsonArr)
        {
            // Keeps only targets whose name starts with "UAV" and sorts them by the number after
            // "UAV ". "UAV 10" comes after "UAV 2" because the comparison is numeric. Any parse
            // failure is logged and the input array is returned unsorted.
            try
            {
                JArray res = new JArray();
                List<JObject> list = new List<JObject>();
                for (int i = 0; i < jsonArr.Length(); i++)
                {
                    string spriteName = jsonArr.getJObject(i).optString("name");
                    // Stage targets and any target not named UAV are left out of the result.
                    if ("Stage".Equals(spriteName) || !spriteName.StartsWith("UAV"))
                    {
                        continue;
                    }

                    list.Add(jsonArr.getJObject(i));
                }

                list.Sort((a, b) =>
                {
                    // Strips "UAV " and parses the rest; a name like "UAV-3" throws and falls
                    // through to the catch.
                    int n1 = int.Parse(a.optString("name").Replace("UAV ", ""));
                    int n2 = int.Parse(b.optString("name").Replace("UAV ", ""));

                    return n1 > n2 ? 1 : -1;
                });

                for (int i = 0; i < list.Count; i++)
                {
                    res.put(list.get(i));
                }

                return res;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            // Reached only through the catch: the original, unfiltered array is returned.
            return jsonArr;
        }

        /// <summary>
        /// Serialises all drones to JSON text with eight keys. Each key holds one array per drone,
        /// and each of those holds one value per frame. x, y and z are two-decimal strings, the
        /// colours and ctr are integers, and yaw is in hundredths of a degree. Returns an empty
        /// string when every script is empty.
        /// </summary>
        public static string generatedAllStep(List<DanceGeneratedUtils> steps)
        {
            HeadInfo headInfo = getHeadInfo(steps);
            // danLen is the longest script, so it is 0 only when every script is empty.
            if (headInfo.danLen == 0)
            {
                return "";
            }

            JArray x_arr = new JArray();
            JArray y_arr = new JArray();
            JArray z_arr = new JArray();
            JArray r_arr = new JArray();
            JArray g_arr = new JArray();
            JArray b_arr = new JArray();
            JArray ctr_arr = new JArray();
            JArray yaw_arr = new JArray();

            for (int i = 0; i < steps.Count; i++)
            {
                DanceGeneratedUtils danceUtils = steps.get(i);
                // Pads this instance in place to the longest length, so every drone array has the
                // same number of frames. The caller's objects are changed.
                danceUtils.fillData(headInfo.danLen);

                JArray x_arr_temp = new JArray();
                JArray y_arr_temp = new JArray();
                JArray z_arr_temp = new JArray();
                JArray r_arr_temp = new JArray();
                JArray g_arr_temp = new JArray();
                JArray b_arr_temp = new JArray();
                JArray ctr_arr_temp = new JArray();
                JArray yaw_arr_temp = new JArray();

                //List => JSONArray
                putArrayList2ArrayF(danceUtils.x, x_arr_temp);
                putArrayList2ArrayF(danceUtils.y, y_arr_temp);
                putArrayList2ArrayF(danceUtils.z, z_arr_temp);
                putArrayList2Array(danceUtils.r, r_arr_temp);
                putArrayList2Array(danceUtils.g, g_arr_temp);
                putArrayList2Array(danceUtils.b, b_arr_temp);
                putArrayList2Array(danceUtils.ctr, ctr_arr_temp);
                // Yaw goes from radians to degrees times 100, truncated; it is not folded into
                // ±180 the way createDanceFile folds it.
                putArrayList2Array100(danceUtils.yaw, yaw_arr_temp);


                // Per-drone arrays are appended in list order, so drone i is at index i under
                // every key.
                x_arr.put(x_arr_temp);
                y_arr.put(y_arr_temp);
                z_arr.put(z_arr_temp);
                r_arr.put(r_arr_temp);
                g_arr.put(g_arr_temp);
                b_arr.put(b_arr_temp);
                ctr_arr.put(ctr_arr_temp);
                yaw_arr.put(yaw_arr_temp);
            }

            JObject jsonObject = new JObject();
            try
            {
                jsonObject.put("x", x_arr);
                jsonObject.put("y", y_arr);
                jsonObject.put("z", z_arr);
                jsonObject.put("r", r_arr);
                jsonObject.put("g", g_arr);
                jsonObject.put("b", b_arr);
                jsonObject.put("ctr", ctr_arr);
                jsonObject.put("yaw", yaw_arr);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.StackTrace);
            }

            // Serialises with JObject's default formatting.
            return jsonObject.ToString();
        }


        /// <summary>
        /// Writes one binary file per drone plus a text header listing timing, bounds and one MD5
        /// per file. Returns the header info, or null when every script is empty. Each binary file
        /// is the 44-byte head followed by 12 bytes per frame.
        /// </summary>
        public static HeadInfo createDanceFile(List<DanceGeneratedUtils> steps)
        {
            HeadInfo headInfo = getHeadInfo(steps);
            if (headInfo.danLen == 0)
            {
                return null;
            }

            //创建头信息
            byte[] headByte = addHead(headInfo);

            //创建目录
            string rootPath = Constants.DATA_PATH + "detail/1";
            // File.Exists is true only for a file, so this removes a plain file that sits where
            // the folder is expected.
            if (File.Exists(rootPath))
            {
                File.Delete(rootPath);
            }

            string header = "";
            header += "V2.0.0\n";
            header += headInfo.sec + " 30.0 " + steps.Count + " " + 8 + "\n";
            header += headInfo.x_min + " " + headInfo.x_max + " " + headInfo.y_min + " " + headInfo.y_max + " " +
                      headInfo.z_min + " " + headInfo.z_max + "\n";

            //创建文件
            string tempPath = rootPath + "/Dancesteps";

            // The step folder is wiped and recreated, so files from a larger earlier fleet do not
            // remain.
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }

            Directory.CreateDirectory(tempPath);
            // Drone i is written to dancestep{i}.dac, in list order.
            for (int i = 0; i < steps.Count; i++)
            {
                DanceGeneratedUtils danceUtils = steps.get(i);
                danceUtils.fillData(headInfo.danLen);

                // Only byte 3 of the shared head changes per file, set to the low 8 bits of the
                // drone index, so index 256 writes 0 again.
                headByte[3] = (byte)(((i) & 0xff));
                //创建文件
                try
                {
                    // File.Create overwrites any existing file of the same name.
                    using (FileStream fs = File.Create(tempPath + "/" + "dancestep" + (i)
                        + ".dac"))
                    {
                        fs.write(headByte);
                        //写入实体数据
                        for (int j = 0; j < danceUtils.danceLen(); j++)
                        {
                            // Coordinates are multiplied by 100 and truncated to a signed 16-bit
                            // value; 1.234 becomes 123. BitConverter uses the machine's byte
                            // order.
                            byte[] x_byte = BitConverter.GetBytes((Int16)(danceUtils.x.get(j) * 100));
                            byte[] y_byte = BitConverter.GetBytes((Int16)(danceUtils.y.get(j) * 100));
                            byte[] z_byte = BitConverter.GetBytes((Int16)(danceUtils.z.get(j) * 100));
                            // The colour and ctr values are cast straight to bytes.
                            byte r_byte = (byte)(danceUtils.r.get(j));
                            byte g_byte = (byte)(danceUtils.g.get(j));
                            byte b_byte = (byte)(danceUtils.b.get(j));
                            byte ctr_byte = (byte)(danceUtils.ctr.get(j));

                            //yaw需要先转换为度数制
                            double yaw_degree = (danceUtils.yaw.get(j) / (2 * Math.PI) * 360 % 360);
                            // Degrees reduced by % 360 keep the sign of the input, so the result
                            // is folded into ±180. For example, -270 becomes 90, and 229.18 (4
                            // rad) becomes -130.82, stored as -13082.
                            if (yaw_degree < -180)
                            {
                                yaw_degree += 360;
                            }
                            else if (yaw_degree > 180)
                            {
                                yaw_degree -= 360;
                            }

                            // Yaw is stored as hundredths of a degree in 16 bits.
                            byte[] yaw_byte = BitConverter.GetBytes((Int16)((yaw_degree) * 100));
                            // Frame record layout: x, y, z as two bytes each, then r, g, b, ctr as
                            // one byte each, then yaw as two bytes, 12 bytes in all.
                            byte[] body_byte = new byte[12]
                            {
                                x_byte[0], x_byte[1], y_byte[0], y_byte[1], z_byte[0], z_byte[1], r_byte, g_byte,
                                b_byte, ctr_byte,
                                yaw_byte[0], yaw_byte[1]
                            };
                            fs.write(body_byte);
                        }

                        // The stream is closed before the MD5 read below, so all written bytes are
                        // on disk when the file is read back.
                        fs.Flush();
                        fs.Close();
                        //MD5生成
                        header += MD5Util.getFileMD5(File.ReadAllBytes(tempPath + "/dancestep" + (i) + ".dac")) + "\n";
                    }
                }
                catch (IOException e)
                {
                    // An I/O failure skips that drone's MD5 line, so the header then lists fewer
                    // hashes than drones.
                    Debug.LogError(e.Message);
                    Debug.LogError(e.StackTrace);
                }
            }

            // Replaces any earlier header file with this run's text.
            File.WriteAllText(Constants.DATA_PATH + "detail/1/dancestep_header.dac", header);

            return headInfo;
        }

        /// <summary>
        /// 头信息添加
        /// </summary>
        /// <param name="headInfo"></param>
        /// <returns></returns>
        private static byte[] addHead(HeadInfo headInfo)
        {
            // Builds the 44-byte file head. Bytes 0 to 3 are a fixed prefix, and byte 3 is later
            // overwritten per drone. Duration is at offset 4, fixed bytes at 8, the drone count at
            // 12, more fixed bytes at 16, and the six bounds as floats from offset 20.
            byte[] headByte = new byte[44];
            {
                headByte[0] = (byte)0x02;
                headByte[1] = (byte)0x00;
                headByte[2] = (byte)0x00;
                headByte[3] = (byte)0x00;

                // Duration in seconds as a 4-byte float in machine byte order.
                byte[] sec1 = BitConverter.GetBytes((float)headInfo.sec);
                Array.Copy(sec1, 0, headByte, 4, sec1.Length);

                //添加采样频率
                byte[] fre = new byte[] { (byte)0x00, (byte)0x00, (byte)0xf0, (byte)0x41 };
                Array.Copy(fre, 0, headByte, 8, fre.Length);

                //添加无人机数量
                byte[] droneNum = BitConverter.GetBytes(headInfo.droneNum);
                // The drone count goes in at offset 12 using the byte width of the droneNum type.
                Array.Copy(droneNum, 0, headByte, 12, droneNum.Length);

                //添加常规无人机数量
                byte[] comDroneNum = new byte[] { (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x41 };
                Array.Copy(comDroneNum, 0, headByte, 16, comDroneNum.Length);


                // Bounds are stored as floats in pairs: x min and max at 20 and 24, y at 28 and
                // 32, z at 36 and 40.
                byte[] x1 = BitConverter.GetBytes((float)headInfo.x_min);
                Array.Copy(x1, 0, headByte, 20, x1.Length);
                byte[] x2 = BitConverter.GetBytes((float)headInfo.x_max);
                Array.Copy(x2, 0, headByte, 24, x2.Length);


                byte[] y1 = BitConverter.GetBytes((float)headInfo.y_min);
                Array.Copy(y1, 0, headByte, 28, y1.Length);
                byte[] y2 = BitConverter.GetBytes((float)headInfo.y_max);
                Array.Copy(y2, 0, headByte, 32, y2.Length);


                byte[] z1 = BitConverter.GetBytes((float)headInfo.z_min);
                Array.Copy(z1, 0, headByte, 36, z1.Length);
                byte[] z2 = BitConverter.GetBytes((float)headInfo.z_max);
                Array.Copy(z2, 0, headByte, 40, z2.Length);
            }
            return headByte;
        }

        // 获取三维正方体的边界
        private static HeadInfo getHeadInfo(List<DanceGeneratedUtils> steps)
        {
            // Finds the longest script and the combined x, y and z bounds of all drones, then
            // works out the duration at 30 frames per second.
            HeadInfo headInfo = new HeadInfo();
            // -1 marks z_min as unset, so the first drone's value is taken directly instead of
            // being compared.
            headInfo.z_min = -1;

            foreach (DanceGeneratedUtils danceGeneratedUtils in steps)
            {
                // danLen ends as the longest script length, which is the length the writers pad
                // every drone to.
                if (danceGeneratedUtils.danceLen() > headInfo.danLen)
                {
                    headInfo.danLen = danceGeneratedUtils.danceLen();
                }

                //真实最大值判断
                double x_max = danceGeneratedUtils.x.Count == 0 ? 0 : Collections.max(danceGeneratedUtils.x);
                double x_min = danceGeneratedUtils.x.Count == 0 ? 0 : Collections.min(danceGeneratedUtils.x);

                double y_min = danceGeneratedUtils.y.Count == 0 ? 0 : Collections.min(danceGeneratedUtils.y);
                double y_max = danceGeneratedUtils.y.Count == 0 ? 0 : Collections.max(danceGeneratedUtils.y);


                // z_min is taken from the airborne part of the flight, not the raw list, so ground
                // frames do not set the floor.
                List<double> calZ = getEffectiveZ(danceGeneratedUtils.z);
                double z_min;
                // The first and last 90 airborne samples (the take-off and landing ramps) are
                // dropped. With 300 samples the minimum comes from indices 90 to 209. Short
                // flights of 180 or fewer samples use 1.
                if (calZ.Count > 180)
                {
                    z_min = Collections.min(calZ.GetRange(90, calZ.Count - 180));
                }
                else
                {
                    z_min = 1;
                }

                // The first drone sets z_min here; the comparison below then only lowers it for
                // later drones.
                if (headInfo.z_min == -1)
                {
                    headInfo.z_min = z_min;
                }

                double z_max = danceGeneratedUtils.z.Count == 0 ? 0 : Collections.max(danceGeneratedUtils.z);


                //判断比较更新
                if (headInfo.x_min > x_min)
                {
                    headInfo.x_min = x_min;
                }

                if (headInfo.x_max < x_max)
                {
                    headInfo.x_max = x_max;
                }

                if (headInfo.y_min > y_min)
                {
                    headInfo.y_min = y_min;
                }

                if (headInfo.y_max < y_max)
                {
                    headInfo.y_max = y_max;
                }

                if (headInfo.z_min > z_min)
                {
                    headInfo.z_min = z_min;
                }

                if (headInfo.z_max < z_max)
                {
                    headInfo.z_max = z_max;
                }
            }

            // Fixed 30 frames per second: 900 frames gives 30 seconds.
            headInfo.sec = ((float)headInfo.danLen) / 30f;
            headInfo.droneNum = steps.Count;

            return headInfo;
        }


        /// <summary>
        /// Returns the first continuous airborne run of a z list, with a leading 0. Zeros after
        /// index 0 are skipped until a nonzero value appears, and the first zero after that ends
        /// the run.
        /// </summary>
        private static List<double> getEffectiveZ(List<double> z)
        {
            List<double> res = new List<double>();
            bool flag = false;
            // The result always starts with 0.0, so it is never empty.
            res.Add(0.0);
            for (int i = 1; i < z.Count; i++)
            {
                // Only exact zeros count as ground.
                if (z.get(i) == 0)
                {
                    if (flag)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                flag = true;
                res.Add(z.get(i));
            }

            return res;
        }


        /// <summary>
        /// Thin wrappers over LINQ Max and Min. Both throw on an empty list, which is why callers
        /// check Count first.
        /// </summary>
        private class Collections
        {
            public static T max<T>(List<T> list)
            {
                return list.Max();
            }

            public static T min<T>(List<T> list)
            {
                return list.Min();
            }
        }


        /// <summary>
        /// Writes each value as text with two decimals.
        /// </summary>
        public static void putArrayList2ArrayF(List<double> arrayList, JArray jsonArray)
        {
            for (int i = 0; i < arrayList.Count; i++)
            {
                // "f2" rounds to two places, so 1.5 becomes "1.50" and 0.125 becomes "0.13" under
                // the current culture's formatting.
                jsonArray.put(arrayList.get(i).ToString("f2"));
            }
        }

        /// <summary>
        /// Copies integers unchanged into the JSON array.
        /// </summary>
        public static void putArrayList2Array(List<int> arrayList, JArray jsonArray)
        {
            for (int i = 0; i < arrayList.Count; i++)
            {
                jsonArray.put((int)arrayList.get(i));
            }
        }

        /// <summary>
        /// Converts radians to hundredths of a degree. π/2 gives 9000 and -π/2 gives -9000; the
        /// sign is kept and there is no ±180 fold.
        /// </summary>
        public static void putArrayList2Array100(List<double> arrayList, JArray jsonArray)
        {
            for (int i = 0; i < arrayList.Count; i++)
            {
                // The % 360 step maps a full turn to 0, and the int cast truncates towards zero.
                jsonArray.put((int)((arrayList.get(i) / (2 * Math.PI) * 360 % 360) * 100));
            }
        }

        /// <summary>
        /// Empties the per-frame lists only. LED counters, the initial position and the offsets
        /// keep their values.
        /// </summary>
        public void clearData()
        {
            x.Clear();
            y.Clear();
            z.Clear();
            r.Clear();
            g.Clear();
            b.Clear();
            ctr.Clear();
            yaw.Clear();
        }

        /// <summary>
        /// Pads the script up to len with ground frames: x, y and yaw held, z 0, colours off and
        /// ctr 0. Length is measured by x alone.
        /// </summary>
        public void fillData(int len)
        {
            //将当前步的内容填充到固定长度
            while (danceLen() < len)
            {
                x.Add(LastX());
                y.Add(LastY());
                // Padding frames sit on the ground, so a drone with a shorter script waits landed
                // until the longest one ends.
                z.Add(0);
                r.Add(0);
                g.Add(0);
                b.Add(0);
                ctr.Add(0);
                yaw.Add(LastYaw());
            }
        }

        /// <summary>
        /// Frame count taken from x. The motion methods keep x, y, z, ctr and yaw the same length
        /// as x.
        /// </summary>
        public int danceLen()
        {
            return x.Count;
        }


        /// <summary>
        /// Copies an M by N matrix into a jagged array of rows, passing each value through float.
        /// </summary>
        public static double[][] getArray(MLSingle mlSingle)
        {
            double[][] res = new double[mlSingle.M][];
            for (int i = 0; i < mlSingle.M; i++)
            {
                res[i] = new double[mlSingle.N];
                for (int j = 0; j < mlSingle.N; j++)
                {
                    res[i][j] = ((float)mlSingle.GetReal(i, j));
                }
            }

            return res;
        }

        /// <summary>
        /// Same copy for 8-bit matrices; the 0xff mask makes values come out as 0 to 255.
        /// </summary>
        public static double[][] getArray(MLUInt8 mlSingle)
        {
            double[][] res = new double[mlSingle.M][];
            for (int i = 0; i < mlSingle.M; i++)
            {
                res[i] = new double[mlSingle.N];
                for (int j = 0; j < mlSingle.N; j++)
                {
                    res[i][j] = (mlSingle.GetReal(i, j) & 0xff);
                }
            }

            return res;
        }


        /// <summary>
        /// Group counterpart of handle_led, writing to drone idx's r8, g8 and b8 lists. idx must be
        /// 0 to 7, and init8Drones must already have created those keys.
        /// </summary>
        public void handle_leds(int idx, double dist, double step_, int r, int g, int b, string mode_)
        {
            if ("0".Equals(mode_))
            {
                // Here the breathing counter is local, so each call restarts the ramp from dark
                // instead of continuing it.
                int cnps = 0; //从0-20递减0翻转
                int flag = 0;
                for (; dist > 0; dist -= step_)
                {
                    if (cnps == led_thr20)
                    {
                        cnps = 0;
                        flag = flag ^ 1;
                    }

                    if (flag == 0)
                    {
                        r8.get(idx).Add((int)(r * (cnps / led_thr20)));
                        g8.get(idx).Add((int)(g * (cnps / led_thr20)));
                        b8.get(idx).Add((int)(b * (cnps / led_thr20)));
                    }
                    else
                    {
                        r8.get(idx).Add((int)(r * ((led_thr20 - cnps) / led_thr20)));
                        g8.get(idx).Add((int)(g * ((led_thr20 - cnps) / led_thr20)));
                        b8.get(idx).Add((int)(b * ((led_thr20 - cnps) / led_thr20)));
                    }

                    cnps++;
                }
            }

            if ("1".Equals(mode_))
            {
                // The flash counter is also local; only the palette index in colors_list carries
                // over between calls.
                int cnpflash = 0;
                for (; dist > 0; dist -= step_)
                {
                    if (cnpflash == led_thr15)
                    {
                        cnpflash = 0;
                        // The palette index advances every 15 frames and wraps after the seventh
                        // colour.
                        colors_list[idx]++;
                        if (colors_list[idx] == 7)
                        {
                            colors_list[idx] = 0;
                        }
                    }

                    r8.get(idx).Add(colors[colors_list[idx]][0]);
                    g8.get(idx).Add(colors[colors_list[idx]][1]);
                    b8.get(idx).Add(colors[colors_list[idx]][2]);

                    cnpflash++;
                }
            }

            if ("2".Equals(mode_))
            {
                for (; dist > 0; dist -= step_)
                {
                    r8.get(idx).Add(r);
                    g8.get(idx).Add(g);
                    b8.get(idx).Add(b);
                }
            }

            if ("3".Equals(mode_))
            {
                for (; dist > 0; dist -= step_)
                {
                    r8.get(idx).Add(0);
                    g8.get(idx).Add(0);
                    b8.get(idx).Add(0);
                }
            }
        }

        /// <summary>
        /// Applies the same LED segment to all eight drones; steps should be the frame count the
        /// group motion returned.
        /// </summary>
        public void all_op_withled(double steps, string mode_, int r, int g, int b)
        {
            for (int jj = 0; jj < 8; jj++)
            {
                handle_leds(jj, steps, 1, r, g, b, mode_);
            }
        }


        /// <summary>
        /// Appends the take-off matrix to all eight drones with no offsets, heading 0, and code 1
        /// while 0 &lt; z &lt; 0.4. Returns drone 0's frame count.
        /// </summary>
        public int all_takeoff()
        {
            // Every all_ method starts here so that .get(jj) finds a list for each drone 0 to 7.
            init8Drones();
            DanceMat danceMat = getMatValue("takeoff.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j]);
                    py8.get(jj).Add(danceMat.y[jj][j]);
                    pz8.get(jj).Add(danceMat.z[jj][j]);
                    // The test runs after this frame's z is appended, as in take_off.
                    if (lastValue(pz8.get(jj)) < 0.4 && lastValue(pz8.get(jj)) > 0)
                    {
                        ctr8.get(jj).Add(1);
                    }
                    else
                    {
                        ctr8.get(jj).Add(0);
                    }

                    yaw8.get(jj).Add(0);
                }
            }

            // The count comes from drone 0; the LED calls assume all drones have the same number
            // of frames.
            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Appends a formation transition from the matrix file. x and y are shifted by the current
        /// offsets, z is held at 1 + zoffset, and the heading carries over. The other all_
        /// transition methods below follow this pattern with their own files.
        /// </summary>
        public int all_takeoff2circle()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("takeoff-circle.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    // The matrix z is not used here; height comes only from zoffset.
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    // lastValue gives 0 for an empty list, so a fresh drone starts with heading 0.
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        public int all_takeoff2square()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("takeoff-square.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        public int all_takeoff2shuriken()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("takeoff-shuriken.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        public int all_takeoff2arrow()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("takeoff-arrow.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// The wave transition uses the matrix z, shifted by zoffset and lowered by 0.5, instead of
        /// a flat height.
        /// </summary>
        public int all_takeoff2wave()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("takeoff-wave.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    // At zoffset 0, a matrix height of 1.5 gives 1.0.
                    pz8.get(jj).Add(danceMat.z[jj][j] + zoffset - 0.5);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Brings the group down to 1 if drone 0 is higher, moving all drones by the same amount.
        /// It then appends the landing matrix and returns the total frame count. Drone 0's height
        /// alone decides the descent.
        /// </summary>
        public int all_landing()
        {
            double step;
            init8Drones();
            int res = 0;
            // Group starting at 2.0 descends 1.0 in 30 frames before the landing matrix.
            if (lastValue(pz8.get(0)) > 1)
            {
                step = lastValue(pz8.get(0)) - 1;
                while (step > 0)
                {
                    // Full step while more than one step remains, partial on the last frame, so
                    // drone 0 ends at exactly 1.
                    if (step > this.step)
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)) - this.step);
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                    else
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)) - step);
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }

                    // The step is cast to float before it is subtracted, matching the single-drone
                    // moves.
                    step -= (float)this.step;
                    res++;
                }
            }

            // The landing matrix's frames are added to res before they are appended.
            DanceMat danceMat = getMatValue("landing.mat");
            res += danceMat.x[0].Length;
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    // Landing z comes straight from the matrix with no zoffset, while x and y keep
                    // their offsets.
                    pz8.get(jj).Add(danceMat.z[jj][j]);
                    yaw8.get(jj).Add(0);
                    // Code 4 marks the low band on descent, as in landing.
                    if (lastValue(pz8.get(jj)) < 0.4 && lastValue(pz8.get(jj)) > 0)
                    {
                        ctr8.get(jj).Add(4);
                    }
                    else
                    {
                        ctr8.get(jj).Add(0);
                    }
                }
            }

            return res;
        }


        /// <summary>
        /// Circle-to-landing transition, held at 1 + zoffset like the other flat transitions; it
        /// does not itself go down to the ground.
        /// </summary>
        public int all_circle2landing()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("circle-land.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Square-to-landing transition, flat at 1 + zoffset.
        /// </summary>
        public int all_square2landing()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("square-land.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Shuriken-to-landing transition, flat at 1 + zoffset.
        /// </summary>
        public int all_shuriken2landing()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("shuriken-land.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Arrow-to-landing transition, flat at 1 + zoffset.
        /// </summary>
        public int all_arrow2landing()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("arrow-land.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Circle to square, offsets applied and heading carried over.
        /// </summary>
        public int all_circle2square()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("circle-square.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Circle to shuriken, same pattern.
        /// </summary>
        public int all_circle2shuriken()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("circle-shuriken.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Circle to arrow, same pattern.
        /// </summary>
        public int all_circle2arrow()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("circle-arrow.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Clockwise circle move in formation, height 1 + zoffset.
        /// </summary>
        public int all_circle_cw()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("circle-clockwise.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Anticlockwise circle move in formation.
        /// </summary>
        public int all_circle_ccw()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("circle-anticlockwise.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Square back to circle.
        /// </summary>
        public int all_square2circle()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("square-circle.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Square to shuriken.
        /// </summary>
        public int all_square2shuriken()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("square-shuriken.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Square to arrow.
        /// </summary>
        public int all_square2arrow()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("square-arrow.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Square to wave; like all_takeoff2wave it uses matrix z + zoffset - 0.5.
        /// </summary>
        public int all_square2wave()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("square-wave.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(danceMat.z[jj][j] + zoffset - 0.5);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Clockwise square move.
        /// </summary>
        public int all_square_cw()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("square-clockwise.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Anticlockwise square move.
        /// </summary>
        public int all_square_ccw()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("square-anticlockwise.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Shuriken to circle.
        /// </summary>
        public int all_shuriken2circle()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("shuriken-circle.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Shuriken to square.
        /// </summary>
        public int all_shuriken2square()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("shuriken-square.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Shuriken to arrow.
        /// </summary>
        public int all_shuriken2arrow()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("shuriken-arrow.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Clockwise shuriken move.
        /// </summary>
        public int all_shuriken_cw()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("shuriken-clockwise.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Anticlockwise shuriken move.
        /// </summary>
        public int all_shuriken_ccw()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("shuriken-anticlockwise.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Arrow to circle.
        /// </summary>
        public int all_arrow2circle()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("arrow-circle.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Arrow to square.
        /// </summary>
        public int all_arrow2square()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("arrow-square.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Arrow to shuriken.
        /// </summary>
        public int all_arrow2shuriken()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("arrow-shuriken.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Clockwise arrow move.
        /// </summary>
        public int all_arrow_cw()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("arrow-clockwise.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Anticlockwise arrow move.
        /// </summary>
        public int all_arrow_ccw()
        {
            init8Drones();
            DanceMat danceMat = getMatValue("arrow-anticlockwise.mat");
            for (int jj = 0; jj < 8; jj++)
            {
                for (int j = 0; j < danceMat.x[jj].Length; j++)
                {
                    px8.get(jj).Add(danceMat.x[jj][j] + xoffset);
                    py8.get(jj).Add(danceMat.y[jj][j] + yoffset);
                    pz8.get(jj).Add(1 + zoffset);
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return danceMat.x[0].Length;
        }

        /// <summary>
        /// Holds every drone in place for sec seconds; 1.5 gives 45 frames. It returns that frame
        /// count.
        /// </summary>
        public int all_waitsec(float sec)
        {
            init8Drones();
            // sec is a float, so fractional seconds are truncated to whole frames: 0.1 gives 3.
            int step = (int)(sec * frequent);
            for (int jj = 0; jj < 8; jj++)
            {
                for (int i = 0; i < step; i++)
                {
                    if (px8.get(jj).Count == 0)
                    {
                        // A drone with no frames yet starts on a 4 by 2 grid: drone 5 at (1, 1),
                        // drone 3 at (3, 0). Its z is 0 from lastValue.
                        px8.get(jj).Add(jj % 4);
                        py8.get(jj).Add(jj / 4);
                    }
                    else
                    {
                        px8.get(jj).Add(lastValue(px8.get(jj)));
                        py8.get(jj).Add(lastValue(py8.get(jj)));
                    }

                    pz8.get(jj).Add(lastValue(pz8.get(jj)));
                    ctr8.get(jj).Add(0);
                    yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                }
            }

            return step;
        }

        /// <summary>
        /// Raises all drones together by up to dist, using drone 0's height for the ceiling.
        /// zoffset grows by the clamped amount so later flat formations keep the new height.
        /// Returns the frame count.
        /// </summary>
        public int all_moveup(float dist)
        {
            init8Drones();

            // If drone 0 would pass the ceiling, dist is shortened so that drone 0 lands exactly
            // on height_thr.
            if (lastValue(pz8.get(0)) + dist <= height_thr)
            {
                zoffset += dist;
            }
            else
            {
                dist = (float)(height_thr - lastValue(pz8.get(0)));
                zoffset += dist;
            }

            int res = 0;
            // One frame per step; dist 1 gives 30 frames, the last one partial.
            for (; dist > 0; dist -= (float)step)
            {
                res++;
                // Only drone 0 is tested; when it is near the ceiling, every drone is set to
                // height_thr.
                if (lastValue(pz8.get(0)) + step < height_thr)
                {
                    if (dist > step)
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)) + step);
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                    else
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)) + dist);
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                }
                else
                {
                    for (int jj = 0; jj < 8; jj++)
                    {
                        px8.get(jj).Add(lastValue(px8.get(jj)));
                        py8.get(jj).Add(lastValue(py8.get(jj)));
                        pz8.get(jj).Add((float)height_thr);
                        ctr8.get(jj).Add(0);
                        yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Lowers all drones together to no lower than low_thr, based on drone 0. zoffset shrinks
        /// by the clamped amount.
        /// </summary>
        public int all_movedown(float dist)
        {
            init8Drones();
            // At drone 0 height 1.5 and floor 1, a request of 2 is cut to 0.5, which gives 15
            // frames.
            if (lastValue(pz8.get(0)) - dist >= low_thr)
            {
                zoffset -= dist;
            }
            else
            {
                dist = (float)(lastValue(pz8.get(0)) - low_thr);
                zoffset -= dist;
            }

            int res = 0;
            for (; dist > 0; dist -= (float)step)
            {
                res++;
                if (lastValue(pz8.get(0)) - step > low_thr)
                {
                    if (dist > step)
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)) - step);
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                    else
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)) - dist);
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                }
                else
                {
                    for (int jj = 0; jj < 8; jj++)
                    {
                        px8.get(jj).Add(lastValue(px8.get(jj)));
                        py8.get(jj).Add(lastValue(py8.get(jj)));
                        pz8.get(jj).Add((float)low_thr);
                        ctr8.get(jj).Add(0);
                        yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Shifts all drones in -x. xoffset is reduced by at most the room drone 0 has before
        /// left_thr. The loop itself still runs the full requested distance.
        /// </summary>
        public int all_moveleft(float dist)
        {
            init8Drones();

            // Only the offset is clamped; dist is left as it is, so the frame count matches the
            // requested distance.
            if (lastValue(px8.get(0)) - dist < left_thr)
            {
                xoffset -= (lastValue(px8.get(0)) - left_thr);
            }
            else
            {
                xoffset -= dist;
            }

            int res = 0;
            // dist 1 gives 30 frames: 29 full steps of 0.0333, then a last step of about 0.033.
            for (; dist > 0; dist -= (float)step)
            {
                res++;
                // A frame moves only if all eight drones stay inside left_thr; if any one would
                // cross, the whole group holds.
                if (lastValue(px8.get(0)) - step > left_thr &&
                    lastValue(px8.get(1)) - step > left_thr &&
                    lastValue(px8.get(2)) - step > left_thr &&
                    lastValue(px8.get(3)) - step > left_thr &&
                    lastValue(px8.get(4)) - step > left_thr &&
                    lastValue(px8.get(5)) - step > left_thr &&
                    lastValue(px8.get(6)) - step > left_thr &&
                    lastValue(px8.get(7)) - step > left_thr
                )
                {
                    if (dist > step)
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)) - step);
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)));
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                    else
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)) - dist);
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)));
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                }
                else
                {
                    // A held frame still uses up distance, so a blocked move keeps its length in
                    // time without moving.
                    for (int jj = 0; jj < 8; jj++)
                    {
                        px8.get(jj).Add(lastValue(px8.get(jj)));
                        py8.get(jj).Add(lastValue(py8.get(jj)));
                        pz8.get(jj).Add(lastValue(pz8.get(jj)));
                        ctr8.get(jj).Add(0);
                        yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Mirror of all_moveleft towards +x. xoffset grows by at most drone 0's room before
        /// right_thr, and the frame holds if any drone would reach it.
        /// </summary>
        public int all_moveright(float dist)
        {
            init8Drones();
            // Only xoffset is clamped; the loop still runs the full dist.
            if (lastValue(px8.get(0)) + dist > right_thr)
            {
                xoffset += right_thr - lastValue(px8.get(0));
            }
            else
            {
                xoffset += dist;
            }


            int res = 0;
            for (; dist > 0; dist -= (float)step)
            {
                res++;
                if (lastValue(px8.get(0)) + step < right_thr &&
                    lastValue(px8.get(1)) + step < right_thr &&
                    lastValue(px8.get(2)) + step < right_thr &&
                    lastValue(px8.get(3)) + step < right_thr &&
                    lastValue(px8.get(4)) + step < right_thr &&
                    lastValue(px8.get(5)) + step < right_thr &&
                    lastValue(px8.get(6)) + step < right_thr &&
                    lastValue(px8.get(7)) + step < right_thr
                )
                {
                    if (dist > step)
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)) + step);
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)));
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                    else
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)) + dist);
                            py8.get(jj).Add(lastValue(py8.get(jj)));
                            pz8.get(jj).Add(lastValue(pz8.get(jj)));
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                }
                else
                {
                    for (int jj = 0; jj < 8; jj++)
                    {
                        px8.get(jj).Add(lastValue(px8.get(jj)));
                        py8.get(jj).Add(lastValue(py8.get(jj)));
                        pz8.get(jj).Add(lastValue(pz8.get(jj)));
                        ctr8.get(jj).Add(0);
                        yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                    }
                }
            }

            return res;
        }


        /// <summary>
        /// Moves all drones towards +y, with yoffset clamped by drone 0's room before front_thr.
        /// The frame holds if any drone would reach it.
        /// </summary>
        public int all_movefront(float dist)
        {
            init8Drones();
            // Only yoffset is clamped; the frame count still follows the full dist.
            if (lastValue(py8.get(0)) + dist > front_thr)
            {
                yoffset += (float)front_thr - lastValue(py8.get(0));
            }
            else
            {
                yoffset += dist;
            }


            int res = 0;
            for (; dist > 0; dist -= (float)step)
            {
                res++;
                if (lastValue(py8.get(0)) + step < front_thr &&
                    lastValue(py8.get(1)) + step < front_thr &&
                    lastValue(py8.get(2)) + step < front_thr &&
                    lastValue(py8.get(3)) + step < front_thr &&
                    lastValue(py8.get(4)) + step < front_thr &&
                    lastValue(py8.get(5)) + step < front_thr &&
                    lastValue(py8.get(6)) + step < front_thr &&
                    lastValue(py8.get(7)) + step < front_thr
                )
                {
                    if (dist > step)
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)) + step);
                            pz8.get(jj).Add(lastValue(pz8.get(jj)));
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                    else
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)) + dist);
                            pz8.get(jj).Add(lastValue(pz8.get(jj)));
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                }
                else
                {
                    for (int jj = 0; jj < 8; jj++)
                    {
                        px8.get(jj).Add(lastValue(px8.get(jj)));
                        py8.get(jj).Add(lastValue(py8.get(jj)));
                        pz8.get(jj).Add(lastValue(pz8.get(jj)));
                        ctr8.get(jj).Add(0);
                        yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Moves all drones towards -y, with yoffset clamped by drone 0's room before back_thr. The
        /// frame holds if any drone would pass it.
        /// </summary>
        public int all_moveback(float dist)
        {
            init8Drones();
            // Only yoffset is clamped; the frame count still follows the full dist.
            if (lastValue(py8.get(0)) - dist < back_thr)
            {
                yoffset -= (lastValue(py8.get(0)) - back_thr);
            }
            else
            {
                yoffset -= dist;
            }


            int res = 0;
            for (; dist > 0; dist -= (float)step)
            {
                res++;
                if (lastValue(py8.get(0)) - step > back_thr &&
                    lastValue(py8.get(1)) - step > back_thr &&
                    lastValue(py8.get(2)) - step > back_thr &&
                    lastValue(py8.get(3)) - step > back_thr &&
                    lastValue(py8.get(4)) - step > back_thr &&
                    lastValue(py8.get(5)) - step > back_thr &&
                    lastValue(py8.get(6)) - step > back_thr &&
                    lastValue(py8.get(7)) - step > back_thr
                )
                {
                    if (dist > step)
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)) - step);
                            pz8.get(jj).Add(lastValue(pz8.get(jj)));
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                    else
                    {
                        for (int jj = 0; jj < 8; jj++)
                        {
                            px8.get(jj).Add(lastValue(px8.get(jj)));
                            py8.get(jj).Add(lastValue(py8.get(jj)) - dist);
                            pz8.get(jj).Add(lastValue(pz8.get(jj)));
                            ctr8.get(jj).Add(0);
                            yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                        }
                    }
                }
                else
                {
                    for (int jj = 0; jj < 8; jj++)
                    {
                        px8.get(jj).Add(lastValue(px8.get(jj)));
                        py8.get(jj).Add(lastValue(py8.get(jj)));
                        pz8.get(jj).Add(lastValue(pz8.get(jj)));
                        ctr8.get(jj).Add(0);
                        yaw8.get(jj).Add(lastValue(yaw8.get(jj)));
                    }
                }
            }

            return res;
        }


        /// <summary>
        /// Turns every drone through one full turn in half-degree steps, positions held: 720
        /// frames, each taking π/360 off the heading. Returns 720.
        /// </summary>
        public int all_turnleft()
        {
            init8Drones();
            float direc_step = 0.5f;
            // 360 / 0.5 gives 720 frames, so the turn takes 24 seconds at 30 frames per second.
            int step = (int)Math.Round(360.0f / direc_step); //转动路程

            double cur = 2 * Math.PI * direc_step / 360.0;

            for (int jj = 0; jj < 8; jj++)
            {
                for (int i = 0; i < step; i++)
                {
                    // At or below -π the heading is lifted by 2π before the step, so it stays near
                    // the -π to π range.
                    if (lastValue(yaw8.get(jj)) <= -Math.PI)
                    {
                        Double lastyaw_ = lastValue(yaw8.get(jj));
                        lastyaw_ += 2 * Math.PI;
                        yaw8.get(jj).Add((double)(lastyaw_ - cur));
                    }
                    else
                    {
                        yaw8.get(jj).Add((double)(lastValue(yaw8.get(jj)) - cur));
                    }

                    px8.get(jj).Add((double)lastValue(px8.get(jj)));
                    py8.get(jj).Add((double)lastValue(py8.get(jj)));
                    pz8.get(jj).Add((double)lastValue(pz8.get(jj)));
                    ctr8.get(jj).Add(0);
                }
            }

            return step;
        }

        /// <summary>
        /// Mirror of all_turnleft, adding π/360 per frame for 720 frames.
        /// </summary>
        public int all_turnright()
        {
            init8Drones();

            float direc_step = 0.5f;
            int step = (int)Math.Round(360.0f / direc_step); //转动路程
            double cur = 2 * Math.PI * direc_step / 360.0;

            for (int jj = 0; jj < 8; jj++)
            {
                for (int i = 0; i < step; i++)
                {
                    // At or above π the heading drops by 2π before the step, keeping it in about
                    // -π to π.
                    if (lastValue(yaw8.get(jj)) >= Math.PI)
                    {
                        Double lastyaw_ = lastValue(yaw8.get(jj));
                        lastyaw_ -= 2 * Math.PI;
                        yaw8.get(jj).Add((double)(lastyaw_ + cur));
                    }
                    else
                    {
                        yaw8.get(jj).Add((double)(lastValue(yaw8.get(jj)) + cur));
                    }

                    px8.get(jj).Add((double)lastValue(px8.get(jj)));
                    py8.get(jj).Add((double)lastValue(py8.get(jj)));
                    pz8.get(jj).Add((double)lastValue(pz8.get(jj)));
                    ctr8.get(jj).Add(0);
                }
            }

            return step;
        }


        /// <summary>
        /// Last value of a list, or 0 when the list is null or empty. Empty drones therefore read
        /// as the origin with heading 0.
        /// </summary>
        public double lastValue(List<double> doubles)
        {
            if (doubles != null && doubles.Count != 0)
            {
                return doubles.get(doubles.Count - 1);
            }

            return 0;
        }

        /// <summary>
        /// Integer version with the same 0 fallback.
        /// </summary>
        public int lastintValue(List<int> integers)
        {
            if (integers != null && integers.Count != 0)
            {
                return integers.get(integers.Count - 1);
            }

            return 0;
        }


        /// <summary>
        /// Makes sure each of the eight dictionaries has a list for drones 0 to 7. It only adds
        /// missing lists, so it can be called before every group operation without losing data.
        /// </summary>
        private void init8Drones()
        {
            for (int jj = 0; jj < 8; jj++)
            {
                if (px8.get(jj) == null)
                {
                    px8.put(jj, new List<double>());
                }

                if (py8.get(jj) == null)
                {
                    py8.put(jj, new List<double>());
                }

                if (pz8.get(jj) == null)
                {
                    pz8.put(jj, new List<double>());
                }

                if (r8.get(jj) == null)
                {
                    r8.put(jj, new List<int>());
                }

                if (b8.get(jj) == null)
                {
                    b8.put(jj, new List<int>());
                }

                if (g8.get(jj) == null)
                {
                    g8.put(jj, new List<int>());
                }

                if (ctr8.get(jj) == null)
                {
                    ctr8.put(jj, new List<int>());
                }

                if (yaw8.get(jj) == null)
                {
                    yaw8.put(jj, new List<double>());
                }
            }
        }

        /// <summary>
        /// Changes the distance per second used by step, f_speed, a2b and flycurve; speed 2 halves
        /// their frame counts. encircle and jump do not use it.
        /// </summary>
        public void setSpeed(float speedValue)
        {
            speed = speedValue;
        }


        /// <summary>
        /// Writes the raw combined x, y and z bounds of all drones as six comma-separated values
        /// and returns them in the order xmin, xmax, ymin, ymax, zmin, zmax. The list and each
        /// drone's lists must be non-empty, because LINQ Min and Max throw on empty input.
        /// </summary>
        public static float[] CreateGetBoundarysFile(List<DanceGeneratedUtils> steps)
        {
            DanceGeneratedUtils danceUtils1 = steps.get(0);
            // Drone 0 seeds the bounds; the loop below only widens them.
            float x_min1 = (float)danceUtils1.x.Min();
            float x_max1 = (float)danceUtils1.x.Max();

            float y_min1 = (float)danceUtils1.y.Min();
            float y_max1 = (float)danceUtils1.y.Max();

            float z_min1 = (float)danceUtils1.z.Min();
            float z_max1 = (float)danceUtils1.z.Max();

            // Uses raw minimums, so ground frames at z 0 make z_min 0, unlike getHeadInfo's
            // airborne-only floor.
            for (int i = 1; i < steps.Count; i++)
            {
                DanceGeneratedUtils danceGeneratedUtils = steps.get(i);
                float x_min = (float)danceGeneratedUtils.x.Min();
                float x_max = (float)danceGeneratedUtils.x.Max();
                float y_min = (float)danceGeneratedUtils.y.Min();
                float y_max = (float)danceGeneratedUtils.y.Max();
                float z_min = (float)danceGeneratedUtils.z.Min();
                float z_max = (float)danceGeneratedUtils.z.Max();
                if (x_min < x_min1)
                    x_min1 = x_min;
                if (x_max > x_max1)
                    x_max1 = x_max;
                if (y_min < y_min1)
                    y_min1 = y_min;
                if (y_max > y_max1)
                    y_max1 = y_max;
                if (z_min < z_min1)
                    z_min1 = z_min;
                if (z_max > z_max1)
                    z_max1 = z_max;
            }

            // Same detail/1 folder under Constants.DATA_PATH that createDanceFile writes to.
            string path = Constants.DATA_PATH + "detail/1/boundarys.txt";
            string content =
                $"{x_min1},{x_max1},{y_min1},{y_max1},{z_min1},{z_max1}";
            // Deletes any earlier file first; WriteAllText would overwrite it anyway.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.WriteAllText(path, content);

            // Returned as floats; the values were narrowed from double when they were read.
            return new[] { x_min1, x_max1, y_min1, y_max1, z_min1, z_max1 };
        }
    }
}
