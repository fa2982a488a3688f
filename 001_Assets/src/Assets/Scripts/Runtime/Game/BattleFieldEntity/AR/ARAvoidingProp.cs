/*
 * Drives one prop of the AR dodge game. On show it takes scale and type from its data and picks a
 * turn speed from the DodgeGame level. On each update while startARGame is set, it orbits the drum
 * center. When it touches the drone, it maps its type to a score category, hides itself and fires
 * a score event.
 */
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// AR避障道具实体：游戏开始后随滚筒跑道（中心 (0,-37,-41)）绕 x 轴转向飞机，每秒 跑道速度×10 度（与 RaceTrack 相同）；
    /// 碰到飞机（名字含 Target）时按种类发出得分事件并消失。
    /// </summary>
    public class ARAvoidingProp : Entity
    {
        private static readonly Vector3 s_RaceTrackCenter = new Vector3(0f, -37f, -41f);

        private int m_TypeId;
        private float m_Speed;

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            ARAvoidingPropData data = userData as ARAvoidingPropData;
            if (data != null)
            {
                CachedTransform.localScale = data.LocalScale;
                m_TypeId = data.TypeId;
            }

            // 跑道速度与跑道（RaceTrack）的难度速度相同
            int level = GameEntry.Setting.GetInt("DodgeGame");
            // Level 3 gives 0.8, level 2 gives 0.6 and any other value 0.4; at 0.6 the prop turns
            // 6 degrees per second.
            m_Speed = level == 3 ? 0.8f : level == 2 ? 0.6f : 0.4f;
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            if (GameEntry.Setting.GetBool("startARGame", false))
            {
                Quaternion turn = Quaternion.AngleAxis(m_Speed * 10f * elapseSeconds, Vector3.right);
                // Rotates the offset from the center and adds the center back, so the prop moves
                // on a circle around it; at 6 degrees per second and a 0.02 second frame it
                // advances 0.12 degrees.
                CachedTransform.position = s_RaceTrackCenter + turn * (CachedTransform.position - s_RaceTrackCenter);
                // Turns the orientation by the same amount, so the prop keeps its facing relative
                // to the drum.
                CachedTransform.rotation = turn * CachedTransform.rotation;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!Available)
            {
                return;
            }

            if (!other.transform.name.Contains("Target"))
            {
                return;
            }

            int star = 0, blood = 0, shield = 0, bomb = 0, obstacle = 0;
            switch (Kind(m_TypeId))
            {
                case 1: star = 1; break;
                case 2: shield = 1; break;
                case 3: blood = 1; break;
                case 4: bomb = 1; break;
                case 5: obstacle = 1; break;
                // Kind 0 covers conveyors, portals and any type id outside the listed ones; such
                // props neither hide nor score.
                default: return;
            }

            Log.Info("AR avoiding prop {0} (type {1}) hit the drone.", EntityId, m_TypeId);
            GameEntry.Entity.HideEntity(this);
            GameEntry.Event.Fire(this, ARAvoidingScoreEventArgs.Create(star, blood, shield, bomb, obstacle));
        }

        /// <summary>
        /// 道具种类：1 星星(61004)、2 护盾(61003)、3 血包(61005)、4 炸药(61002)、5 障碍物(61014 及以上，传送带 61009 与传送门 61052 除外)、0 无碰撞
        /// </summary>
        public static int Kind(int typeId)
        {
            switch (typeId)
            {
                case 61004: return 1;
                case 61003: return 2;
                case 61005: return 3;
                case 61002: return 4;
                case 61009:
                case 61052: return 0;
                // 61020 maps to 5, while 61100 and above, or an unlisted id below 61014, maps to
                // 0.
                default: return typeId >= 61014 && typeId < 61100 ? 5 : 0;
            }
        }
    }
}
