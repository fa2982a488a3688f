/*
 * Teleports the drone from a start-point block to its paired end block. Event handlers record the
 * latest step count, move command, drone colour, direction, pre-flip drone position and game
 * speed. When the drone interacts from a non-forward direction with a matching colour, the block
 * stops the flip tweens. It then shrinks the drone, moves it onto the end block and grows it back.
 * When the grow finishes it fires either a move-steps event for the remaining steps or an
 * interaction-complete event.
 */
using DG.Tweening;
using DroneProgramming;
using GameFramework;
using GameFramework.Event;
using GameMain;
using UnityEngine;
using System;
namespace LevelProgramming
{
	public class TeleportPointBlock : BlockGroup
	{
		[SerializeField]
		private TeleportPointBlock m_EndBlock;

		[SerializeField]
		private ColorMode m_ColorMode = ColorMode.None;


		/// <summary>
		/// The drone's normal scale; the grow tween and every reset return the drone to it.
		/// </summary>
		private readonly Vector3 m_DroneOriginLocalScale = Vector3.one * 1.8f;

		private ColorMode m_CurrentDroneColorMode = ColorMode.None;
		private MoveCommandsFunctionName m_MoveCommands = MoveCommandsFunctionName.None;
		private Direction m_Direction = Direction.Forward;

		/// <summary>
		/// True from the start of a teleport until its grow tween completes, which blocks
		/// overlapping teleports.
		/// </summary>
		private bool m_Interacting = false;
		private int m_Steps = 0;
		private Vector3 m_PositionBeforeFlipping = Vector3.zero;
		private float m_LevelGameSpeed = 1;

		private Sequence m_DroneScaleSequence = null;

		/// <summary>
		/// Only the start point of a pair with an assigned end block, and only within interactive
		/// distance, can teleport.
		/// </summary>
		public override bool Interactive => InteractionType == InteractionType.StartPoint
			&& m_EndBlock && InInteractiveDistance(Position);

		public override void Initialize(Transform drone)
		{
			base.Initialize(drone);
			GameEntry.Event.Subscribe(UpdateLevelStepsEventArgs.EventId, OnUpdateLevelSteps);
			GameEntry.Event.Subscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
			GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
		}



		public override void Shutdown()
		{
			base.Shutdown();
			GameEntry.Event.Unsubscribe(UpdateLevelStepsEventArgs.EventId, OnUpdateLevelSteps);
			GameEntry.Event.Unsubscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
			GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
		}

		private void OnUpdateLevelSteps(object sender, GameEventArgs e)
		{
			UpdateLevelStepsEventArgs ne = e as UpdateLevelStepsEventArgs;
			if (ne == null)
			{
				return;
			}
			m_Steps = ne.Steps;
		}

		private void OnEmbedCommand(object sender, GameEventArgs e)
		{
			EmbedCommandEventArgs ne = e as EmbedCommandEventArgs;
			if (ne == null)
			{
				return;
			}
			m_MoveCommands = ne.MoveCommands;
			m_PositionBeforeFlipping = ne.LevelFunctionData.DronePosition;
			// Empty strings fall back to the defaults; any other text must name an enum member,
			// because Enum.Parse throws on an unknown name.
			m_CurrentDroneColorMode = string.IsNullOrEmpty(ne.LevelFunctionData.ColorMode) ? ColorMode.None : (ColorMode)Enum.Parse(typeof(ColorMode), ne.LevelFunctionData.ColorMode);
			m_Direction = string.IsNullOrEmpty(ne.LevelFunctionData.Direction) ? Direction.Forward : (Direction)Enum.Parse(typeof(Direction), ne.LevelFunctionData.Direction);
		}

		private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
		{
			UpdateLevelGameSpeedEventArgs ne = e as UpdateLevelGameSpeedEventArgs;
			if (ne == null)
			{
				return;
			}
			m_LevelGameSpeed = ne.GameSpeed;
			// A zero-duration DOTimeScale applies the new speed to a running teleport at once.
			m_DroneScaleSequence?.DOTimeScale(m_LevelGameSpeed, 0);
		}

		protected override void InitializeProperties()
		{
			m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;

			m_MoveCommands = MoveCommandsFunctionName.None;
			m_Direction = Direction.Forward;
			m_Interacting = false;
			m_Steps = 0;
			m_CurrentDroneColorMode = ColorMode.None;
			if (!m_EndBlock)
			{
				Debug.LogError($"{name}的传送点组件中的终点已丢失!");
			}
		}

		public override void ResetBlockProperties()
		{
			m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;

			// Kills any teleport in flight and restores the drone's scale, so a level reset never
			// leaves the drone shrunk.
			m_DroneScaleSequence?.Kill();
			m_DroneScaleSequence = null;
			Drone.localScale = m_DroneOriginLocalScale;
			m_MoveCommands = MoveCommandsFunctionName.None;
			m_Direction = Direction.Forward;
			m_Interacting = false;
			m_Steps = 0;
			m_CurrentDroneColorMode = ColorMode.None;
		}

		public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
		{
			// Forward interactions are ignored and leave keepMoving unchanged.
			if (direction == Direction.Forward)
			{
				return;
			}
			base.UpdateInteractionPerformance(direction, ref keepMoving);
			keepMoving = true;
			TeleportPointInteractionAnimation();
		}

		private void TeleportPointInteractionAnimation()
		{
			// A colour mismatch clears the steps and cancels the teleport. A matching colour with
			// a command other than HorizontalMovement still teleports, but with zero steps, so it
			// ends in interaction-complete.
			if (m_ColorMode != m_CurrentDroneColorMode || m_MoveCommands != MoveCommandsFunctionName.HorizontalMovement)
			{
				m_Steps = 0;
				if(m_ColorMode != m_CurrentDroneColorMode)
				{
					return;
				}
			}
			if (!m_Interacting && Interactive)
			{
				m_Interacting = true;
				// Killing without completing leaves the drone where it is, so the flip cannot
				// finish and override the teleport.
				LevelGameUtility.DroneFlipMoveTween?.Kill(false);
				LevelGameUtility.DroneFlipRotateTween?.Kill(false);
				DroneScaleTween();
			}
		}

		private void DroneScaleTween()
		{
			Drone.DOKill(false);
			m_DroneScaleSequence?.Kill(false);
			m_DroneScaleSequence = DOTween.Sequence();

			Vector3 endValue = m_EndBlock ? m_EndBlock.Position : Position;
			// Height differences under 0.2 count as level. For example, with this block at y=1 and
			// the end block at y=3, height is 2. The target y is then DroneHeight+2 when the
			// recorded pre-flip y is 0, or that y plus 2 otherwise.
			float height = m_EndBlock.Position.y - Position.y;
			height = Mathf.Abs(height) < 0.2f ? 0 : height;
			endValue.y = m_PositionBeforeFlipping.y == 0 ? DroneHeight + height : m_PositionBeforeFlipping.y + height;
			// Runs from 0 to 0.2 seconds: the drone shrinks to nothing, then jumps to the end
			// block's position and rotation while invisible.
			m_DroneScaleSequence.Join(Drone.DOScale(Vector3.zero, 0.2f)
				.SetEase(Ease.Linear).OnComplete(() =>
				{
					Drone.SetPositionAndRotation(endValue, m_EndBlock.Rotation);
				}));
			// Runs from 0.2 to 0.4 seconds: the drone grows back, then the teleport ends and hands
			// control on.
			m_DroneScaleSequence.Insert(0.2f, Drone.DOScale(m_DroneOriginLocalScale, 0.2f)
				.SetEase(Ease.Linear).OnComplete(() =>
				{
					m_Interacting = false;
					if (m_Steps <= 0)
					{
						FireInteractiveCompleteEventArgs();
					}
					else
					{
						FireDroneMoveStepsEventArgs();
					}
				}));
			m_DroneScaleSequence.Play();
			// Applied after Play so the current game speed scales the whole 0.4-second sequence;
			// at speed 2 it takes 0.2 seconds.
			m_DroneScaleSequence.DOTimeScale(m_LevelGameSpeed, 0);
		}

		private void FireDroneMoveStepsEventArgs()
		{
			// Passes the leftover steps and the embed command's direction. Steps are then zeroed
			// so a later teleport cannot reuse them.
			DroneMoveStepsEventArgs ne = DroneMoveStepsEventArgs.Create(m_Steps, false, m_Direction);
			GameEntry.Event.Fire(this, ne);
			m_Steps = 0;
		}

        public override BlockGroupType BlockGroupType => LevelProgramming.BlockGroupType.TwoGroups;

		public override void OnEditorInitBlockGroup(BlockGroup centerBlock, BlockGroup endBlock)
		{
			base.OnEditorInitBlockGroup(centerBlock, endBlock);
			// Becomes null if the editor passes a block group that is not a TeleportPointBlock.
			m_EndBlock = endBlock as TeleportPointBlock;
		}

		public void OnEditorUpdateColorMode(ColorMode colorMode)
		{
			m_ColorMode = colorMode;
		}
	}
}
