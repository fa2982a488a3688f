/*
 * Runs one balloon. On show it picks a random color and score, and on each update it rises at the
 * data's speed. When a live bullet enters its trigger, both are hidden and the color and score go
 * to the balloon form.
 */
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
    /// <summary>
    /// 气球实体，匀速上升；被子弹击中时按颜色记分并消失
    /// </summary>
    public class Balloon : Entity
    {
        private static readonly System.Random s_Random = new System.Random();

        private BalloonData m_BalloonData;

        /// <summary>
        /// 颜色编号（0-2）
        /// </summary>
        public int ColorId { get; private set; }

        /// <summary>
        /// 击中得分（1-8）
        /// </summary>
        public int Score { get; private set; }

        protected override void OnShow(object userData)
        {
            base.OnShow(userData);

            m_BalloonData = userData as BalloonData;
            // Next(0, 3) excludes 3, so ColorId is 0, 1 or 2.
            ColorId = s_Random.Next(0, 3);
            Score = RandomScore(s_Random.Next(0, 100));
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);

            // Without BalloonData the balloon stays where it was shown.
            if (m_BalloonData == null)
            {
                return;
            }

            CachedTransform.localPosition += Vector3.up * m_BalloonData.Speed * elapseSeconds;
        }

        private void OnTriggerEnter(Collider other)
        {
            Bullet bullet = other.GetComponent<Bullet>();
            if (!Available || bullet == null || !bullet.Available)
            {
                return;
            }

            GameEntry.Entity.HideEntity(bullet);
            // The form is searched for on every hit; if none is open, the score is dropped but the
            // balloon still disappears.
            ARBalloonForm form = FindObjectOfType<ARBalloonForm>();
            if (form != null)
            {
                form.AddScoreQueue(ColorId, Score);
            }

            Log.Info("Balloon {0} hit: color {1}, score {2}.", EntityId, ColorId, Score);
            GameEntry.Entity.HideEntity(this);
        }

        /// <summary>
        /// 气球分数 1-8，按 0-99 的随机数分段
        /// </summary>
        public static int RandomScore(int random)
        {
            // The bands over 0 to 99 give 1 and 8 a 6% chance each, 2 and 7 11%, 3 and 6 15%, and
            // 4 and 5 18%; a draw of 50 scores 5.
            if (random < 6) return 1;
            if (random < 17) return 2;
            if (random < 32) return 3;
            if (random < 50) return 4;
            if (random < 68) return 5;
            if (random < 83) return 6;
            if (random < 94) return 7;
            return 8;
        }
    }
}
