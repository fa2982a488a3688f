/*
 * Unity layer numbers; 0 and 5 are the built-in Default and UI layers, and 8 to 10 are user
 * layers.
 */
namespace GameMain.Constant
{
    /// <summary>
    /// 层编号。
    /// </summary>
    public static class Layer
    {
        public const int DefaultLayerId = 0;
        public const int UILayerId = 5;
        public const int TargetableObjectLayerId = 8;
        public const int GroundLayerId = 9;
        public const int DeviceDroneLayerId = 10;
    }
}
