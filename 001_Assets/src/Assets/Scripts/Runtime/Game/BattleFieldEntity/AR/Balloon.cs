using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 气球实体，匀速上升
    /// </summary>
    public class Balloon : Entity
    {
        private BalloonData m_BalloonData;

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            m_BalloonData = userData as BalloonData;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            if (m_BalloonData == null)
            {
                return;
            }

            CachedTransform.localPosition += Vector3.up * m_BalloonData.Speed * elapseSeconds;
        }
    }
}
