// Stand-in for GameFramework.Entity (IEntity, IEntityGroup) and UnityGameFramework's Entity and EntityLogic:
// the entity component on a shown instance and the base of the app's entity scripts (init once, show, hide, update).
using System.Collections.Generic;
using GameFramework.Entity;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameFramework.Entity
{
    /// <summary>
    /// Only Id is declared here; GameFramework's IEntity also has the asset name, the handle, the
    /// entity group and the lifecycle methods.
    /// </summary>
    public interface IEntity
    {
        int Id { get; }
    }

    public interface IEntityGroup
    {
        string Name { get; }
        int InstanceCapacity { get; set; }
        IEntity[] GetAllEntities();
    }

    internal sealed class EntityGroup : IEntityGroup
    {
        private readonly List<UnityGameFramework.Runtime.Entity> m_Entities = new List<UnityGameFramework.Runtime.Entity>();
        internal readonly Dictionary<string, Stack<UnityGameFramework.Runtime.Entity>> Pool = new Dictionary<string, Stack<UnityGameFramework.Runtime.Entity>>();
        private int m_InstanceCapacity;

        public EntityGroup(string name, int instanceCapacity, Transform helper)
        {
            Name = name;
            m_InstanceCapacity = instanceCapacity;
            Helper = helper;
        }

        public string Name { get; }
        public Transform Helper { get; }

        public int InstanceCapacity
        {
            get => m_InstanceCapacity;
            // A negative capacity is clamped to zero here; GameFramework's object pool throws on a
            // negative capacity.
            set { m_InstanceCapacity = value < 0 ? 0 : value; TrimPool(); }
        }

        public IEntity[] GetAllEntities() => m_Entities.ToArray();
        internal void AddEntity(UnityGameFramework.Runtime.Entity entity) => m_Entities.Add(entity);
        internal void RemoveEntity(UnityGameFramework.Runtime.Entity entity) => m_Entities.Remove(entity);

        internal void Recycle(UnityGameFramework.Runtime.Entity entity)
        {
            if (!Pool.TryGetValue(entity.EntityAssetName, out var stack)) Pool.Add(entity.EntityAssetName, stack = new Stack<UnityGameFramework.Runtime.Entity>());
            stack.Push(entity);
            TrimPool();
        }

        private void TrimPool()
        {
            int count = 0;
            foreach (var stack in Pool.Values) count += stack.Count;
            foreach (var stack in Pool.Values)
            {
                while (count > m_InstanceCapacity && stack.Count > 0)
                {
                    var entity = stack.Pop();
                    if (entity != null) Object.Destroy(entity.gameObject);
                    count--;
                }
            }
        }

        internal void Update(float elapseSeconds, float realElapseSeconds)
        {
            foreach (var entity in m_Entities.ToArray()) if (m_Entities.Contains(entity)) entity.OnUpdate(elapseSeconds, realElapseSeconds);
        }
    }
}

namespace UnityGameFramework.Runtime
{
    public sealed class Entity : MonoBehaviour, IEntity
    {
        public int Id { get; private set; }
        public string EntityAssetName { get; private set; }
        public IEntityGroup EntityGroup { get; private set; }
        public EntityLogic Logic { get; private set; }

        internal void OnInit(int entityId, string entityAssetName, IEntityGroup entityGroup, System.Type entityLogicType, object userData)
        {
            Id = entityId;
            EntityAssetName = entityAssetName;
            EntityGroup = entityGroup;
            if (Logic != null && Logic.GetType() == entityLogicType) { Logic.enabled = true; return; }
            if (Logic != null) Destroy(Logic);
            Logic = (GetComponent(entityLogicType) as EntityLogic) ?? (EntityLogic)gameObject.AddComponent(entityLogicType);
            Logic.InternalInit(userData);
        }

        internal void OnRecycle() { Id = 0; Logic.InternalRecycle(); Logic.enabled = false; }
        internal void OnShow(object userData) => Logic.InternalShow(userData);
        internal void OnHide(bool isShutdown, object userData) => Logic.InternalHide(isShutdown, userData);
        internal void OnUpdate(float elapseSeconds, float realElapseSeconds) => Logic.InternalUpdate(elapseSeconds, realElapseSeconds);
    }

    public abstract class EntityLogic : MonoBehaviour
    {
        private bool m_Available;
        private bool m_Visible;
        private Entity m_Entity;
        private Transform m_CachedTransform;
        private int m_OriginalLayer;
        private Transform m_OriginalTransform;

        public Entity Entity => m_Entity;
        public string Name { get => gameObject.name; set => gameObject.name = value; }
        public bool Available => m_Available;
        public Transform CachedTransform => m_CachedTransform;

        public bool Visible
        {
            get => m_Available && m_Visible;
            set
            {
                if (!m_Available) { Log.Warning("Entity '{0}' is not available.", Name); return; }
                if (m_Visible == value) return;
                m_Visible = value;
                InternalSetVisible(value);
            }
        }

        protected virtual void OnInit(object userData)
        {
            if (m_CachedTransform == null) m_CachedTransform = transform;
            m_Entity = GetComponent<Entity>();
            m_OriginalLayer = gameObject.layer;
            m_OriginalTransform = CachedTransform.parent;
        }

        protected virtual void OnRecycle() { }

        protected virtual void OnShow(object userData)
        {
            m_Available = true;
            Visible = true;
        }

        protected virtual void OnHide(bool isShutdown, object userData)
        {
            // Only the root object's layer is restored, while UnityGameFramework's EntityLogic
            // restores the layer on the whole hierarchy when an entity is hidden.
            gameObject.layer = m_OriginalLayer;
            Visible = false;
            m_Available = false;
            if (m_OriginalTransform != null && CachedTransform.parent != m_OriginalTransform) CachedTransform.SetParent(m_OriginalTransform);
        }

        protected virtual void OnUpdate(float elapseSeconds, float realElapseSeconds) { }
        protected virtual void InternalSetVisible(bool visible) => gameObject.SetActive(visible);

        internal void InternalInit(object userData) => OnInit(userData);
        internal void InternalRecycle() => OnRecycle();
        internal void InternalShow(object userData) => OnShow(userData);
        internal void InternalHide(bool isShutdown, object userData) => OnHide(isShutdown, userData);
        internal void InternalUpdate(float elapseSeconds, float realElapseSeconds) => OnUpdate(elapseSeconds, realElapseSeconds);
    }
}
