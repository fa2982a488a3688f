using System;
using System.Runtime.InteropServices;

namespace com.zalbevia.f09.ai
{
    /// <summary>
    /// AI原生插件接口：目标检测、姿态检测、目标跟踪
    /// </summary>
    public static class AINativeHelper
    {
#if UNITY_IOS && !UNITY_EDITOR
        private const string LibraryName = "__Internal";
#else
        private const string LibraryName = "f09ai";
#endif

        /// <summary>
        /// 默认置信度阈值
        /// </summary>
        public const float DEFAULT_CONFTHRESHOLD = 0.25f;

        /// <summary>
        /// 默认非极大值抑制阈值
        /// </summary>
        public const float DEFAULT_NMSTHRESHOLD = 0.45f;

        /// <summary>
        /// 姿态检测结果：姿态编号与17个关键点(x, y, 置信度)
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PoseXY
        {
            public int pose;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
            public float[] xy_s;
        }

        [DllImport(LibraryName)]
        public static extern void detect_init(IntPtr modelPath);

        [DllImport(LibraryName)]
        public static extern void detect_init(IntPtr modelPath, float confThreshold, float nmsThreshold);

        [DllImport(LibraryName)]
        public static extern int detect_run(byte[] srcImg, int height, int width, int[] detectObjects);

        [DllImport(LibraryName)]
        public static extern int detect_run(byte[] srcImg, int height, int width, float confThreshold, float nmsThreshold, int[] detectObjects);

        [DllImport(LibraryName)]
        public static extern void pose_init(IntPtr modelPath);

        [DllImport(LibraryName)]
        public static extern void pose_run(byte[] srcImg, int height, int width, ref PoseXY poseXY);

        [DllImport(LibraryName)]
        public static extern void track_init(IntPtr initModelPath, IntPtr trackModelPath, byte[] srcImg, float[] targetRect);

        [DllImport(LibraryName)]
        public static extern void track_run(byte[] srcImg, float[] resultRect);
    }
}
