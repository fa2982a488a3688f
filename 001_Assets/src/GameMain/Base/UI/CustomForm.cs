namespace GameMain
{
    /// <summary>
    /// 自定义界面基类（编程、视频等全屏界面）。
    /// </summary>
    public abstract class CustomForm : UGuiForm
    {
    }
}
