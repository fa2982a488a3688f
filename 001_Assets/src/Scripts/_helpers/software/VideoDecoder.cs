/*
 * Runs decoding on one background thread per Run. The thread opens the stream with
 * VideoStreamDecoder, converts every decoded frame with swscale to packed RGB24 at the size found
 * when opening, and hands a new array to onFrame. Status moves to START, then PLAYING at the first
 * frame, then STOP when the thread ends. Only START is reported on the caller's thread; the other
 * statuses and all frames arrive on the decode thread. Stop raises a flag and interrupts blocking
 * reads, and the thread frees everything in its finally block.
 */
using System;
using System.Threading;
using FFmpeg.AutoGen;

namespace com.zalbevia.f09.videocode
{
    /// <summary>
    /// ffmpeg软解码: 在子线程读取sdp描述的视频流, 解码后转成RGB24回调
    /// </summary>
    public unsafe class VideoDecoder
    {
        public bool isRunning { get; private set; }
        public DecodeStatus decodeStatus = DecodeStatus.STOP;

        private Thread m_DecodeThread;
        private VideoStreamDecoder m_StreamDecoder;
        private volatile bool m_StopRequested;

        public void Run(string sdpPath, Action<byte[]> onFrame, Action<int, int> onSize, Action<DecodeStatus> onStatus, Action<string> onError,
            AVHWDeviceType hwDeviceType = AVHWDeviceType.AV_HWDEVICE_TYPE_NONE)
        {
            // A second Run while the thread lives returns at once; isRunning is cleared only as
            // the thread ends.
            if (isRunning) return;
            isRunning = true;
            m_StopRequested = false;
            decodeStatus = DecodeStatus.START;
            onStatus?.Invoke(decodeStatus);
            m_DecodeThread = new Thread(() => Decode(sdpPath, hwDeviceType, onFrame, onSize, onStatus, onError)) { IsBackground = true };
            m_DecodeThread.Start();
        }

        public void Stop()
        {
            m_StopRequested = true;
            m_StreamDecoder?.Interrupt();
        }

        private void Decode(string sdpPath, AVHWDeviceType hwDeviceType, Action<byte[]> onFrame, Action<int, int> onSize, Action<DecodeStatus> onStatus, Action<string> onError)
        {
            SwsContext* swsContext = null;
            try
            {
                m_StreamDecoder = new VideoStreamDecoder(sdpPath, hwDeviceType);
                // Stop may have come while the constructor was still blocking and m_StreamDecoder
                // was still null, so the interrupt is repeated on the new decoder.
                if (m_StopRequested) m_StreamDecoder.Interrupt();
                int width = m_StreamDecoder.FrameSize.Width;
                int height = m_StreamDecoder.FrameSize.Height;
                onSize?.Invoke(width, height);

                AVPixelFormat srcFormat = AVPixelFormat.AV_PIX_FMT_NONE;
                while (!m_StopRequested)
                {
                    // a live stream goes on past a packet the decoder refuses (a slice before the first parameter sets)
                    if (!m_StreamDecoder.TryDecodeNextFrame(out AVFrame frame)) continue;
                    // The scaler is rebuilt only when the pixel format changes, taking the source
                    // size from the current frame; the output size stays the size found when
                    // opening.
                    if (swsContext == null || srcFormat != (AVPixelFormat)frame.format)
                    {
                        if (swsContext != null) ffmpeg.sws_freeContext(swsContext);
                        srcFormat = (AVPixelFormat)frame.format;
                        swsContext = ffmpeg.sws_getContext(frame.width, frame.height, srcFormat, width, height,
                            AVPixelFormat.AV_PIX_FMT_RGB24, ffmpeg.SWS_FAST_BILINEAR, null, null, null);
                    }

                    // A fresh array is made per frame, with width * 3 bytes per row and no
                    // padding: 1280x720 gives 2,764,800 bytes.
                    byte[] rgb = new byte[width * height * 3];
                    fixed (byte* pRgb = rgb)
                    {
                        var dstData = new byte*[] { pRgb, null, null, null };
                        var dstLinesize = new int[] { width * 3, 0, 0, 0 };
                        ffmpeg.sws_scale(swsContext, frame.data.ToArray(), frame.linesize.ToArray(), 0, frame.height, dstData, dstLinesize);
                    }

                    if (decodeStatus == DecodeStatus.START)
                    {
                        decodeStatus = DecodeStatus.PLAYING;
                        onStatus?.Invoke(decodeStatus);
                    }
                    onFrame?.Invoke(rgb);
                }
            }
            catch (Exception e)
            {
                // After Stop, the failure of the interrupted read is not reported.
                if (!m_StopRequested)
                {
                    onError?.Invoke(e.Message);
                }
            }
            finally
            {
                try
                {
                    if (swsContext != null) ffmpeg.sws_freeContext(swsContext);
                    m_StreamDecoder?.Dispose();
                }
                catch (Exception e)
                {
                    onError?.Invoke(e.Message);
                }
                m_StreamDecoder = null;
                // isRunning is false before STOP is sent, so Run may be called from the STOP
                // callback.
                isRunning = false;
                if (decodeStatus != DecodeStatus.STOP)
                {
                    decodeStatus = DecodeStatus.STOP;
                    onStatus?.Invoke(decodeStatus);
                }
            }
        }
    }
}
