/*
 * Error codes; PLAYING is 0, so an unset code reads as PLAYING rather than OPEN_FAILED.
 */
namespace com.zalbevia.f09.videocode
{
    public enum ErrCode
    {
        PLAYING = 0,
        OPEN_FAILED = 1,
    }
}
