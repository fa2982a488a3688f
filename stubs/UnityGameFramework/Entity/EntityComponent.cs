// Stand-in for UnityGameFramework's EntityComponent (and GameFramework's entity manager): entity groups, entities shown
// from their asset (UnityEngine.PrefabLoader) on the next update or from the group's pool of hidden instances, their
// logic driven every frame, and ShowEntitySuccess/Failure and HideEntityComplete events through the EventComponent.
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Entity;
using GameFramework.Event;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class EntityComponent : GameFrameworkComponent
    {
        private sealed class Loading
        {
            public int EntityId;
            public Type LogicType;
            public string AssetName;
            public EntityGroup Group;
            public object UserData;
            public float StartTime;
        }

        private sealed class Module : GameFrameworkModule
        {
            public EntityComponent Owner;
            internal override void Update(float elapseSeconds, float realElapseSeconds) => Owner.ModuleUpdate(elapseSeconds, realElapseSeconds);
            internal override void Shutdown() => Owner.ModuleShutdown();
        }

        private readonly Dictionary<string, EntityGroup> m_Groups = new Dictionary<string, EntityGroup>(StringComparer.Ordinal);
        private readonly Dictionary<int, Entity> m_Entities = new Dictionary<int, Entity>();
        private readonly List<Loading> m_BeingLoaded = new List<Loading>();
        private Transform m_InstanceRoot;
        private Module m_Module;
        private bool m_IsShutdown;

        protected override void Awake()
        {
            base.Awake();
            EnsureModule();
        }

        private void EnsureModule()
        {
            if (m_Module != null) return;
            GameFrameworkEntry.Register(m_Module = new Module { Owner = this });
        }

        public bool HasEntityGroup(string entityGroupName) => !string.IsNullOrEmpty(entityGroupName) && m_Groups.ContainsKey(entityGroupName);
        public IEntityGroup GetEntityGroup(string entityGroupName) => HasEntityGroup(entityGroupName) ? m_Groups[entityGroupName] : null;

        /// <summary>
        /// Only a capacity is taken, with a default of 16; UnityGameFramework's AddEntityGroup also
        /// requires the instance pool's auto-release interval, expire time and priority.
        /// </summary>
        public bool AddEntityGroup(string entityGroupName, int instanceCapacity = 16)
        {
            EnsureModule();
            if (string.IsNullOrEmpty(entityGroupName) || HasEntityGroup(entityGroupName)) return false;
            if (m_InstanceRoot == null)
            {
                m_InstanceRoot = new GameObject("Entity Instances").transform;
                m_InstanceRoot.SetParent(transform, false);
            }
            GameObject helper = new GameObject(Utility.Text.Format("Entity Group - {0}", entityGroupName));
            helper.transform.SetParent(m_InstanceRoot, false);
            m_Groups.Add(entityGroupName, new EntityGroup(entityGroupName, instanceCapacity, helper.transform));
            return true;
        }

        public bool HasEntity(int entityId) => m_Entities.ContainsKey(entityId);
        public Entity GetEntity(int entityId) => m_Entities.TryGetValue(entityId, out Entity entity) ? entity : null;
        private bool IsLoadingEntity(int entityId) => m_BeingLoaded.Exists(l => l.EntityId == entityId);

        /// <summary>
        /// The priority is ignored: new instances load in the order they were queued, on the next
        /// update, whereas UnityGameFramework passes the priority to the resource system's asset
        /// load.
        /// </summary>
        public void ShowEntity(int entityId, Type entityLogicType, string entityAssetName, string entityGroupName, int priority, object userData)
        {
            if (entityLogicType == null || !typeof(EntityLogic).IsAssignableFrom(entityLogicType)) { Log.Error("Entity logic type is invalid."); return; }
            if (string.IsNullOrEmpty(entityAssetName)) throw new GameFrameworkException("Entity asset name is invalid.");
            if (!m_Groups.TryGetValue(entityGroupName ?? string.Empty, out EntityGroup group))
                throw new GameFrameworkException(Utility.Text.Format("Entity group '{0}' is not exist.", entityGroupName));
            if (HasEntity(entityId)) throw new GameFrameworkException(Utility.Text.Format("Entity id '{0}' is already exist.", entityId));
            if (IsLoadingEntity(entityId)) throw new GameFrameworkException(Utility.Text.Format("Entity '{0}' is already being loaded.", entityId));
            if (group.Pool.TryGetValue(entityAssetName, out Stack<Entity> pool) && pool.Count > 0)
            {
                Entity entity = pool.Pop();
                InternalShowEntity(entityId, entityLogicType, entityAssetName, group, entity, 0f, userData);
                return;
            }
            m_BeingLoaded.Add(new Loading { EntityId = entityId, LogicType = entityLogicType, AssetName = entityAssetName, Group = group, UserData = userData, StartTime = Time.realtimeSinceStartup });
        }

        public void HideEntity(int entityId) => HideEntity(entityId, null);

        private void HideEntity(int entityId, object userData)
        {
            int index = m_BeingLoaded.FindIndex(l => l.EntityId == entityId);
            if (index >= 0) { m_BeingLoaded.RemoveAt(index); return; }
            Entity entity = GetEntity(entityId);
            if (entity == null) throw new GameFrameworkException(Utility.Text.Format("Can not find entity '{0}'.", entityId));
            InternalHideEntity(entity, userData);
        }

        public void HideEntity(Entity entity)
        {
            if (entity == null) throw new GameFrameworkException("Entity is invalid.");
            HideEntity(entity.Id, null);
        }

        private void InternalShowEntity(int entityId, Type logicType, string assetName, EntityGroup group, Entity entity, float duration, object userData)
        {
            try
            {
                entity.OnInit(entityId, assetName, group, logicType, userData);
                m_Entities.Add(entityId, entity);
                group.AddEntity(entity);
                entity.OnShow(userData);
                Fire(ShowEntitySuccessEventArgs.Create(entity, logicType, duration, userData));
            }
            catch (Exception exception)
            {
                group.RemoveEntity(entity);
                m_Entities.Remove(entityId);
                if (entity != null) Destroy(entity.gameObject);
                Fail(entityId, logicType, assetName, group.Name, exception.ToString(), userData);
            }
        }

        private void InternalHideEntity(Entity entity, object userData)
        {
            EntityGroup group = (EntityGroup)entity.EntityGroup;
            int entityId = entity.Id;
            entity.OnHide(m_IsShutdown, userData);
            group.RemoveEntity(entity);
            m_Entities.Remove(entityId);
            Fire(HideEntityCompleteEventArgs.Create(entityId, entity.EntityAssetName, group, userData));
            entity.OnRecycle();
            if (!m_IsShutdown) group.Recycle(entity);
        }

        private void Fail(int entityId, Type logicType, string assetName, string groupName, string errorMessage, object userData)
        {
            Log.Warning("Show entity failure, entity id '{0}', asset name '{1}', entity group name '{2}', error message '{3}'.", entityId, assetName, groupName, errorMessage);
            Fire(ShowEntityFailureEventArgs.Create(entityId, logicType, assetName, groupName, errorMessage, userData));
        }

        private void Fire(GameEventArgs e)
        {
            EventComponent eventComponent = GameEntry.GetComponent<EventComponent>();
            if (eventComponent != null) eventComponent.Fire(this, e);
        }

        private void ModuleUpdate(float elapseSeconds, float realElapseSeconds)
        {
            if (m_BeingLoaded.Count > 0)
            {
                Loading[] loadings = m_BeingLoaded.ToArray();
                m_BeingLoaded.Clear();
                foreach (Loading l in loadings)
                {
                    GameObject template = AssetLoader.LoadPrefab(l.AssetName, l.LogicType, out string error);
                    if (template == null) { Fail(l.EntityId, l.LogicType, l.AssetName, l.Group.Name, error, l.UserData); continue; }
                    GameObject instance = Instantiate(template);
                    instance.name = template.name;
                    instance.transform.SetParent(l.Group.Helper, false);
                    instance.SetActive(true);
                    Entity entity = instance.GetComponent<Entity>() ?? instance.AddComponent<Entity>();
                    InternalShowEntity(l.EntityId, l.LogicType, l.AssetName, l.Group, entity, Time.realtimeSinceStartup - l.StartTime, l.UserData);
                }
            }
            foreach (EntityGroup group in new List<EntityGroup>(m_Groups.Values)) group.Update(elapseSeconds, realElapseSeconds);
        }

        private void ModuleShutdown()
        {
            m_IsShutdown = true;
            foreach (Entity entity in new List<Entity>(m_Entities.Values)) InternalHideEntity(entity, null);
            m_BeingLoaded.Clear();
        }
    }

    public sealed class ShowEntitySuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(ShowEntitySuccessEventArgs).GetHashCode();
        public override int Id => EventId;
        public Type EntityLogicType { get; private set; }
        public Entity Entity { get; private set; }
        public float Duration { get; private set; }
        public object UserData { get; private set; }

        public static ShowEntitySuccessEventArgs Create(Entity entity, Type entityLogicType, float duration, object userData)
        {
            ShowEntitySuccessEventArgs e = ReferencePool.Acquire<ShowEntitySuccessEventArgs>();
            e.Entity = entity; e.EntityLogicType = entityLogicType; e.Duration = duration; e.UserData = userData;
            return e;
        }

        public override void Clear() { Entity = null; EntityLogicType = null; Duration = 0f; UserData = null; }
    }

    public sealed class ShowEntityFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(ShowEntityFailureEventArgs).GetHashCode();
        public override int Id => EventId;
        public int EntityId { get; private set; }
        public Type EntityLogicType { get; private set; }
        public string EntityAssetName { get; private set; }
        public string EntityGroupName { get; private set; }
        public string ErrorMessage { get; private set; }
        public object UserData { get; private set; }

        public static ShowEntityFailureEventArgs Create(int entityId, Type entityLogicType, string entityAssetName, string entityGroupName, string errorMessage, object userData)
        {
            ShowEntityFailureEventArgs e = ReferencePool.Acquire<ShowEntityFailureEventArgs>();
            e.EntityId = entityId; e.EntityLogicType = entityLogicType; e.EntityAssetName = entityAssetName;
            e.EntityGroupName = entityGroupName; e.ErrorMessage = errorMessage; e.UserData = userData;
            return e;
        }

        public override void Clear() { EntityId = 0; EntityLogicType = null; EntityAssetName = null; EntityGroupName = null; ErrorMessage = null; UserData = null; }
    }

    public sealed class HideEntityCompleteEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(HideEntityCompleteEventArgs).GetHashCode();
        public override int Id => EventId;
        public int EntityId { get; private set; }
        public string EntityAssetName { get; private set; }
        public IEntityGroup EntityGroup { get; private set; }
        public object UserData { get; private set; }

        public static HideEntityCompleteEventArgs Create(int entityId, string entityAssetName, IEntityGroup entityGroup, object userData)
        {
            HideEntityCompleteEventArgs e = ReferencePool.Acquire<HideEntityCompleteEventArgs>();
            e.EntityId = entityId; e.EntityAssetName = entityAssetName; e.EntityGroup = entityGroup; e.UserData = userData;
            return e;
        }

        public override void Clear() { EntityId = 0; EntityAssetName = null; EntityGroup = null; UserData = null; }
    }
}
