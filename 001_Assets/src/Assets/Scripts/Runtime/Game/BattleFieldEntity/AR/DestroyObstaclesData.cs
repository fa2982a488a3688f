/*
 * Creation data for a destroyable obstacle: Create assigns a new negative id, the type and the
 * camp, and LocalScale stays at one until the caller changes it.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// AR避障可摧毁障碍物（跑道）实体数据
    /// </summary>
    public class DestroyObstaclesData : EntityData
    {
        /// <summary>
        /// 本地缩放
        /// </summary>
        public Vector3 LocalScale { get; set; } = Vector3.one;

        public static DestroyObstaclesData Create(int typeId, CampType camp)
        {
            return new DestroyObstaclesData
            {
                Id = EntityExtension.GenerateSerialId(),
                TypeId = typeId,
                Camp = camp,
            };
        }
    }
}
