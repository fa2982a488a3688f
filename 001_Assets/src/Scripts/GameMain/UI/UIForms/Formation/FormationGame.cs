namespace GameMain
{
    /// <summary>
    /// 编队飞行：从菜单直接进入编队界面，返回时回到菜单。
    /// </summary>
    public class FormationGame : GameBase
    {
        /// <summary>
        /// 菜单在进入编队流程前打开编队界面；关闭过的界面会立即从对象池打开而找不到编队流程，此时在流程开始后再打开。
        /// </summary>
        public override void Initialize()
        {
            GameEntry.UI.OpenUIForm(UIFormId.FormationForm);
        }
    }
}
