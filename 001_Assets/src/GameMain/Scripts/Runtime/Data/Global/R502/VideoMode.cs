/*
 * Byte-sized video states numbered from 1, so a default zero matches no member.
 */
namespace GameMain
{
    public enum VideoMode : byte
    {
        CompleteOpenVideo = 1,
        SendOpenVideoCommand = 2,
        SendCloseVideoCommand = 3,
        CompleteCloseVideo = 4,
    }
}
