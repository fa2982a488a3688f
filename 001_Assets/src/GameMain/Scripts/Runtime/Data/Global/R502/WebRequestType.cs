/*
 * Request method kept in a byte; Get is 0, so it is the default.
 */
namespace GameMain
{
    public enum WebRequestType : byte
    {
        Get = 0,
        Post = 1,
    }
}
