/*
 * A level block that reacts when a non-Forward move reaches it. It shows and plays a ground-impact
 * particle effect and runs the move/rotate tween for the current command. When that tween
 * finishes, it starts a 0.5 DOTweenUtility tween whose callback calls
 * FireInteractiveCompleteEventArgs(true, false). The current command comes from EmbedCommand
 * events, and a Flip aimed at this block's transform hash sets the interacting flag, which
 * prevents the animation from starting. A reset stops the effect, hides it and kills the pending
 * tween.
 */
using DG.Tweening;
using GameFramework.Event;
using UnityEngine;

namespace LevelProgramming {
	public class LandShatteredBlock : Block {
		[Space(5.0f), SerializeField] private ParticleSystem m_GroundImpact;

		private MoveCommandsFunctionName m_MoveCommands;
		private bool m_Interacting;
		private Tween m_ImpactTween;
		
		#region Initialize
        public override void Initialize(Transform drone) {
            base.Initialize(drone);
            GameMain.GameEntry.Event.Subscribe(GameMain.EmbedCommandEventArgs.EventId, OnEmbedCommand);
        }
        public override void Shutdown() {
            base.Shutdown();
            GameMain.GameEntry.Event.Unsubscribe(GameMain.EmbedCommandEventArgs.EventId, OnEmbedCommand);
        }
        private void OnEmbedCommand(object sender, GameEventArgs e) {
	        var eventArgs = e as GameMain.EmbedCommandEventArgs;
	        if (eventArgs == null) {
		        return;
	        }

	        m_MoveCommands = eventArgs.MoveCommands;
	        // The flag is overwritten by every EmbedCommand, so it is true only for a Flip that
	        // targets this block. Any other command clears it again.
	        m_Interacting = eventArgs.MoveCommands == MoveCommandsFunctionName.Flip &&
	                        eventArgs.LevelFunctionData.BlockHashCode == m_CachedTransform.GetHashCode();
        }
        protected override void InitializeProperties() {
	        base.InitializeProperties();
	        m_Interacting = false;
	        // A missing effect is logged here and again on each interaction, but the interaction
	        // still runs without it.
	        if (!m_GroundImpact) {
		        Debug.LogError($"{name}的碎裂土块组件中的碎裂特效已丢失!");
	        }
        }
        public override void ResetBlockProperties() { 
	        base.ResetBlockProperties();
            m_MoveCommands = MoveCommandsFunctionName.None;
            m_Interacting = false;
            // The pending 0.5 tween is killed and dropped, so it is not left running after a
            // reset.
            m_ImpactTween?.Kill();
            m_ImpactTween = null;
            if (m_GroundImpact) {
	            m_GroundImpact.Stop();
	            m_GroundImpact.gameObject.SetActive(false);
            }
        }
        #endregion
        
        public override void UpdateInteractionPerformance(DroneProgramming.Direction direction, ref bool keepMoving) {
	        // Forward moves are ignored; any other direction runs the base step, forces keepMoving
	        // to true and starts the animation.
	        if (direction == DroneProgramming.Direction.Forward) {
		        return;
	        }
	        base.UpdateInteractionPerformance(direction, ref keepMoving);
	        keepMoving = true;
	        LandShatteredInteractionAnimation();
        }
		private void LandShatteredInteractionAnimation() {
			// m_Interacting is never cleared by the completion path, so the animation runs at most
			// once until a reset or a non-Flip EmbedCommand clears it.
			if (m_Interacting) {
				return;
			}

			m_Interacting = true;
			if (m_GroundImpact) {
				m_GroundImpact.gameObject.SetActive(true);
				m_GroundImpact.Play();
			}
			else {
				Debug.LogError($"{name}的碎裂土块组件中的碎裂特效已丢失!");
			}
			LevelGameUtility.DOTweenMoveAndRotate(Drone, m_MoveCommands,false, DOTweenMove);
		}
		private void DOTweenMove() {
			m_ImpactTween = GameMain.DOTweenUtility.SingleDOTweenTo(0.5f, delegate {
				FireInteractiveCompleteEventArgs(true, false);
			});
		}
	}
}
