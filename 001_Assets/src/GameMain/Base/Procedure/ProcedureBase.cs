/*
 * Adds to the framework procedure an abstract native-dialog flag; ProcedureBattle,
 * ProcedureDriving, ProcedureDrivingAR and ProcedureChangeScene all return false.
 */
namespace GameMain
{
    /// <summary>
    /// 流程基类。
    /// </summary>
    public abstract class ProcedureBase : GameFramework.Procedure.ProcedureBase
    {
        /// <summary>
        /// 获取流程是否使用原生对话框。
        /// </summary>
        /// <remarks>在一些特殊的流程（如游戏逻辑对话框资源更新完成前的流程）中，可以考虑调用原生对话框进行消息提示行为。</remarks>
        public abstract bool UseNativeDialog
        {
            get;
        }
    }
}
