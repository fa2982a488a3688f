/*
 * Does no splash work of its own: the first update after entering changes to resource
 * initialization.
 */
using GameFramework.Fsm;
using GameFramework.Procedure;

namespace GameMain
{
    /// <summary>
    /// 闪屏流程。
    /// </summary>
    public class ProcedureSplash : ProcedureBase
    {
        public override bool UseNativeDialog
        {
            get
            {
                return true;
            }
        }

        protected override void OnUpdate(IFsm<IProcedureManager> procedureOwner, float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(procedureOwner, elapseSeconds, realElapseSeconds);

            // 单机模式：资源随程序发布，直接初始化资源
            ChangeState<ProcedureInitResources>(procedureOwner);
        }
    }
}
