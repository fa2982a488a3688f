/*
 * Base for each game entity here: on show it names the object after its id and places it at the
 * data's local position and rotation.
 */
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 实体逻辑基类
    /// </summary>
    public abstract class Entity : EntityLogic
    {
        private EntityData m_EntityData;

        public int EntityId => Entity.Id;

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            m_EntityData = userData as EntityData;
            // Without EntityData it logs an error and keeps the previous name and transform.
            if (m_EntityData == null)
            {
                Log.Error("Entity data is invalid.");
                return;
            }

            Name = string.Format("[Entity {0}]", EntityId);
            CachedTransform.localPosition = m_EntityData.Position;
            CachedTransform.localRotation = m_EntityData.Rotation;
        }
    }
}
