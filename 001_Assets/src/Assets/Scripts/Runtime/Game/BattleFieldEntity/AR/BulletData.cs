/*
 * Creation data for a bullet: speed is fixed at creation, while direction defaults to forward and
 * can be changed. Create sets no camp, so it stays Unknown.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 子弹实体数据
    /// </summary>
    public class BulletData : EntityData
    {
        /// <summary>
        /// 飞行速度
        /// </summary>
        public float Speed { get; private set; }

        /// <summary>
        /// 飞行方向
        /// </summary>
        public Vector3 Direction { get; set; } = Vector3.forward;

        public static BulletData Create(int typeId, float speed)
        {
            return new BulletData
            {
                Id = EntityExtension.GenerateSerialId(),
                TypeId = typeId,
                Speed = speed,
            };
        }
    }
}
