// Stand-in for Unity's trigger messages: after each physics step, a trigger collider that starts to overlap another
// collider (enabled, on active objects; boxes by their world bounds) sends OnTriggerEnter(other) to the behaviours of both objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class PhysicsTriggers
    {
        static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        internal static void Step()
        {
            var boxes = Object.FindObjectsOfType<BoxCollider>().Where(c => c.enabled).Select(c => (c, Bounds(c))).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < boxes.Length; i++)
                for (int j = i + 1; j < boxes.Length; j++)
                {
                    var (a, ab) = boxes[i];
                    var (b, bb) = boxes[j];
                    // Unlike Unity, neither object needs a Rigidbody. Rotated boxes are compared
                    // by their world axis-aligned bounds, so they may trigger without touching.
                    if (!(a.isTrigger || b.isTrigger) || !Overlap(ab, bb)) continue;
                    now.Add((a, b));
                    if (s_Touching.Contains((a, b))) continue;
                    Send(a, b);
                    Send(b, a);
                }
            s_Touching = now;
        }

        static void Send(Collider to, Collider other)
        {
            foreach (var mb in to.GetComponents<MonoBehaviour>())
            {
                var m = Lifecycle.FindMethod(mb.GetType(), "OnTriggerEnter", other);
                // Unity also sends trigger messages to disabled behaviours, but this stub skips
                // them.
                if (m == null || !mb.enabled || m.GetParameters().Length != 1) continue;
                try { m.Invoke(mb, new object[] { other }); }
                catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); }
            }
        }

        static (Vector3 min, Vector3 max) Bounds(BoxCollider c)
        {
            Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
            for (int k = 0; k < 8; k++)
            {
                var corner = c.center + Vector3.Scale(c.size * 0.5f, new Vector3((k & 1) == 0 ? -1 : 1, (k & 2) == 0 ? -1 : 1, (k & 4) == 0 ? -1 : 1));
                var w = c.transform.TransformPoint(corner);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            return (min, max);
        }

        static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y && a.min.z < b.max.z && b.min.z < a.max.z;
    }
}
