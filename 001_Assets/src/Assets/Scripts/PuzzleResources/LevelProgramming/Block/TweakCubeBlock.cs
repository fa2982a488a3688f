/*
 * A coloured cube that reacts the first time the drone enters the 1.5-unit box around the block.
 * OnUpdate checks the box every frame, and a latch keeps the reaction from repeating until reset.
 * For red, yellow or green cubes, a drone whose last embed-command colour matches shrinks the cube
 * away. Otherwise a timed sequence plays smoke, shows the bomb and then the explosion. If the
 * drone is still inside the box at the explosion, it is moved, its tweens stopped and an
 * interaction-complete event with true is fired. ResetBlockProperties restores the cube and hides
 * the effects.
 */
using DG.Tweening;
using DroneProgramming;
using GameFramework;
using GameFramework.Event;
using GameMain;
using UnityEngine;

namespace LevelProgramming
{
	public class TweakCubeBlock : Block
	{

		[Space(5f)]
		[SerializeField]
		private ColorMode m_ColorMode = ColorMode.None;

		[Space(3f)]
		[SerializeField]
		private Transform m_TweakCube;

		[SerializeField]
		private Transform m_Bomb;

		[SerializeField]
		private ParticleSystem m_Exploded;

		[SerializeField]
		private ParticleSystem m_Smoke;

		private MoveCommandsFunctionName m_MoveCommands = MoveCommandsFunctionName.None;
		private ColorMode m_CurrentDroneColorMode = ColorMode.None;

		/// <summary>
		/// Captured during initialisation so a reset can restore the cube after it has been scaled
		/// to zero.
		/// </summary>
		private Vector3 m_TweakCubeOriginScale = Vector3.zero;
		/// <summary>
		/// Set on first entry and cleared only by initialisation or reset, so each cube reacts once
		/// per run.
		/// </summary>
		private bool m_InAffectedDistance = false;
		private Sequence m_Sequence = null;
		private float m_LevelGameSpeed = 1;

		public override void Initialize(Transform drone)
		{
			base.Initialize(drone);
			GameEntry.Event.Subscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
			GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
		}

		public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
		{
			base.OnUpdate(elapseSeconds, realElapseSeconds);
			GetTweakCubeAffectedDistance();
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
			if (ne == null)
			{
				return;
			}
			m_MoveCommands = ne.MoveCommands;
			m_CurrentDroneColorMode = string.IsNullOrEmpty(ne.LevelFunctionData.ColorMode) ? ColorMode.None : (ColorMode)System.Enum.Parse(typeof(ColorMode), ne.LevelFunctionData.ColorMode);
		}

		private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
		{
			UpdateLevelGameSpeedEventArgs ne = e as UpdateLevelGameSpeedEventArgs;
			if (ne == null)
			{
				return;
			}
			m_LevelGameSpeed = ne.GameSpeed;
			m_Sequence?.DOTimeScale(m_LevelGameSpeed, 0);
		}

		protected override void InitializeProperties()
		{
			m_CurrentDroneColorMode = ColorMode.None;
			m_InAffectedDistance = false;
			// Falls back to one when no cube is assigned, so the stored scale is never zero.
			m_TweakCubeOriginScale = m_TweakCube ? m_TweakCube.localScale : Vector3.one;
			m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
			if(!m_TweakCube || !m_Bomb || !m_Exploded || !m_Smoke)
			{
				Debug.LogError($"{name}的魔方组件中的魔方、炸弹、爆炸特效、烟雾特效已丢失!");
			}
		}

		public override void ResetBlockProperties()
		{
			m_MoveCommands = MoveCommandsFunctionName.None;
			m_CurrentDroneColorMode = ColorMode.None;
			m_InAffectedDistance = false;

			m_Sequence?.Kill(false);
			m_Sequence = null;

			if (m_TweakCube)
			{
				m_TweakCube.localScale = m_TweakCubeOriginScale;
			}
			if (m_Bomb)
			{
				m_Bomb.gameObject.SetActive(false);
			}
			if (m_Smoke)
			{
				m_Smoke.Stop();
				m_Smoke.gameObject.SetActive(false);
			}
			if (m_Exploded)
			{
				m_Exploded.Stop();
				m_Exploded.gameObject.SetActive(false);
			}
			base.ResetBlockProperties();
		}

		/// <summary>
		/// Returns the bounds as min/max pairs per axis. For Position (2,0,1) and radius 0.75 that
		/// is [1.25, 2.75, -0.75, 0.75, 0.25, 1.75].
		/// </summary>
		private float[] GetCubePoints(float radius = 0.75f)
		{
			float x1 = Position.x - radius;
			float x2 = Position.x + radius;
			float y1 = Position.y - radius;
			float y2 = Position.y + radius;
			float z1 = Position.z - radius;
			float z2 = Position.z + radius;
			return new float[] { x1, x2, y1, y2, z1, z2 };
		}

		private bool InRange(float radius = 0.75f)
		{
			float[] points = GetCubePoints(radius);
			if(points == null || points.Length == 0 || !Drone)
			{
				return false;
			}
			// Bounds are inclusive, so a drone exactly on a face counts as inside; with no drone
			// the check is false.
			bool inX = Drone.position.x >= points[0] && Drone.position.x <= points[1];
			bool inY = Drone.position.y >= points[2] && Drone.position.y <= points[3];
			bool inZ = Drone.position.z >= points[4] && Drone.position.z <= points[5];
			return (inX && inY && inZ);
		}

		private void GetTweakCubeAffectedDistance()
		{
			if (!m_InAffectedDistance && InRange())
			{
				m_InAffectedDistance = true;
				TweakCubeAnimation();
			}
		}

		private void TweakCubeAnimation()
		{
			switch (m_ColorMode)
			{
				case ColorMode.None:
					AttackTweakCubeAnimation();
					break;
				case ColorMode.RedColor:
				case ColorMode.YellowColor:
				case ColorMode.GreenColor:
					LightTweakCubeAnimation();
					break;
				// An orange cube triggers nothing here.
				case ColorMode.OrangeColor:
					break;
			}
		}

		private void AttackTweakCubeAnimation()
		{

		}

		private void LightTweakCubeAnimation()
		{
			// Compares against the colour from the most recent embed command, which is None until
			// one arrives.
			if (m_ColorMode == m_CurrentDroneColorMode)
			{
				UnlockTweakCube();
			}
			else
			{
				BombExploded(() =>
				{
					// 爆炸范围内
					if (!InRange())
					{
						return;
					}
					LevelGameUtility.DOTweenMoveAndRotate(Drone, m_MoveCommands, false, () =>
					{
						FallingDown(Drone);
						FireInteractiveCompleteEventArgs(true);
					});
				});
			}
		}

		private void UnlockTweakCube()
		{
			// This tween is outside m_Sequence, so it runs at normal speed and a reset does not
			// kill it.
			m_TweakCube.DOScale(Vector3.zero, 0.5f);
		}

		private void BombExploded(System.Action OnStepComplete)
		{
			// With any effect reference missing, the callback still runs at once so the level flow
			// continues without the animation.
			if(!m_TweakCube || !m_Bomb || !m_Exploded || !m_Smoke)
			{
				Debug.LogError($"{name}的魔方组件中的魔方、炸弹、爆炸特效、烟雾特效已丢失!");
				OnStepComplete?.Invoke();
				return;
			}

			// The previous sequence is killed without completing, so its callbacks do not fire
			// alongside the new one.
			m_Sequence?.Kill(false);
			m_Sequence = DOTween.Sequence();
			// OnStart is attached to the sequence, so the smoke starts as soon as the sequence
			// begins while the cube shrinks over 0.5 seconds.
			m_Sequence.Join(m_TweakCube.DOScale(Vector3.zero, 0.5f)).OnStart(() =>
			{
				m_Smoke.gameObject.SetActive(true);
				m_Smoke.Play();
			});
			// The three timed tweens of 0.7, 1.7 and 2 seconds are all inserted at time 0. They
			// carry the bomb appearing, the explosion with the callback, and the smoke switching
			// off.
			m_Sequence.Insert(0, DOTweenUtility.SingleDOTweenTo(0.7f, () =>
			{
				m_Bomb.gameObject.SetActive(true);
			}));
			m_Sequence.Insert(0, DOTweenUtility.SingleDOTweenTo(1.7f, () =>
			{
				m_Bomb.gameObject.SetActive(false);
				m_Exploded.gameObject.SetActive(true);
				m_Exploded.Play();
				OnStepComplete?.Invoke();
			}));
			m_Sequence.Insert(0, DOTweenUtility.SingleDOTweenTo(2, () =>
			{
				m_Smoke.gameObject.SetActive(false);
			}));
			m_Sequence.Play();
			// Scales every step of the timeline; at speed 2 the explosion arrives after 0.85
			// seconds instead of 1.7.
			m_Sequence.DOTimeScale(m_LevelGameSpeed, 0);
		}

		private void FallingDown(Transform drone, float duration = 0.3f)
		{
			// Stops the drone's running tweens without completing them, leaving it where the move
			// left it.
			drone.DOKill(false);
		}
	}
}
