/*
 * Plays an H264 video stream with MediaCodec decoding. Play writes an SDP description for the
 * given address and port to hw.sdp under persistentDataPath, overwriting it each time, then starts
 * the VideoDecoder on that file. Destroying the component stops decoding.
 */
using System;
using FFmpeg.AutoGen;
using UnityEngine;

namespace com.zalbevia.f09.videocode
{
    /// <summary>
    /// 安卓硬解码: ffmpeg使用MediaCodec硬件解码
    /// </summary>
    public class AndroidHardwareDecoder : MonoBehaviour
    {
        private readonly VideoDecoder m_Decoder = new VideoDecoder();

        public bool IsRunning => m_Decoder.isRunning;

        public void Play(string ip, int port, Action<byte[]> onFrame, Action<int, int> onSize, Action<DecodeStatus> onStatus, Action<string> onError)
        {
            string sdp_txt = string.Format("m=video {0} RTP/AVP 98\n", port)
                        + "a=rtpmap:98 H264/90000\n"
                        + "a=framerate=30  packetization-mode=1\n"
                        + "c=IN IP4 " + ip;
            string sdp_file = Application.persistentDataPath + "/hw.sdp";
            System.IO.File.WriteAllText(sdp_file, sdp_txt);
            // While a decode is already running, Run returns at once, so the new callbacks are
            // ignored even though the file has been rewritten.
            m_Decoder.Run(sdp_file, onFrame, onSize, onStatus, onError, AVHWDeviceType.AV_HWDEVICE_TYPE_MEDIACODEC);
        }

        public void Stop()
        {
            m_Decoder.Stop();
        }

        private void OnDestroy()
        {
            Stop();
        }
    }
}
