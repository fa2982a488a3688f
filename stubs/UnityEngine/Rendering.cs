// Stand-in for Unity's scene rendering components: Camera (with its projection maths), Renderer and its kinds,
// Light, ReflectionProbe, Animator, ParticleSystem, and the scene's RenderSettings. They hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main =>
            Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// This is always the full screen or target size here; Unity's pixel size is that of the
        /// camera's rect.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;
        /// <summary>
        /// Draws nothing, unlike Unity, which renders the camera's view.
        /// </summary>
        public void Render() { }

        // Screen point (pixels, z = distance along the view axis) <-> world point.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = transform.InverseTransformPoint(p);
            float x, y;
            if (orthographic) { x = v.x / (orthographicSize * aspect); y = v.y / orthographicSize; }
            else
            {
                float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                float z = Math.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
                x = v.x / (z * t * aspect); y = v.y / (z * t);
            }
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float x = s.x / pixelWidth * 2f - 1f, y = s.y / pixelHeight * 2f - 1f;
            Vector3 local;
            if (orthographic) local = new Vector3(x * orthographicSize * aspect, y * orthographicSize, s.z);
            else
            {
                float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                local = new Vector3(x * s.z * t * aspect, y * s.z * t, s.z);
            }
            return transform.TransformPoint(local);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var s = WorldToScreenPoint(p);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }
        public Ray ScreenPointToRay(Vector3 s)
        {
            // A perspective ray starts at the camera position here, while Unity's starts on the
            // near clip plane.
            var origin = orthographic ? ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)) : transform.position;
            var far = ScreenToWorldPoint(new Vector3(s.x, s.y, 1f));
            return new Ray(origin, orthographic ? transform.forward : far - origin);
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials;
        public bool enabled { get; set; } = true;
        Material[] Mats => m_Materials ??= new[] { new Material { name = "Default-Material" } };
        /// <summary>
        /// material and sharedMaterial give the same object here; Unity's material getter makes the
        /// renderer its own copy.
        /// </summary>
        public Material material { get => Mats[0]; set => Mats[0] = value; }
        public Material sharedMaterial { get => material; set => material = value; }
        /// <summary>
        /// Hands out the held array itself, so writing an element changes the renderer; Unity
        /// returns a copy.
        /// </summary>
        public Material[] materials { get => Mats; set => m_Materials = value; }
        public Material[] sharedMaterials { get => Mats; set => m_Materials = value; }
        /// <summary>
        /// Only checks enabled and active here; in Unity it is true only while some camera sees the
        /// renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public void SetPosition(int index, Vector3 p) => m_Positions[index] = p;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] ps) { positionCount = ps.Length; Array.Copy(ps, m_Positions, ps.Length); }
        public int GetPositions(Vector3[] ps) { int n = Math.Min(ps.Length, m_Positions.Length); Array.Copy(m_Positions, ps, n); return n; }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public sealed class ReflectionProbe : Behaviour
    {
        /// <summary>
        /// Renders nothing and returns a fixed 0; Unity starts a refresh and returns its render ID.
        /// </summary>
        public int RenderProbe() => 0;
    }

    // Holds parameters and the state asked for; no animation clips are played.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        public float speed { get; set; } = 1f;
        public static int StringToHash(string name) => name == null ? 0 : StableHash(name);
        static int StableHash(string s) { unchecked { int h = 23; foreach (var c in s) h = h * 31 + c; return h; } }
        public string currentStateName { get; private set; }

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { currentStateName = stateName; }
        public void Play(int stateNameHash) { currentStateName = stateNameHash.ToString(); }
        public void Play(int stateNameHash, int layer, float normalizedTime) => Play(stateNameHash);
        public void CrossFade(string stateName, float duration) { currentStateName = stateName; }
        public void SetBool(string n, bool v) => m_Params[StringToHash(n)] = v;
        public void SetBool(int id, bool v) => m_Params[id] = v;
        public bool GetBool(string n) => m_Params.TryGetValue(StringToHash(n), out var v) && v is bool b && b;
        public void SetFloat(string n, float v) => m_Params[StringToHash(n)] = v;
        public void SetFloat(int id, float v) => m_Params[id] = v;
        public float GetFloat(string n) => m_Params.TryGetValue(StringToHash(n), out var v) && v is float f ? f : 0f;
        public void SetInteger(string n, int v) => m_Params[StringToHash(n)] = v;
        public void SetInteger(int id, int v) => m_Params[id] = v;
        public int GetInteger(string n) => m_Params.TryGetValue(StringToHash(n), out var v) && v is int i ? i : 0;
        public void SetTrigger(string n) => m_Params[StringToHash(n)] = true;
        public void SetTrigger(int id) => m_Params[id] = true;
        public void ResetTrigger(string n) => m_Params.Remove(StringToHash(n));
        public void SetLayerWeight(int layer, float w) => m_LayerWeights[layer] = w;
        public float GetLayerWeight(int layer) => m_LayerWeights.TryGetValue(layer, out var w) ? w : (layer == 0 ? 1f : 0f);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// A paused system counts as stopped here; Unity leaves isStopped false while paused.
        /// </summary>
        public bool isStopped => !isPlaying;
        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void Clear() { }
    }

    public class ParticleSystemRenderer : Renderer { }
}
