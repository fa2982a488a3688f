/*
 * Implements a stone door (wind wall) that blocks the drone until it is activated. Flyable reports
 * m_Activated, and the box collider is enabled whenever the door is not activated.
 * StoneDoorInteractionAnimation is the entry point for changing state. Activating fades the
 * particle tints to transparent and raises the mesh emission in one DOTween sequence. Deactivating
 * kills that sequence and restores the stored particle colors and the default emission.
 * OnEditorInitBlockGroup collects the renderers and records each particle material's tint, so
 * there are colors to restore.
 */
using DG.Tweening;
using DroneProgramming;
using UnityEngine;
namespace LevelProgramming
{
    /// <summary>
    /// 唤风石(石门)
    /// </summary>
    public class StoneDoorBlock : BlockGroup
    {
        [Space(5f)]
        [SerializeField] MeshRenderer m_MeshRenderer;                   //网格渲染组件
        /// <summary>
        /// Parallel arrays: index i of the colors belongs to renderer i, and the editor setup
        /// records each color.
        /// </summary>
        [SerializeField] ParticleSystemRenderer[] m_ParticleSystemRenderers;//特效渲染组件
        [SerializeField] Color[] m_ParticleSystemRendererColors;        //粒子网格(未激活)颜色
        [Space(5f)]
        [SerializeField] BoxCollider m_BoxCollider;                     //碰撞盒
        private bool m_Activated = false;
        /// <summary>
        /// Groups all the fades of one hide, so a single Kill stops them together.
        /// </summary>
        private Sequence m_ParticleColorSequence;                       //粒子ps颜色渐变
        /// <summary>
        /// The drone can pass only once the door has been activated.
        /// </summary>
        public override bool Flyable { get { return m_Activated; } }
        protected override void InitializeProperties()
        {
            m_Activated = false;
            // Re-enabling the collider makes the door solid again after an earlier activation.
            m_BoxCollider.enabled = true;
            if (m_MeshRenderer == null || m_ParticleSystemRenderers == null || m_ParticleSystemRendererColors == null)
            {
                Debug.LogError(name + "的石门组件中的网格组件、特效网格组件、特效颜色已丢失!");
                return;
            }
        }
        public override void ResetBlockProperties()
        {
            m_Activated = false;
            m_BoxCollider.enabled = true;
            base.ResetBlockProperties();
        }
        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            base.UpdateInteractionPerformance(direction, ref keepMoving);
            // The base result is overwritten with Flyable, so the drone stops at a closed door.
            keepMoving = Flyable;
        }
        /// <summary>
        /// airWall
        /// </summary>
        /// <param name="activated">激活(True -> 隐藏风墙)</param>
        /// <param name="duration">持续时间(submitPuzzle -> time)</param>
        /// <param name="emissionKeyPropertyName">发光属性名(_Emission)</param>
        /// <param name="emissionColorPropertyName">发光颜色属性名(_EmissionColor)</param>
        /// <param name="defaultColor">默认颜色(黑色)</param>
        /// <param name="emissionColor">发光颜色</param>
        public void StoneDoorInteractionAnimation(bool activated, float duration, string emissionKeyPropertyName, string emissionColorPropertyName, Color defaultColor, Color emissionColor)
        {
            m_Activated = activated;
            // The collider is always the opposite of the activation state.
            m_BoxCollider.enabled = !activated;
            if (m_Activated)    //hide
            {
                HideWindWall(duration, emissionKeyPropertyName, emissionColorPropertyName, emissionColor);
            }
            else
            {
                InitWindWall(emissionKeyPropertyName, emissionColorPropertyName, defaultColor);
            }
        }
        /// <summary>
        /// 初始化风墙
        /// </summary>
        private void InitWindWall(string emissionKeyPropertyName, string emissionColorPropertyName, Color defaultColor)
        {
            m_ParticleColorSequence?.Kill();
            m_ParticleColorSequence = null;

            // The loop length comes from the colors array, or is 0 when either array is null; the
            // renderers array is indexed with the same i, so it must be at least as long.
            int length = m_ParticleSystemRenderers == null || m_ParticleSystemRendererColors == null ? 0 : m_ParticleSystemRendererColors.Length;
            string tintColorPropertyName = "_TintColor";
            for (int i = 0; i < length; i++)
            {
                // Unity's bool conversion skips renderers that are missing or destroyed; reading
                // material gives a per-renderer instance.
                if (m_ParticleSystemRenderers[i] && m_ParticleSystemRenderers[i].material)
                {
                    Material material = m_ParticleSystemRenderers[i].material;
                    if (!material.HasProperty(tintColorPropertyName))
                    {
                        Debug.LogError(name + "中的特效材质不存在" + tintColorPropertyName + "属性!");
                        continue;
                    }
                    // Restores the tint recorded in the editor.
                    material.SetColor(tintColorPropertyName, m_ParticleSystemRendererColors[i]);
                }
            }
            if (m_MeshRenderer && m_MeshRenderer.material)
            {
                Material material = m_MeshRenderer.material;
                if (!material.HasProperty(emissionColorPropertyName))
                {
                    Debug.LogError(name + "自身材质中不存在" + emissionColorPropertyName + "属性!");
                    // This return only skips the mesh emission reset; the particle tints have
                    // already been restored.
                    return;
                }
                // The keyword is disabled and the color set back to default, so emission is off
                // and the next hide starts from default.
                material.DisableKeyword(emissionKeyPropertyName);
                material.SetColor(emissionColorPropertyName, defaultColor);
            }

        }
        /// <summary>
        /// 隐藏风墙
        /// </summary>
        private void HideWindWall(float duration, string emissionKeyPropertyName, string emissionColorPropertyName, Color emissionColor)
        {
            m_ParticleColorSequence?.Kill();
            // Any earlier sequence is killed first, so two calls never tween the same colors at
            // the same time.
            m_ParticleColorSequence = DOTween.Sequence();

            int length = m_ParticleSystemRenderers == null || m_ParticleSystemRendererColors == null ? 0 : m_ParticleSystemRendererColors.Length;
            string tintColor = "_TintColor";
            for (int i = 0; i < length; i++)
            {
                if (m_ParticleSystemRenderers[i] && m_ParticleSystemRenderers[i].material)
                {
                    Material material = m_ParticleSystemRenderers[i].material;
                    if (!material.HasProperty(tintColor))
                    {
                        Debug.LogError(name + "中的特效材质不存在" + tintColor + "属性!");
                        continue;
                    }
                    Color endValue = m_ParticleSystemRendererColors[i];
                    // Keeps the stored RGB and targets alpha 0, for example (1, 0.5, 0.2, 0.8)
                    // fades to (1, 0.5, 0.2, 0).
                    endValue.a = 0f;
                    // Inserting at time 0 makes every fade in the sequence run in parallel over
                    // the same duration.
                    m_ParticleColorSequence.Insert(0f, material.DOColor(endValue, tintColor, duration).SetEase(Ease.Linear));
                }
            }
            if (m_MeshRenderer && m_MeshRenderer.material)
            {
                Material material = m_MeshRenderer.material;
                if (!material.HasProperty(emissionColorPropertyName))
                {
                    Debug.LogError(name + "自身材质中不存在" + emissionColorPropertyName + "属性!");
                    return;
                }
                // The keyword is enabled before the tween, so the emission rise is visible from
                // the start; it uses InExpo while the particles fade linearly.
                material.EnableKeyword(emissionKeyPropertyName);
                m_ParticleColorSequence.Insert(0f, material.DOColor(emissionColor, emissionColorPropertyName, duration).SetEase(Ease.InExpo));
            }
        }
        public override void OnEditorInitBlockGroup(BlockGroup centerBlock, BlockGroup endBlock)
        {
            base.OnEditorInitBlockGroup(centerBlock, endBlock);
            m_MeshRenderer = GetComponentInChildren<MeshRenderer>();
            // Like GetComponentInChildren above, this searches this object and its active
            // descendants.
            m_ParticleSystemRenderers = GetComponentsInChildren<ParticleSystemRenderer>();
            int length = m_ParticleSystemRenderers.Length;
            m_ParticleSystemRendererColors = new Color[length];
            string tintColor = "_TintColor";
            for (int i = 0; i < length; i++)
            {
                // sharedMaterial reads the asset material in the editor without creating an
                // instance.
                Material material = m_ParticleSystemRenderers[i].sharedMaterial;
                // A material without _TintColor leaves its slot at the default all-zero Color.
                if (material.HasProperty(tintColor))
                {
                    m_ParticleSystemRendererColors[i] = material.GetColor(tintColor);
                }
            }
        }
    }
}
