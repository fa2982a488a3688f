/*
 * A level block that lifts the drone straight up to MaxInteractionHeight over the block. This
 * happens when a non-Forward move reaches it while the drone is below that height and within 0.05
 * of the block. The block keeps the command and direction only from HorizontalMovement
 * EmbedCommand events, along with the step count and game speed from their events. After the
 * move/rotate tween it kills all tweens on the drone, starts the linear lift scaled by the game
 * speed, and on completion fires DroneMoveSteps and zeroes the steps. Handlers are subscribed in
 * Initialize and removed in Shutdown.
 */
using System;
using DG.Tweening;
using DroneProgramming;
using GameFramework.Event;
using UnityEngine;

namespace LevelProgramming {
    public class WindTunnelBlock : Block {
        private MoveCommandsFunctionName m_MoveCommands;
        private Direction m_Direction = Direction.Forward;

        private bool m_Interacting;
        private int m_Steps;

        private float m_LevelGameSpeed = 1.0f;
        private Tween m_Tween;

        /// <summary>
        /// Unlike AirFlowBlock, the height test is strict and includes a 0.05 distance check
        /// against the block's position.
        /// </summary>
        public override bool Interactive => DroneHeight < MaxInteractionHeight && InInteractiveDistance(Position, 0.05f, true);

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
            m_LevelGameSpeed = eventArgs.GameSpeed;
            DoTimeScale(m_Tween,m_LevelGameSpeed);
        }
        private void OnEmbedCommand(object sender, GameEventArgs e) {
            var eventArgs = e as GameMain.EmbedCommandEventArgs;
            // Other commands are ignored, so the stored command and direction keep their last
            // HorizontalMovement values, or the reset values.
            if (eventArgs == null || eventArgs.MoveCommands != MoveCommandsFunctionName.HorizontalMovement) {
                return;
            }
            m_MoveCommands = eventArgs.MoveCommands;
            m_Direction = string.IsNullOrEmpty(eventArgs.LevelFunctionData.Direction)
                ? DroneProgramming.Direction.Forward
                : (DroneProgramming.Direction) Enum.Parse(typeof(DroneProgramming.Direction), eventArgs.LevelFunctionData.Direction);
        }
        /// <summary>
        /// Takes the current global LevelGameUtility speed; it does not call the base method.
        /// </summary>
        protected override void InitializeProperties() {
            m_MoveCommands = MoveCommandsFunctionName.None;
            m_Direction = DroneProgramming.Direction.Forward;
            m_Interacting = false;
            m_Steps = 0;
            m_Tween = null;
            m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
        }
        public override void ResetBlockProperties() {
            m_MoveCommands = MoveCommandsFunctionName.None;
            m_Direction = DroneProgramming.Direction.Forward;
            m_Interacting = false;
            m_Steps = 0;
            // Killing without completing skips OnComplete, so an interrupted lift fires no
            // DroneMoveSteps event.
            m_Tween?.Kill();
            m_Tween = null;
        }
        #endregion


        public override void UpdateInteractionPerformance(DroneProgramming.Direction direction, ref bool keepMoving) {
            // Forward moves pass through unchanged; other directions run the base step, force
            // keepMoving to true and try the lift.
            if (direction == DroneProgramming.Direction.Forward) {
                return;
            }
            base.UpdateInteractionPerformance(direction, ref keepMoving);
            keepMoving = true;
            WindTunnelInteractionAnimation();
        }
        private void WindTunnelInteractionAnimation() {
            // m_Interacting blocks a second lift until the current one completes.
            if (m_Interacting || !Interactive) {
                return;
            }
    
            m_Interacting = true;
            LevelGameUtility.DOTweenMoveAndRotate(Drone, m_MoveCommands,false, DOTweenMove);
        }
        private void DOTweenMove() {
            // Duration is the remaining height divided by 0.5, which is two seconds per unit
            // before time scaling. For example, a drone at 0.5 with a maximum of 2.0 takes 3 s.
            var duration = (MaxInteractionHeight - DroneHeight) / 0.5f;
            m_Tween = null;
            // DOKill stops every tween targeting the drone transform, so nothing left from the
            // move/rotate step competes with the lift.
            Drone.DOKill();
            // The target keeps the block's x and z, with y raised to the maximum height.
            var tempPosition = Position;
            tempPosition.y = MaxInteractionHeight;
            m_Tween = Drone.DOMove(tempPosition, duration).SetEase(Ease.Linear).OnComplete(() => {
                Drone.position = tempPosition;
                m_Interacting = false;
                FireDroneMoveStepsEventArgs();
            });
            DoTimeScale(m_Tween, m_LevelGameSpeed);
        }
        private void FireDroneMoveStepsEventArgs() {
            var eventArgs = DroneMoveStepsEventArgs.Create(m_Steps,false,m_Direction);
            GameMain.GameEntry.Event.Fire(this,eventArgs);
            // Steps are zeroed after the fire, so a later lift reports 0 unless UpdateLevelSteps
            // arrives again.
            m_Steps = 0;
        }
    }
}
