// Stand-in for UnityGameFramework's UnityExtension: extension helpers on Unity objects (SetLayerRecursively, SetLocalPositionX).
// The framework declares it in namespace UnityEngine.
namespace UnityEngine
{
    public static class UnityExtension
    {
        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetLayerRecursively(layer);
        }

        public static void SetLocalPositionX(this Transform transform, float newValue)
        {
            Vector3 v = transform.localPosition;
            v.x = newValue;
            transform.localPosition = v;
        }
    }
}
