/*
 * Counts how long an effect has been shown and hides it once KeepTime is reached.
 */
namespace GameMain
{
    /// <summary>
    /// 特效实体，保持时间到后隐藏
    /// </summary>
    public class Effect : Entity
    {
        private float m_ElapseSeconds = 0f;

        private EffectData m_EffectData;

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            m_EffectData = userData as EffectData;
            // Reset on each show, so a reused instance starts timing from zero.
            m_ElapseSeconds = 0f;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            m_ElapseSeconds += elapseSeconds;
            // Without EffectData this code never hides the effect.
            if (m_EffectData != null && m_ElapseSeconds >= m_EffectData.KeepTime)
            {
                GameEntry.Entity.HideEntity(this);
            }
        }
    }
}
