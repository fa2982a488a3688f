/*
 * Carries creation data for AR dodge entities: the owner id, a free user object, and a scale that
 * ARAvoidingProp applies on show.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// AR避障道具（障碍物、跑道、道具）实体数据
    /// </summary>
    public class ARAvoidingPropData : EntityData
    {
        /// <summary>
        /// 拥有者实体编号
        /// </summary>
        public int OwnerId { get; private set; }

        /// <summary>
        /// 自定义数据
        /// </summary>
        public object UserData { get; private set; }

        /// <summary>
        /// 本地缩放
        /// </summary>
        public Vector3 LocalScale { get; set; } = Vector3.one;

        /// <summary>
        /// Gets a fresh negative id from GenerateSerialId; LocalScale stays Vector3.one, and
        /// Position and Rotation keep their defaults unless set after creation.
        /// </summary>
        public static ARAvoidingPropData Create(int typeId, int ownerId, CampType camp, object userData)
        {
            return new ARAvoidingPropData
            {
                Id = EntityExtension.GenerateSerialId(),
                TypeId = typeId,
                OwnerId = ownerId,
                Camp = camp,
                UserData = userData,
            };
        }
    }
}
