/*
 * Opens an SDP-described stream for decoding, optionally with a hardware device. It allocates the
 * format context with an interrupt callback whose opaque value is an unmanaged flag, then opens
 * the input with the SDP demuxer and a protocol whitelist. It picks the best video stream, sets up
 * and opens its codec context, and records the codec name, frame size and pixel format. Interrupt
 * sets both the managed mask and that flag, so a blocking read can be stopped from another thread.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace com.zalbevia.f09.videocode
{
    public sealed unsafe partial class VideoStreamDecoder
    {
        // 中断回调读取的标记(非托管内存, 地址不会移动)
        private int* _shouldEnd;

        internal void _initDecoderWindows(string url, AVHWDeviceType HWDeviceType)
        {
            _openDecoder(url, HWDeviceType);
        }

        internal void _initDecoderAndroid(string url, AVHWDeviceType HWDeviceType)
        {
            _isAndroidHardCodec = HWDeviceType == AVHWDeviceType.AV_HWDEVICE_TYPE_MEDIACODEC;
            _openDecoder(url, HWDeviceType);
        }

        /// <summary>
        /// 打断阻塞中的读取
        /// </summary>
        internal void Interrupt()
        {
            should_end_mask = 1;
            if (_shouldEnd != null) *_shouldEnd = 1;
        }

        private void _openDecoder(string url, AVHWDeviceType HWDeviceType)
        {
            _shouldEnd = (int*)Marshal.AllocHGlobal(sizeof(int));
            *_shouldEnd = should_end_mask;
            _pFormatContext = ffmpeg.avformat_alloc_context();
            // The delegate is kept in a member so it stays referenced while native code holds its
            // pointer.
            interrupt_callback = FfmpegInterruptCB;
            _pFormatContext->interrupt_callback.callback = interrupt_callback;
            _pFormatContext->interrupt_callback.opaque = _shouldEnd;

            aif = ffmpeg.av_find_input_format("sdp");
            AVDictionary* options = null;
            ffmpeg.av_dict_set(&options, "protocol_whitelist", WHITE_LIST, 0);
            // avformat_open_input frees the context and nulls the pointer on failure, so the field
            // is updated only after success.
            var pFormatContext = _pFormatContext;
            is_blocking = true;
            int error = ffmpeg.avformat_open_input(&pFormatContext, url, aif, &options);
            is_blocking = false;
            ffmpeg.av_dict_free(&options);
            FFmpegHelper.ThrowExceptionIfError(error);
            _pFormatContext = pFormatContext;
            FFmpegHelper.ThrowExceptionIfError(ffmpeg.avformat_find_stream_info(_pFormatContext, null));

            AVCodec* codec = null;
            // The stream index is the non-negative result, and codec receives the matching
            // decoder.
            _streamIndex = FFmpegHelper.ThrowExceptionIfError(ffmpeg.av_find_best_stream(_pFormatContext, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0));
            _pCodecContext = ffmpeg.avcodec_alloc_context3(codec);
            if (HWDeviceType != AVHWDeviceType.AV_HWDEVICE_TYPE_NONE)
            {
                AVBufferRef* hwDeviceCtx = null;
                FFmpegHelper.ThrowExceptionIfError(ffmpeg.av_hwdevice_ctx_create(&hwDeviceCtx, HWDeviceType, null, null, 0));
                _hw_device_ctx = hwDeviceCtx;
                // The codec context takes its own reference, while _hw_device_ctx keeps the one
                // created here.
                _pCodecContext->hw_device_ctx = ffmpeg.av_buffer_ref(_hw_device_ctx);
            }
            FFmpegHelper.ThrowExceptionIfError(ffmpeg.avcodec_parameters_to_context(_pCodecContext, _pFormatContext->streams[_streamIndex]->codecpar));
            FFmpegHelper.ThrowExceptionIfError(ffmpeg.avcodec_open2(_pCodecContext, codec, null));

            CodecName = ffmpeg.avcodec_get_name(codec->id);
            FrameSize = new Size(_pCodecContext->width, _pCodecContext->height);
            PixelFormat = _pCodecContext->pix_fmt;

            _pPacket = ffmpeg.av_packet_alloc();
            _pFrame = ffmpeg.av_frame_alloc();
            _receivedFrame = ffmpeg.av_frame_alloc();
        }
    }
}
