/*
 * Shared entity data: id, type and camp are set only by subclasses, while position and rotation
 * start at the origin and identity.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 实体数据
    /// </summary>
    public abstract class EntityData
    {
        public int Id { get; protected set; }

        public int TypeId { get; protected set; }

        public CampType Camp { get; protected set; }

        public Vector3 Position { get; set; } = Vector3.zero;

        public Quaternion Rotation { get; set; } = Quaternion.identity;
    }
}
