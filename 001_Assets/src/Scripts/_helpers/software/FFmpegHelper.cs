/*
 * Turns FFmpeg error codes into text through a 1024-byte stack buffer and throws on negative
 * codes; non-negative codes pass through, so a result such as a stream index can be used inline.
 */
using System;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace com.zalbevia.f09.videocode
{
    internal static unsafe class FFmpegHelper
    {
        public static string av_strerror(int error)
        {
            var bufferSize = 1024;
            var buffer = stackalloc byte[bufferSize];
            ffmpeg.av_strerror(error, buffer, (ulong)bufferSize);
            return Marshal.PtrToStringAnsi((IntPtr)buffer);
        }

        public static int ThrowExceptionIfError(int error)
        {
            if (error < 0) throw new ApplicationException(av_strerror(error));
            return error;
        }
    }
}
