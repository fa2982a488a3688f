/*
 * Stores six on-screen control positions as X/Y pairs of short. Each coordinate must be a whole
 * number from -32768 to 32767, so any fractional part is lost when a position is stored here.
 */
namespace GameMain
{
    /// <summary>
    /// 用户自定义的摇杆布局（各控件的锚点坐标）
    /// </summary>
    public struct CustomSettings
    {
        public short LeftLookAnchoredPositionX;
        public short LeftLookAnchoredPositionY;

        public short RightLookAnchoredPositionX;
        public short RightLookAnchoredPositionY;

        public short LeftFireAnchoredPositionX;
        public short LeftFireAnchoredPositionY;

        public short RightFireAnchoredPositionX;
        public short RightFireAnchoredPositionY;

        public short LeftStickAnchoredPositionX;
        public short LeftStickAnchoredPositionY;

        public short RightStickAnchoredPositionX;
        public short RightStickAnchoredPositionY;
    }
}
