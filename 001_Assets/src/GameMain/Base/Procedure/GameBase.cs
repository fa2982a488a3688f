/*
 * Base for gameplay modes, with empty initialize, per-frame update and shutdown hooks that
 * subclasses override as needed.
 */
namespace GameMain
{
    /// <summary>
    /// 编队流程中的玩法（编队飞行、单机编程、多机编程），进入流程时初始化，离开流程时关闭。
    /// </summary>
    public abstract class GameBase
    {
        public virtual void Initialize()
        {
        }

        public virtual void Update(float elapseSeconds, float realElapseSeconds)
        {
        }

        public virtual void Shutdown()
        {
        }
    }
}
