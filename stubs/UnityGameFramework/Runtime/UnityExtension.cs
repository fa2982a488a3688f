// Stand-in for UnityGameFramework.Runtime.UnityExtension: extension helpers on Unity objects (only SetLayerRecursively is used).
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public static class UnityExtension
    {
        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetLayerRecursively(layer);
        }
    }
}
