/*
 * Three unsigned values, one each for the Y, U and V channels.
 */
namespace com.zalbevia.f09.videocode
{
    public struct YUVData
    {
        public uint Y;
        public uint U;
        public uint V;
    }
}
