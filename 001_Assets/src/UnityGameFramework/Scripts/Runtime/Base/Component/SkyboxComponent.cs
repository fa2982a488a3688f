/*
 * Switches the scene between a day look and a night look by applying one of two serialized presets
 * to the render settings, the two directional lights, a fog object, the ground and building
 * material colors, and then re-rendering the reflection probe. Index 0 of the preset array is day
 * and index 1 is night. ShowOrHideGrid toggles the ground object, which also decides whether a
 * later switch can recolor the ground.
 */
using System;
using UnityEngine;

namespace GameMain
{
    public class SkyboxComponent : MonoBehaviour
    {
        [SerializeField] private Transform m_Ground;

        [Header("光源")] [SerializeField] [Tooltip("主光源")]
        private Light m_DirectionalLight;

        [SerializeField] [Tooltip("副光源，即Directional Light (1)")]
        private Light m_SubDirectionalLight;

        [Header("场景物体")] [SerializeField] private GameObject m_MechaFog;
        [SerializeField] private ReflectionProbe m_ReflectionProbe;
        [SerializeField] private MeshRenderer m_MechaGround;
        [SerializeField] private MeshRenderer[] m_Buildings;

        /// <summary>
        /// Materials whose shader lacks these color properties are left untouched, because every
        /// SetColor call below is guarded by HasProperty.
        /// </summary>
        private readonly string m_LitBaseColorProperty = "_BaseColor";
        private readonly string m_AlphaBlendedTintColorProperty = "_TintColor";

        /// <summary>
        /// 日夜属性值
        /// </summary>
        [Header("白天/黑夜属性值")] [SerializeField]
        private SkyboxProperties[] m_SkyboxProperties = new[]
        {
            new SkyboxProperties()
            {
                // These defaults leave Skybox null, so unless it is assigned in the Inspector,
                // switching sets RenderSettings.skybox to no material.
                DirectionalLightIntensity = 2f,
                SubDirectionalLightIntensity = 0.5f,
                DirectionalLightColor = new Color(1, 0.9804f, 0.9294f),
                SubDirectionalLightColor = new Color(1, 0.9804f, 0.9294f),
                ShowSubDirectionalLight = true,
                ShowMechaFog = true,
                GroundColor = new Color(0, 0.2353f, 0.5294f),
                MechaGroundColor = new Color(0.9922f, 0.9373f, 1),
                BuildingsColor = new Color(0.6431f, 0.6431f, 0.6431f),
                Fog = true
            },
            new SkyboxProperties()
            {
                DirectionalLightIntensity = 0.7f,
                SubDirectionalLightIntensity = 0.35f,
                DirectionalLightColor = new Color(0.8902f, 0.9725f, 1),
                SubDirectionalLightColor = new Color(0.8902f, 0.9725f, 1),
                ShowSubDirectionalLight = true,
                ShowMechaFog = false,
                GroundColor = new Color(0.8431f, 0.9137f, 1),
                MechaGroundColor = new Color(0, 0, 0),
                BuildingsColor = new Color(0, 0, 0),
                Fog = false
            }
        };


        /// <summary>
        /// Serializable so each preset can be edited in the Inspector as one element of
        /// m_SkyboxProperties.
        /// </summary>
        [Serializable]
        private struct SkyboxProperties
        {
            public Material Skybox;
            public float DirectionalLightIntensity;
            public float SubDirectionalLightIntensity;
            public Color DirectionalLightColor;
            public Color SubDirectionalLightColor;
            public bool ShowSubDirectionalLight;
            public bool ShowMechaFog;
            public Color GroundColor;
            public Color MechaGroundColor;
            public Color BuildingsColor;
            public bool Fog;
        }

        /// <summary>
        /// 切换天空盒资源。
        /// </summary>
        /// <param name="night">是否切换到黑夜。</param>
        public void SwitchToDayOrNight(bool night = false)
        {
            // With fewer than two presets nothing changes at all. Entries past index 1 are never
            // read.
            if (m_SkyboxProperties == null || m_SkyboxProperties.Length < 2)
            {
                return;
            }

            // Copies the struct, so nothing done below alters the stored preset.
            SkyboxProperties skyboxProperties = night ? m_SkyboxProperties[1] : m_SkyboxProperties[0];

            RenderSettings.skybox = skyboxProperties.Skybox;
            RenderSettings.fog = skyboxProperties.Fog;
            // Intensity and color are applied only when both lights are assigned. If either is
            // missing, neither light is changed here.
            if (m_DirectionalLight && m_SubDirectionalLight)
            {
                m_DirectionalLight.intensity = skyboxProperties.DirectionalLightIntensity;
                m_SubDirectionalLight.intensity = skyboxProperties.SubDirectionalLightIntensity;
                m_DirectionalLight.color = skyboxProperties.DirectionalLightColor;
                m_SubDirectionalLight.color = skyboxProperties.SubDirectionalLightColor;
            }

            // Visibility is handled separately from the check above, so the sub light is still
            // shown or hidden even when the main light is unassigned.
            if (m_SubDirectionalLight)
            {
                m_SubDirectionalLight.gameObject.SetActive(skyboxProperties.ShowSubDirectionalLight);
            }

            if (m_MechaFog)
            {
                m_MechaFog.SetActive(skyboxProperties.ShowMechaFog);
            }

            if (m_Ground)
            {
                // By default this returns only active renderers, including any on m_Ground itself.
                // While ShowOrHideGrid(false) has the ground hidden, no ground renderer is
                // recolored.
                MeshRenderer[] meshRenderers = m_Ground.GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; meshRenderers != null && i < meshRenderers.Length; i++)
                {
                    // Renderer.material gives the renderer its own material instance, so the color
                    // change does not spread to other objects sharing the asset.
                    Material material = meshRenderers[i].material;
                    if (material && material.HasProperty(m_LitBaseColorProperty))
                    {
                        material.SetColor(m_LitBaseColorProperty, skyboxProperties.GroundColor);
                    }
                }
            }

            if (m_MechaGround)
            {
                Material material = m_MechaGround.material;
                if (material && material.HasProperty(m_LitBaseColorProperty))
                {
                    material.SetColor(m_LitBaseColorProperty, skyboxProperties.MechaGroundColor);
                }
            }

            if (m_ReflectionProbe)
            {
                // Re-renders the probe so reflections match the skybox and lighting set above.
                m_ReflectionProbe.RenderProbe();
            }

            for (int i = 0; i < m_Buildings.Length; i++)
            {
                // Unassigned slots in the array are skipped.
                if (m_Buildings[i])
                {
                    Material material = m_Buildings[i].material;
                    if (material && material.HasProperty(m_AlphaBlendedTintColorProperty))
                    {
                        material.SetColor(m_AlphaBlendedTintColorProperty, skyboxProperties.BuildingsColor);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the whole ground hierarchy on or off. Its colors are not changed here.
        /// </summary>
        public void ShowOrHideGrid(bool active)
        {
            if (m_Ground)
            {
                m_Ground.gameObject.SetActive(active);
            }
        }
    }
}
