// Stand-in for Unity's UnityEngine.Resources. A path is looked up in every "Resources" folder under dataPath.
// GameObjects and components come from PrefabLoader; TextAssets are the files found there (any extension);
// art (Sprite, Texture, Material, Shader, ComputeShader) that is not shipped is a blank object named after the path.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset))
            {
                var file = FindFile(path);
                return file == null ? null : new TextAsset(File.ReadAllBytes(file), name);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = PrefabLoader.Load("Assets/Resources/" + path + ".prefab", type.IsAbstract ? null : type);
                return go != null ? go.GetComponent(type) : null;
            }
            if (type == typeof(GameObject) || type == typeof(Object))
                return PrefabLoader.Load("Assets/Resources/" + path + ".prefab");
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(Material)) return new Material { name = name };
            if (type == typeof(Shader)) return new Shader { name = name };
            if (type == typeof(ComputeShader)) return new ComputeShader { name = name };
            return null;
        }

        static string FindFile(string path)
        {
            var root = Application.dataPath;
            if (!Directory.Exists(root)) return null;
            foreach (var dir in Directory.EnumerateDirectories(root, "Resources", SearchOption.AllDirectories))
            {
                var d = Path.GetDirectoryName(Path.Combine(dir, path));
                if (!Directory.Exists(d)) continue;
                var f = Directory.EnumerateFiles(d, Path.GetFileName(path) + ".*").FirstOrDefault(x => !x.EndsWith(".meta"));
                if (f != null) return f;
            }
            return null;
        }

    }
}
