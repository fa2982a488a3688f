/*
 * A block that reacts to how far the drone is from it across the ground plane. Each frame it shows
 * a wall while the drone is within 0.5 units. Otherwise it hides the wall and keeps the second
 * material copied from m_saomiao. Setting CodeTagcard swaps in m_saomiao_run and switches back
 * after 0.5 seconds. Initialize subscribes to embed-command and game-speed events, and Shutdown
 * must remove the same two subscriptions.
 */
using DroneProgramming;
using GameFramework;
using GameFramework.Event;
using GameMain;
using System;
using UnityEngine;

namespace LevelProgramming
{
	public class TagCardBlock : Block
	{
		[Space(5)]
		[SerializeField]
		[Tooltip("标签卡的方向")]
		private Direction m_Direction = Direction.Left;

		[SerializeField]
		private GameObject wall;

		[SerializeField]
		private Material m_saomiao;
		[SerializeField]
		private Material m_saomiao_run;
		private float m_distance;
		private Transform t_drone;

		private float m_LevelGameSpeed = 1;

		public bool CodeTagcard = false;

		public Direction M_Direction => m_Direction;

		public override void Initialize(Transform drone)
		{
			base.Initialize(drone);
			t_drone = drone;//获得无人机位置
			GameEntry.Event.Subscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
			GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
		}

		public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
		{
			base.OnUpdate(elapseSeconds, realElapseSeconds);

			// Height is ignored. For a block at (0,0,0) and a drone at (1,5,0) the distance is 1,
			// which hides the wall. Until a drone is known, m_distance stays 0, so the wall shows.
			if (t_drone)
			{
				m_distance = Vector3.Distance(new Vector3(transform.position.x, 0,
				transform.position.z), new Vector3(t_drone.position.x,0,t_drone.position.z));
			}

			if (m_distance > 0.5f)
			{
				wall.SetActive(false);
				// Renderer.materials returns this renderer's own material instances, so the copy
				// changes only this block; the renderer needs at least two material slots.
				GetComponent<Renderer>().materials[1].CopyPropertiesFromMaterial(m_saomiao);
			}
			else
			{
				wall.SetActive(true);
			}

			if (CodeTagcard)
            {
				GetComponent<Renderer>().materials[1].CopyPropertiesFromMaterial(m_saomiao_run);
				// Clearing the flag limits the swap to one per request instead of repeating it
				// every frame.
				CodeTagcard = false;
                DOTweenUtility.SingleDOTweenTo(0.5f, delegate {

					GetComponent<Renderer>().materials[1].CopyPropertiesFromMaterial(m_saomiao);
				});
            }
		}

		public override void Shutdown()
		{
			base.Shutdown();
			GameEntry.Event.Unsubscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
			GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
		}

		private void OnEmbedCommand(object sender, GameEventArgs e)
		{
			EmbedCommandEventArgs ne = e as EmbedCommandEventArgs;
			// Only a TagCard embed command that reaches an interactive block gets past this check.
			if (ne == null || ne.EmbedCommands != LevelEmbedCommandsFunctionName.TagCard || !Interactive)
			{
				return;
			}

			if (!Interactive)
			{
				FireInteractiveCompleteEventArgs();
			}
		}

		private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
		{
			UpdateLevelGameSpeedEventArgs ne = e as UpdateLevelGameSpeedEventArgs;
			if (ne == null)
			{
				return;
			}

			m_LevelGameSpeed = ne.GameSpeed;
		}

		protected override void InitializeProperties()
		{
			// Restores the idle look and reads the level's current speed, because that speed is
			// otherwise only learned from later events.
			GetComponent<Renderer>().materials[1].CopyPropertiesFromMaterial(m_saomiao);
			m_InteractComplete = false;
			m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
		}

		public override void ResetBlockProperties()
		{
			GetComponent<Renderer>().materials[1].CopyPropertiesFromMaterial(m_saomiao);
			base.ResetBlockProperties();
		}

        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            base.UpdateInteractionPerformance(direction, ref keepMoving);
			// This replaces whatever the base call set, so the drone keeps moving only when this
			// block is flyable.
			keepMoving = Flyable;
		}



	}
}
