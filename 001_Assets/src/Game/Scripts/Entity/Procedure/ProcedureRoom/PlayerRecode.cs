/*
 * Holds two integer counters, attckNumber and hitNumber, for one player's record.
 */
namespace GameMain
{
    public class PlayerRecode
    {
        public int attckNumber;
        public int hitNumber;
    }
}
