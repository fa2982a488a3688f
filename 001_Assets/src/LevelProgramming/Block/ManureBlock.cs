/*
 * Collectible block that, when the drone enters its trigger, grows and then shrinks while being
 * pulled toward the drone, then hides. Its sequence runs at the level game speed. That speed is
 * read at property init and updated from UpdateLevelGameSpeedEventArgs; Initialize subscribes to
 * the event and Shutdown unsubscribes.
 */
using DG.Tweening;
using GameFramework.Event;
using UnityEngine;

namespace LevelProgramming
{
    public class ManureBlock : Block
    {
        private readonly float m_Duration = 0.7f;

        /// <summary>
        /// Time scale applied to the collection sequence, where 1 plays at normal speed.
        /// </summary>
        private float m_LevelGameSpeed = 1f;
        private Sequence m_Sequence = null;

        public override void Initialize(Transform drone)
        {
            base.Initialize(drone);
            LevelGameUtility.CurrentManureNumbers = 0;
            // Paired with the Unsubscribe in Shutdown.
            GameMain.GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            GameMain.GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
        }

        private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
        {
            var ne = e as UpdateLevelGameSpeedEventArgs;
            if (ne == null)
            {
                return;
            }

            m_LevelGameSpeed = ne.GameSpeed;

            // DOTimeScale with duration 0 changes a running sequence's speed at once; when no
            // sequence exists, the stored value is applied when the next one starts.
            m_Sequence?.DOTimeScale(m_LevelGameSpeed, 0);
        }


        protected override void InitializeProperties()
        {
            base.InitializeProperties();
            gameObject.SetActive(true);
            // Reads the current level speed, so a sequence started before any speed event still
            // runs at that speed.
            m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
        }

        public override void ResetBlockProperties()
        {
            m_Sequence?.Kill();
            m_Sequence = null;
            m_CachedTransform.DOKill();
            LevelGameUtility.CurrentManureNumbers = 0;
            base.ResetBlockProperties();
            gameObject.SetActive(true);
        }


        public override void UpdateInteractionPerformance(DroneProgramming.Direction direction, ref bool keepMoving)
        {
            // Moving down returns at once and leaves keepMoving untouched; other directions run
            // the base handling and then force keepMoving to true.
            if (direction == DroneProgramming.Direction.Down)
            {
                return;
            }

            base.UpdateInteractionPerformance(direction, ref keepMoving);
            keepMoving = true;
        }


        /// <summary>
        /// Runs two appended 0.7 s phases, a 1.3 times scale-up followed by a shrink to zero. Each
        /// update of the shrink starts a new 0.7 s DOMove toward the drone's current position. The
        /// sequence lasts 1.4 s unscaled; at game speed 2 it plays in 0.7 s.
        /// </summary>
        private void ManureCollectionAnimation()
        {
            m_Sequence?.Kill();
            m_Sequence = DOTween.Sequence();
            var sourceScale = m_OriginLocalScale * 1.3f;
            m_Sequence.Append(
                m_CachedTransform.DOScale(sourceScale, m_Duration).SetEase(Ease.Linear));
            m_Sequence.Append(m_CachedTransform.DOScale(Vector3.zero, m_Duration).OnUpdate(() =>
            {
                m_CachedTransform.DOMove(Drone.position, m_Duration);
            }).SetEase(Ease.Linear));
            m_Sequence.OnComplete(() => { gameObject.SetActive(false); });
            m_Sequence.Play();
            // Applied right after Play so the new sequence starts at the current game speed.
            m_Sequence.DOTimeScale(m_LevelGameSpeed, 0);
            // The counter rises when collection starts, before the animation finishes.
            LevelGameUtility.CurrentManureNumbers++;
        }


        private void OnTriggerEnter(Collider other)
        {
            if (other == null)
            {
                return;
            }

            if (other.transform == null)
            {
                return;
            }

            if (Drone == null)
            {
                return;
            }

            if (m_InteractComplete)
            {
                return;
            }

            // Only the drone's transform, matched by hash code, starts collection, and setting the
            // flag first means later entries do nothing while it stays set.
            if (other.transform.GetHashCode() == Drone.GetHashCode())
            {
                m_InteractComplete = true;
                ManureCollectionAnimation();
            }
        }
    }
}
