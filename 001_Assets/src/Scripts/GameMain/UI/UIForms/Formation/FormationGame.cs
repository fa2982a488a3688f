/*
 * Game mode whose Shutdown closes the formation form if one is open.
 */
namespace GameMain
{
    /// <summary>
    /// 编队飞行：从菜单直接进入编队界面，返回时回到菜单。
    /// </summary>
    public class FormationGame : GameBase
    {
        public override void Shutdown()
        {
            GameEntry.UI.GetUIForm(UIFormId.FormationForm)?.Close(true);
        }
    }
}
