/*
 * Holds the byte codes for the drag input mode.
 */
namespace GameMain
{
    /// <summary>
    /// 拖动输入的模式(InputUtility.GetHorizontalAndVerticalValue的鼠标按下模式)
    /// </summary>
    public static class PlatformTypeEnum
    {
        public const byte Android_And_IPhone = 1;   //手机上单指拖动，电脑上按住左键拖动
    }
}
