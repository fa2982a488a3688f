/*
 * Declares a procedure state whose only behaviour is reporting that it uses the native dialog.
 */
namespace GameMain
{
    /// <summary>
    /// 更新版本流程（热更新模式）。
    /// </summary>
    public class ProcedureUpdateVersion : ProcedureBase
    {
        public override bool UseNativeDialog
        {
            get
            {
                return true;
            }
        }
    }
}
