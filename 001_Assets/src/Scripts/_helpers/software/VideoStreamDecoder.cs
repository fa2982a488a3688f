/*
 * Wraps FFmpeg demuxing and decoding of one input URL behind a per-platform dispatch. The
 * constructor, Dispose and TryDecodeNextFrame each pick the Android method on Android and a shared
 * method on Windows, macOS, iOS and Linux. Each decode call reads packets until one belongs to
 * _streamIndex, sends it to the codec, and repeats while the codec answers EAGAIN; hardware frames
 * are then copied into _receivedFrame. The returned frame is a struct copy whose buffers still
 * belong to _pFrame or _receivedFrame, and those buffers are released at the start of the next
 * call. A static interrupt callback reads an end flag, and is_blocking marks when a read is in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using AOT;
using FFmpeg.AutoGen;

namespace com.zalbevia.f09.videocode
{
    public sealed unsafe partial class VideoStreamDecoder : IDisposable
    {
        /* android */
        internal bool _isAndroidHardCodec = false;
        internal AVFrame* _androidHwFrame;

        internal void _disposeAndroid()
        {
            // av_frame_free and avformat_close_input take pointer-to-pointer arguments, so locals
            // holding the field values are passed.
            AVFrame* frame = _pFrame;
            ffmpegunity.av_frame_free(&frame);
            ffmpegunity.av_free(_pPacket);
            ffmpegunity.avcodec_close(_pCodecContext);
            AVFormatContext* formatContext = _pFormatContext;
            ffmpegunity.avformat_close_input(&formatContext);
        }

        internal bool _TryDecodeNextFrameAndroid(out AVFrame frame)
        {
            // Releasing the previous call's buffers here ends the life of the frame returned last
            // time.
            ffmpegunity.av_frame_unref(_pFrame);
            ffmpegunity.av_frame_unref(_receivedFrame);
            int error;
            do
            {
                try
                {
                    do
                    {
                        // is_blocking is true only while av_read_frame runs, and GetBlockStatus
                        // exposes it.
                        is_blocking = true;
                        error = ffmpegunity.av_read_frame(_pFormatContext, _pPacket);
                        is_blocking = false;
                        // End of stream returns false with a copy of the already unreferenced
                        // _pFrame.
                        if (error == ffmpeg.AVERROR_EOF)
                        {
                            frame = *_pFrame;
                            return false;
                        }

                        // Any other read error goes to ThrowExceptionIfError; packets from other
                        // streams are skipped by the loop condition.
                        FFmpegHelper.ThrowExceptionIfError(error);
                    } while (_pPacket->stream_index != _streamIndex);

                    // A send error ends the call with false rather than an exception.
                    error = ffmpegunity.avcodec_send_packet(_pCodecContext, _pPacket);
                    if (error != 0)
                    {
                        frame = *_pFrame;
                        return false;
                    }
                }
                finally
                {
                    // The packet is unreferenced on every path, including the early returns above.
                    ffmpegunity.av_packet_unref(_pPacket);
                }

                // EAGAIN means the decoder needs more input, so the outer loop reads another
                // packet.
                error = ffmpegunity.avcodec_receive_frame(_pCodecContext, _pFrame);
            } while (error == ffmpeg.AVERROR(ffmpeg.EAGAIN));

            FFmpegHelper.ThrowExceptionIfError(error);

            // A frame whose format differs from PixelFormat is treated as a hardware frame and
            // copied to system memory in _receivedFrame.
            if (_pFrame->format != (int)PixelFormat) // this is targeting usage of hardware codec
            {
                FFmpegHelper.ThrowExceptionIfError(ffmpegunity.av_hwframe_transfer_data(_receivedFrame, _pFrame, 0));
                frame = *_receivedFrame;
            }
            else
            {
                frame = *_pFrame;
            }
            return true;
        }

        /* window */
        internal void _disposeWindows()
        {
            AVFrame* frame = _pFrame;
            ffmpegunity.av_frame_free(&frame);
            ffmpegunity.av_free(_pPacket);
            ffmpegunity.avcodec_close(_pCodecContext);
            AVFormatContext* formatContext = _pFormatContext;
            ffmpegunity.avformat_close_input(&formatContext);
        }

        internal bool _TryDecodeNextFrameWindows(out AVFrame frame)
        {
            ffmpegunity.av_frame_unref(_pFrame);
            ffmpegunity.av_frame_unref(_receivedFrame);
            int error;
            do
            {
                try
                {
                    do
                    {
                        is_blocking = true;
                        error = ffmpegunity.av_read_frame(_pFormatContext, _pPacket);
                        is_blocking = false;
                        if (error == ffmpeg.AVERROR_EOF)
                        {
                            frame = *_pFrame;
                            return false;
                        }
                         
                        FFmpegHelper.ThrowExceptionIfError(error);
                    } while (_pPacket->stream_index != _streamIndex);

                    error = ffmpegunity.avcodec_send_packet(_pCodecContext, _pPacket);
                    if (error != 0)
                    {
                        frame = *_pFrame;
                        return false;
                    }
                }
                finally
                {
                    ffmpegunity.av_packet_unref(_pPacket);
                }

                error = ffmpegunity.avcodec_receive_frame(_pCodecContext, _pFrame);
            } while (error == ffmpeg.AVERROR(ffmpeg.EAGAIN));

            FFmpegHelper.ThrowExceptionIfError(error);

            // Here a hardware frame is detected by a device context on the codec context, not by
            // pixel format.
            if (_pCodecContext->hw_device_ctx != null) // this is targeting usage of hardware codec
            {
                FFmpegHelper.ThrowExceptionIfError(ffmpegunity.av_hwframe_transfer_data(_receivedFrame, _pFrame, 0));
                frame = *_receivedFrame;
            }
            else
            {
                frame = *_pFrame;
            }
            return true;
        }


        private AVBufferRef* _hw_device_ctx;
        private AVCodecContext* _pCodecContext;
        private AVFormatContext* _pFormatContext;
        private int _streamIndex;
        private AVFrame* _pFrame;
        private AVFrame* _receivedFrame;
        private AVPacket* _pPacket;

        #region interrupt

        /// <summary>
        /// Integer the interrupt callback compares with 1.
        /// </summary>
        public int SetShouldEndMask { get => should_end_mask; set => should_end_mask = value; }
        public bool GetBlockStatus { get => is_blocking;}

        private int should_end_mask = 0;
        private bool is_blocking = false;
        private AVIOInterruptCB_callback interrupt_callback;

        /// <summary>
        /// Static and marked MonoPInvokeCallback so native code can call it under AOT compilation.
        /// It returns -1 when the int at should_end equals 1, which FFmpeg treats as a request to
        /// abort blocking I/O, and 0 otherwise.
        /// </summary>
        [MonoPInvokeCallback(typeof(AVIOInterruptCB_callback))]
        unsafe private static int FfmpegInterruptCB(void* should_end)
        {
            if (*((int*)should_end) == 1) { return -1; }
            return 0;
        }

        private AVInputFormat* aif;

        #endregion

        public string CodecName { get; private set; }
        public Size FrameSize { get; private set; }
        public AVPixelFormat PixelFormat { get; private set; }

        private static string WHITE_LIST = "file,rtp,udp";

        public VideoStreamDecoder(string url, AVHWDeviceType HWDeviceType = AVHWDeviceType.AV_HWDEVICE_TYPE_NONE)
        {
            // Desktop, iOS and Linux share one init and Android has its own; on any other platform
            // the constructor initialises nothing.
            switch (UnityEngine.Application.platform)
            {
                case UnityEngine.RuntimePlatform.OSXEditor:
                case UnityEngine.RuntimePlatform.OSXPlayer:
                case UnityEngine.RuntimePlatform.WindowsPlayer:
                case UnityEngine.RuntimePlatform.WindowsEditor:
                case UnityEngine.RuntimePlatform.IPhonePlayer:
                case UnityEngine.RuntimePlatform.LinuxPlayer:
                    {
                        _initDecoderWindows(url, HWDeviceType);
                        break;
                    }
                case UnityEngine.RuntimePlatform.Android:
                    {
                        _initDecoderAndroid(url, HWDeviceType);
                        break;
                    }
            }
        }

        public void Dispose()
        {
            switch (UnityEngine.Application.platform)
            {
                case UnityEngine.RuntimePlatform.OSXEditor:
                case UnityEngine.RuntimePlatform.OSXPlayer:
                case UnityEngine.RuntimePlatform.WindowsEditor:
                case UnityEngine.RuntimePlatform.WindowsPlayer:
                case UnityEngine.RuntimePlatform.IPhonePlayer:
                case UnityEngine.RuntimePlatform.LinuxPlayer:
                    {
                        _disposeWindows();
                        break;
                    }
                case UnityEngine.RuntimePlatform.Android:
                    {
                        _disposeAndroid();
                        break;
                    }
            }
        }

        /// <summary>
        /// Other platforms get an empty frame and false.
        /// </summary>
        public bool TryDecodeNextFrame(out AVFrame frame)
        {
           
            if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer
                || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.LinuxPlayer)
            {
                return _TryDecodeNextFrameWindows(out frame);
            }
            else if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android )
            {
                return _TryDecodeNextFrameAndroid(out frame);
            }
            frame = new AVFrame();
            return false;
        }

        public IReadOnlyDictionary<string, string> GetContextInfo()
        {
            AVDictionaryEntry* tag = null;
            var result = new Dictionary<string, string>();
            // An empty key with AV_DICT_IGNORE_SUFFIX matches every entry, and passing the
            // previous tag continues after it, so the loop visits all metadata.
            while ((tag = ffmpegunity.av_dict_get(_pFormatContext->metadata, "", tag, ffmpeg.AV_DICT_IGNORE_SUFFIX)) != null)
            {
                var key = Marshal.PtrToStringAnsi((IntPtr)tag->key);
                var value = Marshal.PtrToStringAnsi((IntPtr)tag->value);
                // Dictionary.Add throws if a key appears twice.
                result.Add(key, value);
            }

            return result;
        }
    }
}
