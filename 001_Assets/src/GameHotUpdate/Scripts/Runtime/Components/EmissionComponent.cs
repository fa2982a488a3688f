/*
 * Drives emission on a set of mesh renderers and toggles a separate bounding sphere. Each call
 * fills m_Materials again from the renderers' instance materials. It then either enables emission
 * with the color scaled by 2^10, tweens the emission color with DOTween, or kills or pauses those
 * tweens and turns emission off. ShowOrHideSphere shows or hides the sphere object and sets its
 * FogColor to red or clear.
 */
using DG.Tweening;
using UnityEngine;

namespace GameMain
{
    public class EmissionComponent : MonoBehaviour
    {
        private readonly string m_EmissionKeyPropertyName = "_EMISSION";
        private readonly string m_EmissionColorPropertyName = "_EmissionColor";

        [Header("自发光")]
        [SerializeField]
        private MeshRenderer[] m_MeshRenderer;
        /// <summary>
        /// Matches m_MeshRenderer by index, and slots for null renderers stay null. Start sizes it,
        /// or EnsureMaterials does when a public method runs first.
        /// </summary>
        private Material[] m_Materials; //会克隆一个材质

        /// <summary>
        /// This is an exponent, not a factor: colors are multiplied by 2^10, which is 1024.
        /// </summary>
        private readonly int m_Intensity = 10;

        [Header("包围盒")]
        [SerializeField]
        private MeshRenderer m_SphereMeshRenderer;
        private Material m_SphereMaterial;
        private readonly string m_SphereKeyPropertyName = "FogColor";

        private void Start()
        {
            if (m_MeshRenderer != null && m_MeshRenderer.Length > 0)
            {
                m_Materials = new Material[m_MeshRenderer.Length];
            }
        }
        /// <summary>
        /// Allocates the cache when a public method runs before Start. It also covers the case
        /// where Start found no renderers and left the cache null.
        /// </summary>
        private void EnsureMaterials()
        {
            if (m_Materials == null)
            {
                m_Materials = new Material[m_MeshRenderer.Length];
            }
        }
        public void ShowOrHideEmission(bool active, Color color)
        {
            if (m_MeshRenderer == null || m_MeshRenderer.Length == 0)
            {
                return;
            }
            EnsureMaterials();
            var length = m_MeshRenderer.Length;
            if (active)
            {
                // Example: the color (1, 0.5, 0) becomes (1024, 512, 0), with alpha 1.
                float intensity = Mathf.Pow(2, m_Intensity);
                Color setColor = new Color(color.r * intensity, color.g * intensity, color.b * intensity);

                for (int i = 0; i < length; i++)
                {
                    if (m_MeshRenderer[i] == null || m_MeshRenderer[i].material == null)
                    {
                        continue;
                    }
                    // Renderer.material returns this renderer's own material instance and creates
                    // it on first access, so the changes below affect only this object.
                    m_Materials[i] = m_MeshRenderer[i].material;

                    // Materials without an _EmissionColor property are skipped when emission is
                    // turned on.
                    if (!m_Materials[i].HasProperty(m_EmissionColorPropertyName))
                    {
                        continue;
                    }

                    m_Materials[i].globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                    m_Materials[i].EnableKeyword(m_EmissionKeyPropertyName);
                    m_Materials[i].SetColor(m_EmissionColorPropertyName, setColor);
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    if (m_MeshRenderer[i] == null || m_MeshRenderer[i].material == null)
                    {
                        continue;
                    }
                    m_Materials[i] = m_MeshRenderer[i].material;

                    // Turning emission off does not check for the property. It sets baked GI flags
                    // and a black emission color, and disables the _EMISSION keyword.
                    m_Materials[i].globalIlluminationFlags = MaterialGlobalIlluminationFlags.BakedEmissive;
                    m_Materials[i].SetColor(m_EmissionColorPropertyName, Color.black);
                    m_Materials[i].DisableKeyword(m_EmissionKeyPropertyName);
                }
            }
        }
        public Tween EmissionTween(Color color, float duration)
        {
            Tween tween = null;

            if (m_MeshRenderer == null || m_MeshRenderer.Length == 0)
            {
                return null;
            }
            EnsureMaterials();
            var length = m_MeshRenderer.Length;

            float intensity = Mathf.Pow(2, m_Intensity);
            Color setColor = new Color(color.r * intensity, color.g * intensity, color.b * intensity);

            for (int i = 0; i < length; i++)
            {
                if (m_MeshRenderer[i] == null || m_MeshRenderer[i].material == null)
                {
                    continue;
                }
                m_Materials[i] = m_MeshRenderer[i].material;

                if (!m_Materials[i].HasProperty(m_EmissionColorPropertyName))
                {
                    continue;
                }

                m_Materials[i].globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                m_Materials[i].EnableKeyword(m_EmissionKeyPropertyName);
                // Only the first material's tween is returned, and tweens on the other materials
                // run alongside it. TogglePauseOrKillEmissionTween reaches all of them by
                // material. The method returns null when no material qualifies.
                if (tween == null)
                {
                    tween = m_Materials[i].DOColor(setColor, m_EmissionColorPropertyName, duration).SetEase(Ease.Linear);
                }
                else
                {
                    m_Materials[i].DOColor(setColor, m_EmissionColorPropertyName, duration).SetEase(Ease.Linear);
                }
            }
            return tween;
        }
        public void TogglePauseOrKillEmissionTween(bool kill)
        {
            if (m_MeshRenderer == null || m_MeshRenderer.Length == 0)
            {
                return;
            }
            EnsureMaterials();
            var length = m_MeshRenderer.Length;
            for (int i = 0; i < length; i++)
            {
                if (m_MeshRenderer[i] == null || m_MeshRenderer[i].material == null)
                {
                    continue;
                }
                m_Materials[i] = m_MeshRenderer[i].material;

                if (kill)
                {
                    // DOKill stops the tweens that target this material, such as those from
                    // EmissionTween, before emission is reset to black and switched off.
                    m_Materials[i].DOKill();
                    m_Materials[i].globalIlluminationFlags = MaterialGlobalIlluminationFlags.BakedEmissive;
                    m_Materials[i].SetColor(m_EmissionColorPropertyName, Color.black);
                    m_Materials[i].DisableKeyword(m_EmissionKeyPropertyName);
                }
                else
                {
                    // This toggles pause rather than setting it, so calling the method twice
                    // resumes the tweens.
                    m_Materials[i].DOTogglePause();
                }
            }
        }
        public void ShowOrHideSphere(bool active)
        {
            if (m_SphereMeshRenderer == null)
            {
                return;
            }
            // Returns early when the sphere is already in the requested state, so the material
            // color is written only when the state changes.
            if (m_SphereMeshRenderer.gameObject.activeSelf == active)
            {
                return;
            }
            m_SphereMaterial = m_SphereMeshRenderer.material;
            if (active)
            {
                m_SphereMeshRenderer.gameObject.SetActive(true);
                m_SphereMaterial.SetColor(m_SphereKeyPropertyName, Color.red);
            }
            else
            {
                m_SphereMeshRenderer.gameObject.SetActive(false);
                m_SphereMaterial.SetColor(m_SphereKeyPropertyName, Color.clear);
            }
        }
    }
}
