/*
 * Adds helpers on the framework's EntityComponent. Each Show method routes its data to one private
 * ShowEntity, which uses the data's id as the entity id, derives the prefab path from the logic
 * class name and picks a group. HideEntity unwraps the game Entity to its framework entity.
 */
using System;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public static class EntityExtension
    {
        // 实体编号从 -1 递减，避免与其它编号冲突
        private static int s_SerialId = 0;

        /// <summary>
        /// The first call returns -1, the next -2, and so on.
        /// </summary>
        public static int GenerateSerialId()
        {
            return --s_SerialId;
        }

        /// <summary>
        /// Lets callers pass the game-side Entity instead of the framework one.
        /// </summary>
        public static void HideEntity(this EntityComponent entityComponent, Entity entity)
        {
            entityComponent.HideEntity(entity.Entity);
        }

        public static void ShowDrone(this EntityComponent entityComponent, DroneData data)
        {
            entityComponent.ShowEntity(typeof(Drone), "Drone", data);
        }

        public static void ShowEffect(this EntityComponent entityComponent, EffectData data)
        {
            entityComponent.ShowEntity(typeof(Effect), "Effect", data);
        }

        public static void ShowBullet(this EntityComponent entityComponent, BulletData data)
        {
            entityComponent.ShowEntity(typeof(Bullet), "Bullet", data);
        }

        public static void ShowBalloon(this EntityComponent entityComponent, BalloonData data)
        {
            entityComponent.ShowEntity(typeof(Balloon), "Balloon", data);
        }

        public static void ShowAvoiding(this EntityComponent entityComponent, ARAvoidingPropData data)
        {
            entityComponent.ShowEntity(typeof(ARAvoidingProp), "ARAvoiding", data);
        }

        public static void ShowADestroyObstacles(this EntityComponent entityComponent, DestroyObstaclesData data)
        {
            // Shares the ARAvoiding group with the dodge props.
            entityComponent.ShowEntity(typeof(DestroyObstacles), "ARAvoiding", data);
        }

        private static void ShowEntity(this EntityComponent entityComponent, Type logicType, string entityGroup, EntityData data)
        {
            // Priority 0 is passed for every entity; for ARAvoidingProp the asset is
            // Assets/GameMain/Entities/ARAvoidingProp.prefab.
            entityComponent.ShowEntity(data.Id, logicType, GetEntityAsset(logicType.Name), entityGroup, 0, data);
        }

        private static string GetEntityAsset(string assetName)
        {
            return GameFramework.Utility.Text.Format("Assets/GameMain/Entities/{0}.prefab", assetName);
        }
    }
}
