/*
 * Converts one 4:2:0 YUV frame per call into an RGB Color array on the GPU. resetWidthHeight sizes
 * the CPU arrays and compute buffers for a frame size. TransYUVToRGB then unpacks the bytes into
 * one Y/U/V record per pixel, uploads them with the frame size, dispatches the compute kernel, and
 * reads the colors back. GetRGBDatas hands out the resulting array. Every call after
 * resetWidthHeight works on that shared size state.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;

namespace com.zalbevia.f09.videocode
{
    public class AndroidGPUCodecCommponent : MonoBehaviour
    {
        [SerializeField]
        private ComputeShader yuv_to_rgb_cs;
        private int yuv_to_rgb_cs_handler;
        /// <summary>
        /// Holds one Color per pixel. It is reused for every frame and overwritten by each
        /// read-back.
        /// </summary>
        private Color[] rgb_buffers;
        /// <summary>
        /// Holds one record per pixel, each with that pixel's luma and its shared chroma pair. It
        /// is uploaded to yuvCBuffer in this layout.
        /// </summary>
        private YUVData[] yuv_datas;
        private ComputeBuffer yuvCBuffer, whCBuffer, rgbCBuffer, gpuDebugCBuffer;
        private int current_width, current_height;
        private long yLength;
        private uint[] wh_buffer = new uint[2];
        private uint[] gpuDebugb = new uint[100];
        private bool has_inited = false;

        void Awake()
        {
            yuv_to_rgb_cs = Resources.Load<ComputeShader>("VideoCodecMaterials/YUVToRGB");
            has_inited = false;
        }

        // Start is called before the first frame update
        void Start()
        {
            yuv_to_rgb_cs_handler = yuv_to_rgb_cs.FindKernel("CSMain");
        }

        private void changeInit(int width, int height)
        {
            // Work is done only when the size changes, so repeated calls with the same size keep
            // the existing arrays and GPU buffers.
            if (current_width != width || current_height != height) {
                has_inited = false;
                current_width = width;
                current_height = height;
                wh_buffer[0] = (uint)current_width;
                wh_buffer[1] = (uint)current_height;
                yLength = current_height * current_width;
                yuv_datas = new YUVData[current_width * current_height];
                rgb_buffers = new Color[width * height];
                // The old compute buffers are released before the new ones replace the references;
                // otherwise they would never be released.
                releaseBuffers();
                gpuDebugCBuffer = new ComputeBuffer(gpuDebugb.Length, sizeof(uint));
                yuvCBuffer = new ComputeBuffer(yuv_datas.Length, Marshal.SizeOf(typeof(YUVData)));
                whCBuffer = new ComputeBuffer(wh_buffer.Length, sizeof(uint));
                rgbCBuffer = new ComputeBuffer(rgb_buffers.Length, Marshal.SizeOf(typeof(Color)));
                has_inited = true;
            }
        }

        private void splitArray(byte[] buffer)
        {
            var loop = Parallel.For(0, current_height, (y) =>
            {
                for (int x = 0; x < current_width; x++)
                {
                    long index_y = (long)y * current_width + x;
                    // The chroma block starts after the full Y plane and holds interleaved U,V
                    // bytes, one pair per 2x2 pixel block. For width 4 and height 4, pixel (x=3,
                    // y=3) gives 16 + 1*4 + 1*2 = 22, so U is byte 22 and V is byte 23. The input
                    // must hold at least width*height*3/2 bytes.
                    long index_yuv = yLength + (long)y / 2 * current_width + (long)x / 2 * 2;
                    yuv_datas[index_y].Y = buffer[index_y];
                    yuv_datas[index_y].U = buffer[index_yuv];
                    yuv_datas[index_y].V = buffer[index_yuv + 1];
                }
            });

            while (!loop.IsCompleted)
                continue;
        }

        public void resetWidthHeight(int width, int height)
        {
            changeInit(width, height);
        }

        public bool HasInited { get { return has_inited; } }

        public void TransYUVToRGB(byte[] buffer)
        {
            // This silently does nothing until resetWidthHeight has sized the buffers.
            if (!has_inited) return;
            splitArray(buffer);
            whCBuffer.SetData(wh_buffer);
            yuvCBuffer.SetData(yuv_datas);
            yuv_to_rgb_cs.SetBuffer(yuv_to_rgb_cs_handler, "wh", whCBuffer);
            yuv_to_rgb_cs.SetBuffer(yuv_to_rgb_cs_handler, "YUVTexture", yuvCBuffer);
            yuv_to_rgb_cs.SetBuffer(yuv_to_rgb_cs_handler, "GPUDebugBuffer", gpuDebugCBuffer);
            yuv_to_rgb_cs.SetBuffer(yuv_to_rgb_cs_handler, "ResultTexture", rgbCBuffer);
            // The group counts are the frame size divided by 8 using integer division. For
            // 1920x1080 this gives 240 x 135 groups.
            yuv_to_rgb_cs.Dispatch(yuv_to_rgb_cs_handler, current_width / 8, current_height / 8, 1);
            gpuDebugCBuffer.GetData(gpuDebugb);
            // GetData waits for the GPU and copies the results into rgb_buffers, so the colors are
            // ready when this method returns.
            rgbCBuffer.GetData(rgb_buffers);
        }

        public Color[] GetRGBDatas()
        {
            if (!has_inited) return null;
            // This returns the shared array itself, so the next TransYUVToRGB overwrites what the
            // caller holds.
            return rgb_buffers;
        }

        private void releaseBuffers()
        {
            gpuDebugCBuffer?.Release();
            yuvCBuffer?.Release();
            whCBuffer?.Release();
            rgbCBuffer?.Release();
        }

        void OnDestroy()
        {
            // Clearing the flag first makes later TransYUVToRGB and GetRGBDatas calls no-ops after
            // the buffers are released.
            has_inited = false;
            releaseBuffers();
        }
    }
}
