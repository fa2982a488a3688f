/*
 * Decode states in the order START, PLAYING, STOP; START is the default zero.
 */
namespace com.zalbevia.f09.videocode
{
    public enum DecodeStatus
    {
        START = 0,
        PLAYING = 1,
        STOP = 2,
    }
}
