// Stand-in for loading a Unity prefab asset (not a Unity API): builds the object as Unity would after loading it.
//
// Host API:  GameObject PrefabLoader.Load(string assetPath)                  e.g. "Assets/GameMain/UI/UIForms/LoginForm.prefab"
//            GameObject PrefabLoader.Load(string assetPath, Type component)  the component type given by the caller
// The result is an inactive template (outside the scene; Awake is not run on it); Instantiate makes the live copy.
// Same path -> same template (cached, like a loaded asset).
//
// Built object: a GameObject named after the file name without extension, holding the component whose type name
// equals that name (searched in all loaded assets; a MonoBehaviour in namespace GameMain first). Then for each
// serialized reference field still null (public or [SerializeField]) of that component: a child named after the field
// holding an object of the field's type (GameObject, Transform, any Component; abstract types get their first concrete
// subtype), a blank asset for Sprite/Texture/Material, an empty array/list for arrays/lists, a new instance for
// [Serializable] classes. The rule holds for every component the loader builds, not only the form's: a child's component
// (and one a view file adds) gets its own null fields filled under its own object; a field whose type an object above
// it holds points at that object's component. A control made this way carries what Unity's UI menu gives it: its Image,
// a Button its label (a child "Text"), a Dropdown its caption (a child "Label"). UI objects (the component or a field type from UnityEngine.UI/EventSystems/TMPro, or a path
// with "/UI/") use RectTransforms.
//
// View file (optional), read before the null fields are filled: dataPath/<assetPath without "Assets/">.json, e.g.
// 001_Assets/src/Assets/GameMain/UI/UIForms/LoginForm.prefab.json. A JSON node:
//   { "name": "Item",                         children only: the GameObject's name
//     "active": false,                        default true
//     "components": [ "UnityEngine.UI.Text",  a type name (full or short), or
//                     { "type": "Toggle", "fields": { "isOn": true } } ],   fields or properties set by name
//     "fields": { "m_Count": 3, "m_Title": "@Title" },   on the root: fields of the main component
//     "children": [ { ...node... } ] }
// A field value: JSON number/bool/string; "@path" is the object at that path under the root ("@" alone = the root),
// converted to the field's type (GameObject, Transform or the component of that type there); for a Sprite, Texture
// or Material a plain string names a blank asset; a JSON array fills an array or List<T>
// (e.g. { "type": "MeshRenderer", "fields": { "materials": ["body", "glow"] } }); for a TextAsset a string is a file under dataPath.
// ApplyFields(component, assetPath): applies such a file to a scene object holding that component (its fields, children).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PrefabLoader
    {
        static readonly Dictionary<string, GameObject> s_Cache = new Dictionary<string, GameObject>();
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static GameObject Load(string assetPath) => Load(assetPath, null);

        public static GameObject Load(string assetPath, Type componentType)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            string key = assetPath + "|" + componentType?.FullName;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out var cached) && cached != null) return cached;
                var go = Build(assetPath, componentType);
                if (go != null) s_Cache[key] = go;
                return go;
            }
        }

        public static void ApplyFields(Component target, string assetPath)
        {
            var view = target != null ? ReadView(assetPath) : null;
            if (view != null) ApplyNode(target.gameObject, target.gameObject, view, false, target, new List<Component>());
        }

        static GameObject Build(string assetPath, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(assetPath.Replace('\\', '/'));
            type ??= FindType(name, t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
            JObject view = ReadView(assetPath);
            if (type == null && view == null) { Debug.LogWarning($"PrefabLoader: no component type named '{name}' for {assetPath}"); }
            bool rect = (view?["rect"]?.Value<bool>() ?? false) || assetPath.Contains("/UI/") || (type != null && IsUiType(type));

            var root = new GameObject(name, true, rect);
            Component main = null;
            if (type != null && !typeof(Transform).IsAssignableFrom(type)) main = root.AddComponent(type);
            var added = new List<Component>();
            if (view != null) ApplyNode(root, root, view, rect, main, added);
            if (main != null) FillNullFields(root, main, rect);
            foreach (var c in added) FillNullFields(c.gameObject, c, rect);
            return root;
        }

        internal static bool IsUiType(Type t)
        {
            for (var b = t; b != null; b = b.BaseType)
                if (IsUiNamespace(b.Namespace)) return true;
            foreach (var f in t.GetFields(Inst))
            {
                var ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                if (IsUiNamespace(ft.Namespace) || ft == typeof(RectTransform)) return true;
            }
            return false;
        }
        static bool IsUiNamespace(string ns) => ns != null && (ns == "UnityEngine.UI" || ns == "UnityEngine.EventSystems" || ns == "TMPro");

        static JObject ReadView(string assetPath)
        {
            string rel = assetPath.Replace('\\', '/');
            if (rel.StartsWith("Assets/")) rel = rel.Substring(7);
            string file = Path.Combine(Application.dataPath, rel + ".json");
            if (!File.Exists(file)) return null;
            try { return JObject.Parse(File.ReadAllText(file)); }
            catch (Exception ex) { Debug.LogError($"PrefabLoader: bad view file {file}: {ex.Message}"); return null; }
        }

        static void ApplyNode(GameObject root, GameObject go, JObject node, bool rect, Component main, List<Component> added)
        {
            if (node["active"] != null && !node["active"].Value<bool>()) go.m_ActiveSelf = false;
            var set = new List<(Component, JObject)>();
            if (node["components"] is JArray comps)
                foreach (var c in comps)
                {
                    string tn = c.Type == JTokenType.String ? c.Value<string>() : c["type"]?.Value<string>();
                    var t = FindType(tn, x => typeof(Component).IsAssignableFrom(x) && !x.IsAbstract);
                    if (t == null) { Debug.LogError($"PrefabLoader: unknown component type '{tn}'"); continue; }
                    var comp = typeof(Transform).IsAssignableFrom(t) ? go.AddComponent(t) : (go.GetComponent(t) ?? go.AddComponent(t));
                    if (!IsEngineType(t)) added.Add(comp);
                    if (c is JObject co && co["fields"] is JObject cf) set.Add((comp, cf));
                }
            if (node["children"] is JArray children)
                foreach (JObject ch in children)
                {
                    var cg = new GameObject(ch["name"]?.Value<string>() ?? "GameObject", false, rect);
                    cg.transform.m_Parent = go.transform;
                    go.transform.m_Children.Add(cg.transform);
                    ApplyNode(root, cg, ch, rect, null, added);
                }
            // references are resolved once the node's children exist ("@path" may name them)
            foreach (var (comp, cf) in set) SetMembers(root, comp, cf);
            if (main != null && node["fields"] is JObject f) SetMembers(root, main, f);
        }

        static void SetMembers(GameObject root, object target, JObject fields)
        {
            foreach (var p in fields.Properties())
            {
                var t = target.GetType();
                FieldInfo fi = null; PropertyInfo pi = null;
                for (var b = t; b != null && fi == null && pi == null; b = b.BaseType)
                {
                    fi = b.GetField(p.Name, Inst | BindingFlags.DeclaredOnly);
                    if (fi == null) pi = b.GetProperty(p.Name, Inst | BindingFlags.DeclaredOnly);
                }
                if (fi == null && (pi == null || !pi.CanWrite)) { Debug.LogError($"PrefabLoader: {t.Name} has no member '{p.Name}'"); continue; }
                var mt = fi?.FieldType ?? pi.PropertyType;
                var v = Convert(root, p.Value, mt);
                if (fi != null) fi.SetValue(target, v); else pi.SetValue(target, v);
            }
        }

        static object Convert(GameObject root, JToken v, Type type)
        {
            if (v.Type == JTokenType.Null) return null;
            if (v is JArray arr)
            {
                var el = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = arr.Select(x => Convert(root, x, el)).ToArray();
                if (type.IsArray) { var a = Array.CreateInstance(el, items.Length); for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(type);
                foreach (var it in items) l.Add(it);
                return l;
            }
            if (v.Type == JTokenType.String && v.Value<string>().StartsWith("@") && (typeof(Object).IsAssignableFrom(type)))
            {
                string path = v.Value<string>().Substring(1);
                var t = path.Length == 0 ? root.transform : root.transform.Find(path);
                if (t == null) { Debug.LogError($"PrefabLoader: no child '{path}' under {root.name}"); return null; }
                if (type == typeof(GameObject)) return t.gameObject;
                if (typeof(Transform).IsAssignableFrom(type)) return t;
                return t.gameObject.GetComponent(type);
            }
            if (v.Type == JTokenType.String && (type == typeof(Material) || type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type)))
                return MakeValue(root, v.Value<string>(), type, false);
            if (v.Type == JTokenType.String && type == typeof(TextAsset))
            {
                string file = Path.Combine(Application.dataPath, v.Value<string>());
                return new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
            }
            if (type.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(type, v.Value<string>()) : Enum.ToObject(type, v.Value<long>());
            return v.ToObject(type);
        }

        // Unity deserializes every serialized field: references left empty become the pieces described above.
        // the stand-ins' own types (the app also declares types in UnityEngine.UI)
        static bool IsEngineType(Type t) => t.Assembly == typeof(Component).Assembly;

        static void FillNullFields(GameObject root, Component main, bool rect)
        {
            for (var t = main.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object) && !IsEngineType(t); t = t.BaseType)
                foreach (var f in t.GetFields(Inst | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (f.GetValue(main) != null) continue;
                    var v = MakeValue(root, f.Name, f.FieldType, rect);
                    if (v != null) f.SetValue(main, v);
                }
        }

        static object MakeValue(GameObject root, string fieldName, Type ft, bool rect)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft == typeof(Sprite)) return Sprite.Blank(fieldName);
            if (ft == typeof(Texture) || ft == typeof(Texture2D)) return new Texture2D(4, 4) { name = fieldName };
            if (ft == typeof(Material)) return new Material { name = fieldName };
            if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
            {
                if (ft != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(ft) && !IsEngineType(ft))
                    for (var up = root.transform; up != null; up = up.parent)
                        if (up.gameObject.GetComponent(ft) is Component above) return above;
                var existing = root.transform.Find(fieldName);
                GameObject child;
                if (existing != null) child = existing.gameObject;
                else
                {
                    bool childRect = rect || IsUiNamespace(ft.Namespace);
                    child = new GameObject(fieldName, false, childRect);
                    child.transform.m_Parent = root.transform;
                    root.transform.m_Children.Add(child.transform);
                }
                if (ft == typeof(GameObject)) return child;
                if (ft == typeof(RectTransform)) return child.EnsureRectTransform();
                if (typeof(Transform).IsAssignableFrom(ft)) return child.transform;
                var ct = ft.IsAbstract ? ConcreteSubtype(ft) : ft;
                if (ct == null) return null;
                // a control made from Unity's UI menu carries the Image that is its target graphic
                if (typeof(UI.Selectable).IsAssignableFrom(ct) && child.GetComponent<UI.Image>() == null) child.AddComponent<UI.Image>();
                // and a Button from that menu its label (a child "Text"), a Dropdown its caption (a child "Label")
                UI.Text label = null;
                string labelName = typeof(UI.Button).IsAssignableFrom(ct) ? "Text" : typeof(UI.Dropdown).IsAssignableFrom(ct) ? "Label" : null;
                if (labelName != null && child.transform.Find(labelName) == null)
                {
                    var labelObject = new GameObject(labelName, false, true);
                    labelObject.transform.m_Parent = child.transform;
                    child.transform.m_Children.Add(labelObject.transform);
                    label = labelObject.AddComponent<UI.Text>();
                }
                var have = child.GetComponent(ft);
                if (have != null) return have;
                var made = child.AddComponent(ct);
                if (made is UI.Dropdown dropdown && dropdown.captionText == null) dropdown.captionText = label;
                if (made is UI.Selectable selectable && selectable.targetGraphic == null) selectable.targetGraphic = child.GetComponent<UI.Graphic>();
                if (!IsEngineType(ct)) FillNullFields(child, made, rect);
                return made;
            }
            if (!ft.IsValueType && !ft.IsAbstract && !ft.IsInterface && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(ft))
            {
                try { return Activator.CreateInstance(ft, true); } catch (MissingMethodException) { return null; }
            }
            return null;
        }

        static Type ConcreteSubtype(Type abs) =>
            abs.Assembly.GetTypes().Where(t => abs.IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsPublic)
               .OrderBy(t => t.Namespace == abs.Namespace ? 0 : 1).ThenBy(t => t.Name).FirstOrDefault();

        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static Type FindType(string name, Func<Type, bool> accept)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var cached)) return cached;
                var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
                    .Where(t => (t.FullName == name || t.Name == name) && accept(t)).ToList();
                var best = all.OrderBy(t => t.FullName == name ? 0 : 1)
                              .ThenBy(t => typeof(MonoBehaviour).IsAssignableFrom(t) ? 0 : 1)
                              .ThenBy(t => t.Namespace != null && t.Namespace.StartsWith("GameMain") ? 0 : 1)
                              .ThenBy(t => t.FullName, StringComparer.Ordinal).FirstOrDefault();
                s_Types[name] = best;
                return best;
            }
        }
    }
}
