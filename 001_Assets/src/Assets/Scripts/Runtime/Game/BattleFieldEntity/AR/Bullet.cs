/*
 * Moves a bullet on each update along its data's direction at its speed, in world space; without
 * BulletData it stays put.
 */
namespace GameMain
{
    /// <summary>
    /// 子弹实体，沿方向飞行
    /// </summary>
    public class Bullet : Entity
    {
        private BulletData m_BulletData;

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            m_BulletData = userData as BulletData;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            if (m_BulletData == null)
            {
                return;
            }

            // Direction is not normalized here, so a longer vector moves the bullet faster.
            CachedTransform.position += m_BulletData.Direction * m_BulletData.Speed * elapseSeconds;
        }
    }
}
