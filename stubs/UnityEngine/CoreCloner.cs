// Stand-in for Unity's Object.Instantiate: deep copy of a hierarchy with its serialized fields, references inside
// the copied hierarchy remapped to the copies, then Awake/OnEnable on the copy if it is active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Stubs = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)CloneValue(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
                copy.name = original.name + "(Clone)";
                copy.OnCloned();
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            root.m_ActiveSelf = srcGo.m_ActiveSelf;
            // copy component fields now that every object in the hierarchy has its counterpart
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, sc.GetType(), map);

            var rt = root.transform;
            if (parent != null)
            {
                if (worldStays && pos == null)
                {
                    var wp = srcGo.transform.position; var wr = srcGo.transform.rotation;
                    rt.m_Parent = parent; parent.m_Children.Add(rt);
                    rt.position = wp; rt.rotation = wr;
                }
                else { rt.m_Parent = parent; parent.m_Children.Add(rt); }
            }
            if (pos != null) { rt.position = pos.Value; rt.rotation = rot.Value; }

            foreach (var g in root.transform.Walk(true)) EngineLoop.Register(g);
            if (root.activeInHierarchy) Lifecycle.Activate(root);
            return original is GameObject ? (Object)root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false, src.transform is RectTransform);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            if (src.transform is RectTransform srt) CopyFields(srt, go.transform, typeof(RectTransform), map);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || !c.IsAlive) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledSilently(b.enabled);
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in src.transform.m_Children)
            {
                if (!ch.IsAlive) continue;
                var cg = CloneTree(ch.m_GameObject, map);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        // Copies the fields Unity would serialize (stand-in types of this library: all their own fields).
        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(Transform); t = t.BaseType)
            {
                bool builtin = t.Assembly == s_Stubs;
                foreach (var f in t.GetFields(Inst))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral) continue;
                    if (!builtin && !IsSerialized(f)) continue;
                    var v = f.GetValue(src);
                    if (v is Delegate) continue;
                    var nv = Remap(v, map, builtin);
                    if (ReferenceEquals(nv, Skip)) continue;
                    f.SetValue(dst, nv);
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute))) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !typeof(Object).IsAssignableFrom(t)) return false;
            if (t.Assembly == s_Stubs) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static readonly object Skip = new object();

        static object Remap(object v, Dictionary<object, object> map, bool builtin)
        {
            // A null stays null here; Unity's serializer fills a null field of a serializable
            // class with a new instance and a null array or list with an empty one, so such fields
            // are not null on a Unity clone.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsPointer) return v;
            return CloneValue(v, map, builtin);
        }

        // Deep copy of a plain value (arrays, lists, serializable classes/structs).
        static object CloneValue(object v, Dictionary<object, object> map, bool builtin)
        {
            var t = v.GetType();
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { var r = Remap(arr.GetValue(i), map, builtin); na.SetValue(ReferenceEquals(r, Skip) ? null : r, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var el = t.GetGenericArguments()[0];
                if (typeof(Delegate).IsAssignableFrom(el)) return Skip;
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var r = Remap(e, map, builtin); nl.Add(ReferenceEquals(r, Skip) ? null : r); }
                return nl;
            }
            if (v is Object uo && !(v is GameObject) && !(v is Component))
            {
                var copy = (Object)MemberwiseClone(uo);
                copy.ResetIdentity();
                return copy;
            }
            bool stub = t.Assembly == s_Stubs;
            if (!stub && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            if (t.IsGenericType && !stub) return v;   // dictionaries etc.: not serialized by Unity, shared here
            // Unity's serializer copies a plain object once for each field that holds it, so a
            // shared object becomes separate copies; here the map keeps it shared in the clone,
            // and a cycle closes on itself instead of being cut at Unity's depth limit.
            if (!t.IsValueType && map.TryGetValue(v, out var done)) return done;     // shared or cyclic graphs
            object nv;
            try { nv = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { nv = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            if (!t.IsValueType) map[v] = nv;
            for (var bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                foreach (var f in bt.GetFields(Inst))
                {
                    if (f.IsStatic || f.IsLiteral) continue;
                    if (!stub && !IsSerialized(f)) continue;
                    var fv = f.GetValue(v);
                    if (fv is Delegate) continue;
                    var r = Remap(fv, map, stub);
                    if (ReferenceEquals(r, Skip)) continue;
                    f.SetValue(nv, r);
                }
            return nv;
        }

        static readonly MethodInfo s_Memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseClone(object o) => s_Memberwise.Invoke(o, null);
    }
}
