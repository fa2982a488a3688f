// Part of the RenderHeads AVPro Video stand-in: reads a movie's duration from an MP4/MOV file's 'moov/mvhd'
// box (duration / timescale), the only media fact the plain player needs. Returns 0 when it can't tell.
using System;
using System.IO;

namespace RenderHeads.Media.AVProVideo
{
    internal static class Mp4Duration
    {
        public static double Read(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                using (var reader = new BinaryReader(stream))
                {
                    long moovEnd = FindBox(reader, "moov", stream.Length);
                    if (moovEnd < 0) return 0;
                    long mvhdEnd = FindBox(reader, "mvhd", moovEnd);
                    if (mvhdEnd < 0) return 0;
                    byte version = reader.ReadByte();
                    reader.ReadBytes(3);
                    if (version == 1) { reader.ReadBytes(16); uint scale = ReadUInt32(reader); ulong dur = ((ulong)ReadUInt32(reader) << 32) | ReadUInt32(reader); return scale == 0 ? 0 : (double)dur / scale; }
                    reader.ReadBytes(8);
                    uint timescale = ReadUInt32(reader);
                    uint duration = ReadUInt32(reader);
                    return timescale == 0 ? 0 : (double)duration / timescale;
                }
            }
            catch (Exception) { return 0; }
        }

        // Walks sibling boxes from the current position up to 'end'; leaves the reader at the found box's payload
        // and returns the box's end, or -1.
        private static long FindBox(BinaryReader reader, string type, long end)
        {
            Stream s = reader.BaseStream;
            while (s.Position + 8 <= end)
            {
                long start = s.Position;
                long size = ReadUInt32(reader);
                string name = new string(reader.ReadChars(4));
                if (size == 1) size = (long)(((ulong)ReadUInt32(reader) << 32) | ReadUInt32(reader));
                else if (size == 0) size = end - start;
                if (size < 8) return -1;
                if (name == type) return start + size;
                s.Position = start + size;
            }
            return -1;
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            if (b.Length < 4) throw new EndOfStreamException();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }
    }
}
