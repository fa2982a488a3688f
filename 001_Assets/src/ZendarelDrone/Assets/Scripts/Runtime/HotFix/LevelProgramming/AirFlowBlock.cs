/*
 * A level block that, when a non-Forward move reaches it while the drone is low enough, runs the
 * move/rotate tween for the current command. It then carries the drone in a straight line to the
 * last of three ground points laid out along the block's forward axis. The block tracks the
 * current command and direction from EmbedCommand events, the step count from UpdateLevelSteps,
 * and the speed from UpdateLevelGameSpeed, which it applies to the running carry tween. When the
 * carry ends, it fires DroneMoveSteps with the stored steps and direction and then zeroes the
 * steps. Initialize subscribes the three handlers and Shutdown removes them, so the two must be
 * called in pairs.
 */
using System;
using DG.Tweening;
using DroneProgramming;
using GameFramework.Event;
using UnityEngine;

namespace LevelProgramming {
    public class AirFlowBlock : Block {
        /// <summary>
        /// InitAffectedBlocks rebuilds the serialized array at this length, so any size or values
        /// set in the inspector are replaced.
        /// </summary>
        private readonly int m_AffectedBlocksLength = 3;

        [Space(5.0f), SerializeField] private Vector3[] m_AffectedBlocks = new Vector3[3];

        private MoveCommandsFunctionName m_MoveCommands;
        private Direction m_Direction = Direction.Forward;

        private bool m_Affecting;
        private int m_Steps;

        private float m_LevelGameSpeed = 1.0f;
        private Tween m_Tween;

        /// <summary>
        /// Only height is checked here; closeness to the block is checked separately by
        /// InAffectedArea.
        /// </summary>
        public override bool Interactive => DroneHeight <= MaxInteractionHeight;

        #region Initialize
        public override void Initialize(Transform drone) {
            base.Initialize(drone);
            GameMain.GameEntry.Event.Subscribe(UpdateLevelStepsEventArgs.EventId, OnUpdateLevelSteps);
            GameMain.GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
            GameMain.GameEntry.Event.Subscribe(GameMain.EmbedCommandEventArgs.EventId, OnEmbedCommand);
        }
        public override void Shutdown() {
            base.Shutdown();
            GameMain.GameEntry.Event.Unsubscribe(UpdateLevelStepsEventArgs.EventId, OnUpdateLevelSteps);
            GameMain.GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
            GameMain.GameEntry.Event.Unsubscribe(GameMain.EmbedCommandEventArgs.EventId, OnEmbedCommand);
        }
        private void OnUpdateLevelSteps(object sender, GameEventArgs e) {
            var eventArgs = e as UpdateLevelStepsEventArgs;
            if (eventArgs == null) {
                return;
            }

            m_Steps = eventArgs.Steps;
        }
        private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e) {
            var eventArgs = e as UpdateLevelGameSpeedEventArgs;
            // The speed is stored for later carries and passed to DoTimeScale with the current
            // tween, which is null when no carry has been started.
            m_LevelGameSpeed = eventArgs.GameSpeed;
            DoTimeScale(m_Tween,m_LevelGameSpeed);
        }
        private void OnEmbedCommand(object sender, GameEventArgs e) {
            var eventArgs = e as GameMain.EmbedCommandEventArgs;
            if (eventArgs == null) {
                return;
            }
            m_MoveCommands = eventArgs.MoveCommands;
            // An empty direction means Forward; Enum.Parse throws on a name that is not a
            // Direction member.
            m_Direction = string.IsNullOrEmpty(eventArgs.LevelFunctionData.Direction)
                ? Direction.Forward
                : (Direction) Enum.Parse(typeof(Direction), eventArgs.LevelFunctionData.Direction);
        }
        /// <summary>
        /// Unlike the reset below, this reads the global LevelGameUtility speed and rebuilds the
        /// three points. It does not call the base method.
        /// </summary>
        protected override void InitializeProperties() {
            m_MoveCommands = MoveCommandsFunctionName.None;
            m_Direction = Direction.Forward;
            m_Affecting = false;
            m_Steps = 0;
            m_Tween = null;
            m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
            InitAffectedBlocks();
        }
        public override void ResetBlockProperties() {
            m_MoveCommands = MoveCommandsFunctionName.None;
            m_Direction = Direction.Forward;
            m_Affecting = false;
            m_Steps = 0;
            // Killing the tween without completing it skips its OnComplete, so no DroneMoveSteps
            // event fires for an interrupted carry. The stored speed and points are kept.
            m_Tween?.Kill();
            m_Tween = null;
        }
        #endregion

        /// <summary>
        /// The points are at ground height: the block's position, then 0.5 and 1.0 units along its
        /// forward axis. For example, a block at (2,1,3) facing +z gives (2,0,3), (2,0,3.5) and
        /// (2,0,4).
        /// </summary>
        private void InitAffectedBlocks() {
            m_AffectedBlocks = new Vector3[m_AffectedBlocksLength];
            m_AffectedBlocks[0] = m_CachedTransform.position;
            m_AffectedBlocks[0].y = 0;
            m_AffectedBlocks[1] = m_AffectedBlocks[0] + m_CachedTransform.forward * 0.5f;
            m_AffectedBlocks[2] = m_AffectedBlocks[1] + m_CachedTransform.forward * 0.5f;
        }
        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving) {
            // Forward moves pass through without changing keepMoving. Any other direction runs the
            // base step, then forces keepMoving to true and tries the carry.
            if (direction == Direction.Forward) {
                return;
            }

            base.UpdateInteractionPerformance(direction, ref keepMoving);
            keepMoving = true;
            AirFlowInteractionAnimation();
        }
        private void AirFlowInteractionAnimation() {
            // m_Affecting blocks a second carry until the current one completes. The index of the
            // point the drone is nearest is passed on to set the duration.
            if (m_Affecting || !Interactive || !InAffectedArea(out int index)) {
                return;
            }
            m_Affecting = true;
            LevelGameUtility.DOTweenMoveAndRotate(Drone, m_MoveCommands,false, () => { DOTweenMove(index); });
        }
        private void DOTweenMove(int index) {
            var tempPosition = m_AffectedBlocks[2];
            tempPosition.y = DroneHeight;
            // Duration is distance divided by 0.5, which is two seconds per unit before time
            // scaling, measured from the ground point and not from the drone. From index 0 the
            // distance is 1.0, giving 2 s; from index 1 it is 0.5, giving 1 s.
            var duration = Vector3.Distance(m_AffectedBlocks[2], m_AffectedBlocks[index]) / 0.5f;
            m_Tween = Drone.DOMove(tempPosition, duration).SetEase(Ease.Linear).OnComplete(() => {
                // Snaps to the exact target on completion, then clears the busy flag before
                // reporting the move.
                Drone.position  = tempPosition;
                m_Affecting = false;
                FireDroneMoveStepsEventArgs();
            });
            DoTimeScale(m_Tween, m_LevelGameSpeed);
        }
        private void FireDroneMoveStepsEventArgs(bool halfSetp = false) {
            var eventArgs = DroneMoveStepsEventArgs.Create(m_Steps,halfSetp,m_Direction);
            GameMain.GameEntry.Event.Fire(this,eventArgs);
            // Steps are zeroed after the fire, so a later carry reports 0 unless a new
            // UpdateLevelSteps event arrives first.
            m_Steps = 0;
        }
        
        private bool InAffectedArea(out int index) {
            index = -1;
            // Only indices 0 and 1 are tested (j < 2), so a drone already at the last point gets
            // no carry. The first point within 0.05 wins.
            for (int i = m_AffectedBlocksLength - 1, j = 0; j < i; j++) {
                if (!InInteractiveDistance(m_AffectedBlocks[j], 0.05f, true)) {
                    continue;
                }
                index = j;
                return true;
            }
            return false;
        }
    }
}
