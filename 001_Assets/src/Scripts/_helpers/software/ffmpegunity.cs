/*
 * Static pass-throughs that forward each call and its result unchanged to FFmpeg.AutoGen's ffmpeg
 * bindings.
 */
using FFmpeg.AutoGen;

namespace com.zalbevia.f09.videocode
{
    /// <summary>
    /// 解码用到的ffmpeg接口
    /// </summary>
    public static unsafe class ffmpegunity
    {
        public static void av_frame_free(AVFrame** frame) => ffmpeg.av_frame_free(frame);
        public static void av_free(void* ptr) => ffmpeg.av_free(ptr);
        public static int avcodec_close(AVCodecContext* avctx) => ffmpeg.avcodec_close(avctx);
        public static void avformat_close_input(AVFormatContext** s) => ffmpeg.avformat_close_input(s);
        public static void av_frame_unref(AVFrame* frame) => ffmpeg.av_frame_unref(frame);
        /// <summary>
        /// Returns 0 with a filled packet, or a negative code at end of stream, on an interrupted
        /// read or on another error; a filled packet must be released with av_packet_unref before
        /// the packet is reused.
        /// </summary>
        public static int av_read_frame(AVFormatContext* s, AVPacket* pkt) => ffmpeg.av_read_frame(s, pkt);
        public static int avcodec_send_packet(AVCodecContext* avctx, AVPacket* avpkt) => ffmpeg.avcodec_send_packet(avctx, avpkt);
        public static void av_packet_unref(AVPacket* pkt) => ffmpeg.av_packet_unref(pkt);
        /// <summary>
        /// Returns a negative EAGAIN code when the decoder needs another packet before it can
        /// output a frame.
        /// </summary>
        public static int avcodec_receive_frame(AVCodecContext* avctx, AVFrame* frame) => ffmpeg.avcodec_receive_frame(avctx, frame);
        /// <summary>
        /// Copies a hardware frame into a frame in system memory.
        /// </summary>
        public static int av_hwframe_transfer_data(AVFrame* dst, AVFrame* src, int flags) => ffmpeg.av_hwframe_transfer_data(dst, src, flags);
        public static AVDictionaryEntry* av_dict_get(AVDictionary* m, string key, AVDictionaryEntry* prev, int flags) => ffmpeg.av_dict_get(m, key, prev, flags);
    }
}
