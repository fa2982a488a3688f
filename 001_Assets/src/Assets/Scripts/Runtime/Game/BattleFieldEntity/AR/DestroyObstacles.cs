/*
 * Shows a destroyable obstacle and applies the scale from its data; it has no per-frame behavior
 * of its own.
 */
namespace GameMain
{
    /// <summary>
    /// AR避障可摧毁障碍物实体
    /// </summary>
    public class DestroyObstacles : Entity
    {
        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            DestroyObstaclesData data = userData as DestroyObstaclesData;
            if (data != null)
            {
                CachedTransform.localScale = data.LocalScale;
            }
        }
    }
}
