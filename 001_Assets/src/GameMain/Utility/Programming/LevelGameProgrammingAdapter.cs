/*
 * Turns JSON messages from a web block editor into drone animations and replies to the page when
 * each block finishes. UpdateWebSocketMessage parses each message into m_Queue. On each OnUpdate
 * tick, CurrentFuntionDataEnqueueData moves at most one message into m_CurrentFunctionDataQueue,
 * sending block-count messages off as an event instead. UpdateCommands then makes it
 * m_CurrentFunctionData and RunMoveCommands starts the matching DOTween motion, scaled by
 * m_LevelGameSpeed, whose completion callback posts the block's result back after a short delay.
 * m_DroneStatus and m_DroneLastStatus gate commands by launch, flight and landing state.
 * Initialize must run first to subscribe the game events, InitProgrammingAdapter must supply the
 * drone before OnUpdate does anything, and Shutdown unsubscribes and kills every stored tween.
 */
using DG.Tweening;
using DroneProgramming;
using GameFramework;
using GameFramework.Event;
using GameFramework.Localization;
using LevelProgramming;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace GameMain
{
	/// <summary>
	/// 关卡的编程适配器。
	/// </summary>
	public class LevelGameProgrammingAdapter : ProgrammingAdapter
	{
		/// <summary>
		/// Seconds between a block's animation finishing and the completion message reaching the
		/// page; both OnCompleteCallback overloads wait this long.
		/// </summary>
		private readonly float m_CompleteDelayTime = 0.3f;
		private Transform m_Drone;
		private EmissionComponent m_Emission;
		private AnimatorManager m_DroneAnimator;
		/// <summary>
		/// Raw parsed messages from the socket; CurrentFuntionDataEnqueueData drains at most one
		/// per frame.
		/// </summary>
		private readonly Queue<LevelFunctionData> m_Queue = new Queue<LevelFunctionData>();
		/// <summary>
		/// Each frame adds at most one item here and UpdateCommands removes one right after, so the
		/// queue is empty between frames. This is why the class and function names returned
		/// alongside always describe the item being dispatched.
		/// </summary>
		private readonly Queue<LevelFunctionData> m_CurrentFunctionDataQueue = new Queue<LevelFunctionData>();
		/// <summary>
		/// Completion delegates read ClassType, FuncType and EmbedId from this field when they
		/// fire, not when they are created, so starting a newer command changes what an older
		/// pending callback reports.
		/// </summary>
		private LevelFunctionData m_CurrentFunctionData;
		/// <summary>
		/// Records the status the latest command asked for, or ErrorCommand when the guard methods
		/// reject a command; only the AllCommandClear case reads it.
		/// </summary>
		private ProgramDroneStatus m_DroneLastStatus;
		/// <summary>
		/// The drone's current state, assigned in RunMoveCommands right after a motion starts;
		/// LaunchCommand, LandCommand and IsErrorCommand compare against it.
		/// </summary>
		private ProgramDroneStatus m_DroneStatus;
		public ProgramDroneStatus DroneStatus
		{
			get
			{
				return m_DroneStatus;
			}
		}

		/// <summary>
		/// m_Tween holds the latest single motion tween and m_Sequence holds the half-step
		/// sequence, so speed changes, resets and Shutdown can reach them.
		/// </summary>
		private Tween m_Tween;
		private Sequence m_Sequence;

		/// <summary>
		/// Holds the last workspace JSON the page sent, with every backslash removed; Shutdown
		/// clears it.
		/// </summary>
		public string BlockJsonData
		{
			get;
			private set;
		}

		/// <summary>
		/// Time scale given to each new tween when it is created and pushed onto live tweens by
		/// OnUpdateLevelGameSpeed; for example, 2 plays motions twice as fast.
		/// </summary>
		private float m_LevelGameSpeed = 1f;
		/// <summary>
		/// 初始化编程适配器。
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			// Both statuses start at Standby, so the page must send a launch first; IsErrorCommand
			// and LandCommand reject everything else from Standby.
			m_DroneLastStatus = m_DroneStatus = ProgramDroneStatus.Standby;
			// Each subscription here has a matching Unsubscribe in Shutdown; a new handler needs
			// both.
			GameEntry.Event.Subscribe(DroneMoveStepsEventArgs.EventId, OnDroneMoveSteps);
			GameEntry.Event.Subscribe(InteractiveCompleteEventArgs.EventId, OnInteractiveComplete);
			GameEntry.Event.Subscribe(RunningLevelButtonClickEventArgs.EventId, OnRunningLevelButtonClick);
			GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
			GameEntry.Event.Subscribe(ResetLevelGameEventArgs.EventId, OnResetLevelGame);
		}

		/// <summary>
		/// 初始化编程适配器的无人机变换。
		/// </summary>
		/// <param name="drone">无人机变换。</param>
		public override void InitProgrammingAdapter(Transform drone)
		{
			m_Drone = drone;
			m_Emission = drone.GetComponent<EmissionComponent>();
			// Only the emission component is fetched again on each call; the animator manager is
			// looked up once and then kept, even if a different drone is passed later.
			m_DroneAnimator = m_DroneAnimator == null ? drone.GetComponent<AnimatorManager>() : m_DroneAnimator;
		}

		/// <summary>
		/// 编程适配器轮询。
		/// </summary>
		/// <param name="elapseSeconds">逻辑流逝时间，以秒为单位。</param>
		/// <param name="realElapseSeconds">真实流逝时间，以秒为单位。</param>
		public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
		{
			// Runs before the drone check so the loading form can still close on timeout before
			// any drone exists.
			CloseLoadingFormWhenTimeout();

			if (!m_Drone)
			{
				return;
			}

			// Runs every frame, not just during commands, so the block under the drone can react
			// while the drone sits idle.
			CheckDownBlock();
			// At most one queued message is started per frame, so a burst of messages is spread
			// over the following frames.
			UpdateCommands();
		}

		/// <summary>
		/// 关闭编程适配。
		/// </summary>
		public override void Shutdown()
		{
			base.Shutdown();
			BlockJsonData = null;
			// Stops the same effects and tweens as ResetDronePerformance. The flip tweens live in
			// static LevelGameUtility fields, so they are nulled as well as killed, which keeps
			// later speed changes from touching dead tweens.
			BasicFunctions.KillEmissionSequence(m_Emission);
			m_Drone.DOKill();
			m_Sequence?.Kill();
			m_Sequence = null;
			m_Tween?.Kill();
			m_Tween = null;
			LevelGameUtility.DroneFlipMoveTween?.Kill();
			LevelGameUtility.DroneFlipMoveTween = null;
			LevelGameUtility.DroneFlipRotateTween?.Kill();
			LevelGameUtility.DroneFlipRotateTween = null;

			// Mirrors the subscriptions made in Initialize, one for one.
			GameEntry.Event.Unsubscribe(DroneMoveStepsEventArgs.EventId, OnDroneMoveSteps);
			GameEntry.Event.Unsubscribe(InteractiveCompleteEventArgs.EventId, OnInteractiveComplete);
			GameEntry.Event.Unsubscribe(RunningLevelButtonClickEventArgs.EventId, OnRunningLevelButtonClick);
			GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
			GameEntry.Event.Unsubscribe(ResetLevelGameEventArgs.EventId, OnResetLevelGame);
		}

		/// <summary>
		/// 更新Web Socket消息。
		/// </summary>
		/// <param name="message">消息内容。</param>
		protected override void UpdateWebSocketMessage(string message)
		{
			// Empty messages are dropped before parsing.
			if (string.IsNullOrEmpty(message))
			{
				return;
			}

			// Parsing happens as soon as the message arrives, but nothing runs until OnUpdate
			// dequeues it.
			LevelFunctionData data = GameFramework.Utility.Json.ToObject<LevelFunctionData>(message);
			m_Queue.Enqueue(data);
		}

		/// <summary>
		/// 显示与无人机移动步数有关的事件处理函数。
		/// </summary>
		/// <param name="sender">事件源。</param>
		/// <param name="e">事件参数。</param>
		private void OnDroneMoveSteps(object sender, GameEventArgs e)
		{
			DroneMoveStepsEventArgs droneMoveSteps = e as DroneMoveStepsEventArgs;
			if (droneMoveSteps == null)
			{
				return;
			}

			// A half step goes out 0.25 units and comes back. A full move goes as far as
			// KeepMoving allows.
			if (droneMoveSteps.HalfStep)
			{
				// These moves are started from the game side through events, yet their completion
				// still reports m_CurrentFunctionData to the page.
				DroneMoveHalfStep(droneMoveSteps.Direction, OnCompleteCallback());
				return;
			}

			DroneMoveForward(droneMoveSteps.Steps, droneMoveSteps.Direction, OnCompleteCallback());
		}

		/// <summary>
		/// 交互完成的事件处理函数。
		/// </summary>
		/// <param name="sender">事件源。</param>
		/// <param name="e">事件参数。</param>
		private void OnInteractiveComplete(object sender, GameEventArgs e)
		{
			InteractiveCompleteEventArgs interactive = e as InteractiveCompleteEventArgs;
			if (interactive == null)
			{
				return;
			}

			// If the game is not over, the current block completes normally. On game over, only
			// RunEnd is sent, with no completion message for the block.
			if (!interactive.GameOver)
			{
				OnCompleteCallback()();
				return;
			}

			//需要游戏移动结束时
			LevelGameUtility.SendMessageToHtml(new LevelHtmlInfos { FuncType = (int)MessageFuncType.RunEnd, });
		}

		/// <summary>
		/// 运行关卡按钮点击时的事件处理函数。
		/// </summary>
		/// <param name="sender">事件源。</param>
		/// <param name="e">事件参数。</param>
		private void OnRunningLevelButtonClick(object sender, GameEventArgs e)
		{
			RunningLevelButtonClickEventArgs runningLevelButtonClick = e as RunningLevelButtonClickEventArgs;
			if (runningLevelButtonClick == null)
			{
				return;
			}

			// ResetProgrammingArea takes priority and sends OperationEnd. Otherwise Running true
			// sends RunStart and Running false sends RunEnd.
			int funcType = runningLevelButtonClick.ResetProgrammingArea ? (int)MessageFuncType.OperationEnd : runningLevelButtonClick.Running ? (int)MessageFuncType.RunStart : (int)MessageFuncType.RunEnd;
			LevelGameUtility.SendMessageToHtml(new LevelHtmlInfos { FuncType = funcType, });
			// Stopping the run or resetting the area sets the flag. Later messages are still
			// dequeued, but CurrentFuntionDataEnqueueData drops them instead of running them.
			m_StopReceiveMessage = !runningLevelButtonClick.Running || runningLevelButtonClick.ResetProgrammingArea;
			if (m_StopReceiveMessage)
			{
				// Clears the queues, kills motions and puts the drone back on the birth block.
				ResetDronePerformance();
			}
		}

		/// <summary>
		/// 更新关卡游戏速度的事件处理函数。
		/// </summary>
		/// <param name="sender">事件源。</param>
		/// <param name="e">事件参数。</param>
		private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
		{
			UpdateLevelGameSpeedEventArgs updateLevelGameSpeed = e as UpdateLevelGameSpeedEventArgs;
			// Stored so that tweens created later also use the new speed.
			m_LevelGameSpeed = updateLevelGameSpeed.GameSpeed;
			// DOTimeScale with a zero duration applies the new scale to each running tween
			// straight away.
			m_Tween?.DOTimeScale(m_LevelGameSpeed, 0f);
			LevelGameUtility.DroneFlipMoveTween?.DOTimeScale(m_LevelGameSpeed, 0f);
			LevelGameUtility.DroneFlipRotateTween?.DOTimeScale(m_LevelGameSpeed, 0f);
			m_Sequence?.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 重置关卡游戏的事件处理函数。
		/// </summary>
		/// <param name="sender">事件源。</param>
		/// <param name="e">事件参数。</param>
		private void OnResetLevelGame(object sender, GameEventArgs e)
		{
			ResetLevelGameEventArgs resetLevelGame = e as ResetLevelGameEventArgs;
			// Only a reset that loads the next level resends the workspace. The given chapter and
			// level ids are passed on, and a zero id falls back to the saved setting.
			if (resetLevelGame.LoadNextLevel)
			{
				SendSavedBlockJsonData(resetLevelGame.ChapterId, resetLevelGame.LevelId);
			}
		}

		/// <summary>
		/// 超时时关闭正在加载单元格。
		/// </summary>
		private void CloseLoadingFormWhenTimeout()
		{
			// A default DateTime means no close is pending.
			if (m_CloseLoadingFormDateTime == default(DateTime))
			{
				return;
			}

			TimeSpan intervals = DateTime.Now - m_CloseLoadingFormDateTime;
			// Once the configured timeout has passed, the marker is cleared before the event
			// fires, so the form is closed only once. If ScratchLoadComplete cleared the marker
			// first, this does nothing.
			if (intervals.TotalSeconds > m_CloseLoadingFormTimeout)
			{
				m_CloseLoadingFormDateTime = default(DateTime);
				LoadingProgressEventArgs loadingProgress = LoadingProgressEventArgs.Create(true);
				GameEntry.Event.Fire(this, loadingProgress);
			}
		}

		/// <summary>
		/// 重置无人机表现。
		/// </summary>
		private void ResetDronePerformance()
		{
			// Emptying both queues and resetting the current data ensures that nothing already
			// received runs after the reset.
			m_Queue.Clear();
			m_CurrentFunctionData = default;
			m_CurrentFunctionDataQueue.Clear();
			m_DroneLastStatus = m_DroneStatus = ProgramDroneStatus.Standby;
			BasicFunctions.KillEmissionSequence(m_Emission);
			// DOKill on the transform also stops follow-up tweens that are not stored in fields,
			// such as the snap-to-target moves and the circle path.
			m_Drone.DOKill();
			m_Sequence?.Kill();
			m_Sequence = null;
			m_Tween?.Kill();
			m_Tween = null;
			LevelGameUtility.DroneFlipMoveTween?.Kill();
			LevelGameUtility.DroneFlipMoveTween = null;
			LevelGameUtility.DroneFlipRotateTween?.Kill();
			LevelGameUtility.DroneFlipRotateTween = null;

			var position = m_Drone.position;
			var rotation = m_Drone.rotation;
			// Every reset restores the drone to this fixed uniform scale.
			var scale = Vector3.one * 1.8f;

			// If there is no BlockManager or birth block, the drone keeps its current position and
			// rotation, but its scale is still reset.
			var blockManager = UnityEngine.Object.FindObjectOfType<BlockManager>(); //找到场景中该类型的第一个实例
			if (blockManager && blockManager.BornBlock && blockManager.BornBlock.CachedTransform)
			{
				position = blockManager.BornBlock.Position;
				rotation = blockManager.BornBlock.Rotation;
			}

			// Position and rotation are applied in a single call.
			m_Drone.SetPositionAndRotation(position, rotation);
			m_Drone.localScale = scale;
		}

		/// <summary>
		/// 无人机一个积木动作完成后的回调函数。
		/// </summary>
		/// <returns>返回一个动作。</returns>
		private Action OnCompleteCallback()
		{
			// Returns a new delegate each call; nothing happens until it is invoked.
			return delegate ()
			{
				// When the current command carries a light-effect embed, its emission sequence is
				// stopped when the block completes.
				if (m_CurrentFunctionData.EmbedId == (int)LevelEmbedCommandsFunctionName.UpdateDroneLightEffect) //调用灯光效果的接口时
				{
					BasicFunctions.KillEmissionSequence(m_Emission);
				}

				// The info is captured when the delegate is invoked, so the delayed send reports
				// the command that was current at completion time.
				LevelHtmlInfos htmlInfos = new LevelHtmlInfos { ClassType = m_CurrentFunctionData.ClassType, FuncType = m_CurrentFunctionData.FuncType, };
				// Waits m_CompleteDelayTime (0.3 s) before posting the message to the page.
				DOTweenUtility.SingleDOTweenTo(m_CompleteDelayTime, delegate ()
				{
					LevelGameUtility.SendMessageToHtml(htmlInfos);
				});
			};
		}

		/// <summary>
		/// 无人机一个积木动作完成后的回调函数。
		/// </summary>
		/// <param name="value">积木返回值。</param>
		/// <returns>返回一个动作。</returns>
		private Action OnCompleteCallback(string value)
		{
			// Same as the overload above, but also sends FuncReturnValue; the TagCard and
			// OpticalFlowLandingPoint cases use it to return "1" or "0".
			return delegate ()
			{
				if (m_CurrentFunctionData.EmbedId == (int)LevelEmbedCommandsFunctionName.UpdateDroneLightEffect) //调用灯光效果的接口时
				{
					BasicFunctions.KillEmissionSequence(m_Emission);
				}

				LevelHtmlInfos htmlInfos = new LevelHtmlInfos { ClassType = m_CurrentFunctionData.ClassType, FuncType = m_CurrentFunctionData.FuncType, FuncReturnValue = value, };
				DOTweenUtility.SingleDOTweenTo(m_CompleteDelayTime, delegate ()
				{
					LevelGameUtility.SendMessageToHtml(htmlInfos);
				});
			};
		}

		/// <summary>
		/// 无人机动作指令队列入队。
		/// </summary>
		/// <param name="className">积木指令接口层级。</param>
		/// <param name="functionName">积木指令名称。</param>
		private void CurrentFuntionDataEnqueueData(out LevelProgrammingClassName className, out MoveCommandsFunctionName functionName)
		{
			// When the queue is empty, these defaults are returned and UpdateCommands finds
			// nothing to run.
			className = LevelProgrammingClassName.MoveCommands;
			functionName = MoveCommandsFunctionName.None;
			if (m_Queue.Count <= 0)
			{
				return;
			}

			LevelFunctionData levelFunctionData = m_Queue.Dequeue();
			// Block-count messages are handled entirely here and never reach RunMoveCommands.
			bool updateBlocksNumber = UpdateBlocksNumber(levelFunctionData, out className, out functionName); //更新积木块数量，项目原因需要多余的判断
			// While receiving is stopped the message is discarded, but a block-count message has
			// already fired its event on the line above.
			if (m_StopReceiveMessage | updateBlocksNumber)
			{
				return;
			}

			m_CurrentFunctionDataQueue.Enqueue(levelFunctionData);
		}

		/// <summary>
		/// 更新积木块数量。
		/// </summary>
		/// <param name="levelFunctionData">关卡方法数据。</param>
		/// <param name="className">积木指令接口层级。</param>
		/// <param name="functionName">积木指令名称。</param>
		/// <returns>是否更新成功。</returns>
		private bool UpdateBlocksNumber(LevelFunctionData levelFunctionData, out LevelProgrammingClassName className, out MoveCommandsFunctionName functionName)
		{
			// className is assigned even when false is returned, because UpdateCommands dispatches
			// on it.
			className = (LevelProgrammingClassName)levelFunctionData.ClassType;
			functionName = MoveCommandsFunctionName.None;
			if (className != LevelProgrammingClassName.MoveCommands)
			{
				return false;
			}

			// The FuncType number is cast straight to MoveCommandsFunctionName without any range
			// check.
			functionName = (MoveCommandsFunctionName)levelFunctionData.FuncType;
			if (functionName != MoveCommandsFunctionName.BlocksNumber)
			{
				return false;
			}

			//通知游戏中的积木块数量
			ModifiedBlocksEventArgs modifiedBlocks = ModifiedBlocksEventArgs.Create(levelFunctionData.BlocksNumber);
			GameEntry.Event.Fire(this, modifiedBlocks);
			// Returning true tells the caller the message was consumed and must not be queued.
			return true;
		}

		/// <summary>
		/// 无人机开始动作。
		/// </summary>
		private void UpdateCommands()
		{
			CurrentFuntionDataEnqueueData(out LevelProgrammingClassName className, out MoveCommandsFunctionName functionName);
			if (m_CurrentFunctionDataQueue.Count <= 0)
			{
				return;
			}

			m_CurrentFunctionData = m_CurrentFunctionDataQueue.Dequeue();
			// Only MoveCommands-class messages are run; any other class is logged as an error.
			if (className == LevelProgrammingClassName.MoveCommands)
			{
				RunMoveCommands(m_CurrentFunctionData, functionName);
				return;
			}

			Debug.LogErrorFormat($"积木指令类型{m_CurrentFunctionData.ClassType}转换失败! {DateTime.Now:HH:mm:ss:fff}");
		}

		/// <summary>
		/// 起飞的积木命令。
		/// </summary>
		private bool LaunchCommand()
		{
			// A launch while already Flying is rejected: the last status becomes ErrorCommand, the
			// page gets RunEnd, and true makes the caller skip the motion.
			if (m_DroneStatus == ProgramDroneStatus.Flying)
			{
				m_DroneLastStatus = ProgramDroneStatus.ErrorCommand;
				LevelGameUtility.SendMessageToHtml(new LevelHtmlInfos { FuncType = (int)MessageFuncType.RunEnd, });
				return true;
			}

			// A repeated launch while the status is still Launch completes at once with no new
			// climb. Returns false from Standby or Land, so RunMoveCommands plays the climb.
			m_DroneLastStatus = ProgramDroneStatus.Launch;
			if (m_DroneStatus == ProgramDroneStatus.Launch)
			{
				OnCompleteCallback()();
				return true;
			}

			return false;
		}

		/// <summary>
		/// 降落的积木命令。
		/// </summary>
		private bool LandCommand()
		{
			// A landing from Standby is rejected the same way as a double launch.
			if (m_DroneStatus == ProgramDroneStatus.Standby)
			{
				m_DroneLastStatus = ProgramDroneStatus.ErrorCommand;
				LevelGameUtility.SendMessageToHtml(new LevelHtmlInfos { FuncType = (int)MessageFuncType.RunEnd, });
				return true;
			}

			// A repeated landing completes at once. From Launch or Flying this returns false, so
			// the landing runs.
			m_DroneLastStatus = ProgramDroneStatus.Land;
			if (m_DroneStatus == ProgramDroneStatus.Land)
			{
				OnCompleteCallback()();
				return true;
			}

			return false;
		}

		/// <summary>
		/// 存在错误命令。
		/// </summary>
		private bool IsErrorCommand()
		{
			// Every ordinary motion is rejected while the drone is on Standby, that is, before any
			// launch.
			if (m_DroneStatus == ProgramDroneStatus.Standby)
			{
				m_DroneLastStatus = ProgramDroneStatus.ErrorCommand;
				LevelGameUtility.SendMessageToHtml(new LevelHtmlInfos { FuncType = (int)MessageFuncType.RunEnd, });
				return true;
			}

			// Once landed, the block is acknowledged at once with no animation. From Launch or
			// Flying this returns false and the motion plays.
			m_DroneLastStatus = ProgramDroneStatus.Flying;
			if (m_DroneStatus == ProgramDroneStatus.Land)
			{
				OnCompleteCallback()?.Invoke();
				return true;
			}

			return false;
		}

		/// <summary>
		/// 运行移动指令。
		/// </summary>
		/// <param name="levelFunctionData">关卡方法数据。</param>
		/// <param name="functionName">积木指令名称。</param>
		private void RunMoveCommands(LevelFunctionData levelFunctionData, MoveCommandsFunctionName functionName)
		{
			// The direction is parsed once for every case, even those that ignore it.
			Direction direction = ProgrammingAdapter.DirectionParse(levelFunctionData.Direction);

			// Default values for the cases that do not compute their own.
			int steps = 0;
			float height = 0f;
			float duration = 0f;
			switch (functionName)
			{
				//起飞
				case MoveCommandsFunctionName.Launch:
					if (LaunchCommand())
					{
						break;
					}

					// The argument 20 becomes a 0.2 climb inside Launch, and the status changes
					// only after the tween has started.
					Launch(20f, out duration, OnCompleteCallback());
					// Embed commands fire right after the motion starts, carrying the computed
					// duration.
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.Launch, duration);
					m_DroneStatus = ProgramDroneStatus.Launch;
					break;
				//降落
				case MoveCommandsFunctionName.Apron:
					if (LandCommand())
					{
						break;
					}

					// Apron starts no tween and no completion callback; the measured drop time
					// only travels in the embed command event.
					Apron(out duration);
					m_DroneStatus = ProgramDroneStatus.Land;
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.Apron, duration);
					break;
				//悬停
				case MoveCommandsFunctionName.Hovering:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					DroneHovering(levelFunctionData.Duration, OnCompleteCallback());
					// The nearest fruit tree's hash code is attached to the data so that embed
					// listeners know which block is involved.
					LevelGameUtility.GetDroneDirectionByNearestFruitTree(m_Drone, 0, out int hoverBlockHashCode, MoveCommandsFunctionName.Hovering); //寻找最近果篮
					levelFunctionData.BlockHashCode = hoverBlockHashCode;
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.Hovering, levelFunctionData.Duration);
					break;
				//水平方向移动
				case MoveCommandsFunctionName.HorizontalMovement:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					// Distance is truncated to whole steps, so 2.7 becomes 2 steps, or 1 unit.
					steps = (int)levelFunctionData.Distance;
					MoveByDirection(direction, steps, out duration, OnCompleteCallback());
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.HorizontalMovement, duration);
					break;
				//垂直方向移动
				case MoveCommandsFunctionName.VerticalMovement:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					steps = (int)levelFunctionData.Distance;
					MoveByDirection(direction, steps, out duration, OnCompleteCallback());
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.VerticalMovement, duration);
					break;
				//转向特定角度
				case MoveCommandsFunctionName.RotateDegrees:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					RotateDegrees(levelFunctionData.Angle, levelFunctionData.ClockWise, out duration, OnCompleteCallback());
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.RotateDegrees, duration);
					break;
				//翻跟头
				case MoveCommandsFunctionName.Flip:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					// The start position is recorded before the flip moves the drone.
					levelFunctionData.DronePosition = m_Drone.position;
					// If there is no room to flip, the interrupt action completes the block
					// immediately.
					DroneFlip(direction, out duration, () => { AutoCompleteWhenCannotFlip(); }, OnCompleteCallback());
					levelFunctionData.BlockHashCode = LevelGameUtility.GetLandShatteredBlockHashCode(m_Drone, direction); //获取落地后即将碎裂的积木块hashcode
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.Flip, duration);
					break;
				//上下飞行
				case MoveCommandsFunctionName.BouncingFlight:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					// Height is divided by 100, so 50 becomes a 0.5 bounce.
					height = levelFunctionData.Height / 100f;
					BouncingFlight(height, levelFunctionData.Loops, out duration, OnCompleteCallback());
					// Duration is replaced by the total time for all loops.
					levelFunctionData.Duration = duration;
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.BouncingFlight, duration);
					break;
				//自转圈
				case MoveCommandsFunctionName.RotateAroundPoint:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					// The rotation helper fills in the hash code of any fruit tree it finds, or 0.
					RotateAroundPoint(levelFunctionData, out int rotateBlockHashCode, OnCompleteCallback());
					levelFunctionData.BlockHashCode = rotateBlockHashCode;
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.RotateAroundPoint, duration);
					break;
				//自转
				case MoveCommandsFunctionName.RotateSelf:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					RotateSelf(levelFunctionData.Loops, levelFunctionData.ClockWise, out duration, OnCompleteCallback());
					levelFunctionData.Duration = duration;
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.RotateSelf, duration);
					break;
				//线性定点移动
				case MoveCommandsFunctionName.MoveToPoint:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					// This case starts no drone motion itself. A nearby guidepost's hash goes to
					// the embed listeners; without one, the block completes at once.
					MoveStraightOrElliptic(out int straightBlockHashCode);
					levelFunctionData.BlockHashCode = straightBlockHashCode;
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.MoveToPoint, duration);
					break;
				//椭圆轨迹移动
				case MoveCommandsFunctionName.MoveByEllipticCurve:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					MoveStraightOrElliptic(out int ellipticBlockHashCode);
					levelFunctionData.BlockHashCode = ellipticBlockHashCode;
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.MoveByEllipticCurve, duration);
					break;
				//更新无人机的灯光效果
				case MoveCommandsFunctionName.UpdateDroneLightEffect:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					// UpdateLightEffect invokes the completion right after starting the emission,
					// and the embed event follows 0.5 s later.
					UpdateLightEffect(levelFunctionData, OnCompleteCallback());
					DOTweenUtility.SingleDOTweenTo(.5f, delegate ()
					{
						UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.UpdateDroneLightEffect, levelFunctionData.Duration);
					});
					break;
				//发射激光
				case MoveCommandsFunctionName.EmitLaser:
					if (IsErrorCommand())
					{
						break;
					}

					m_DroneStatus = ProgramDroneStatus.Flying;
					// Shows the laser, then EmitLater holds the block open for the given duration
					// before completing.
					m_Drone.GetComponent<DroneLaser>().RayEmitlaser();
					EmitLater(duration, OnCompleteCallback());
					UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.EmitLaser, levelFunctionData.Duration);
					break;
                //扫描标签卡
                case MoveCommandsFunctionName.TagCard:
                    if (IsErrorCommand())
                    {
                        break;
                    }
                    m_DroneStatus = ProgramDroneStatus.Flying;

                    // SaoMiao receives the game speed, so the effect can follow the current time
                    // scale.
                    m_Drone.GetComponent<DroneLaser>().SaoMiao(m_LevelGameSpeed);
                    bool isHasCardInFront = false;
                    RaycastHit cardHit;

                    // Only something within 0.5 units straight ahead can count as a card.
                    if (Physics.Raycast(m_Drone.transform.position, m_Drone.transform.forward, out cardHit, 0.5f))
                    {
                        Vector3 dronForward = m_Drone.transform.forward; // 无人机的前方方向
                        Vector3 TagForward = cardHit.transform.forward; // 碰撞对象的前方方向
                        // Both forward vectors have unit length, so their dot product is -1 when
                        // the card faces the drone head-on. A card turned 10 degrees gives about
                        // -0.985 and is rejected.
                        var isFront = Vector3.Dot(dronForward, TagForward);
                        if (cardHit.transform.CompareTag("TagCard") && (isFront <= -1 || Mathf.Approximately(isFront, -1f)))//如果扫到标签卡和标签卡方向相对
                        {
                            // Any facing card is marked as scanned, even if its direction does not
                            // match.
                            cardHit.transform.GetComponent<TagCardBlock>().CodeTagcard = true;

                            //判断标签卡方向
                            if (cardHit.transform.GetComponent<TagCardBlock>().M_Direction == direction)
                            {
                                isHasCardInFront = true;
                            }
                        }
                    }

                    EmitLater(duration, OnCompleteCallback(isHasCardInFront ? "1" : "0"));
                    UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.TagCard, levelFunctionData.Duration);
                    break;

                //获取光流关卡的落点
                case MoveCommandsFunctionName.OpticalFlowLandingPoint:
                    Debug.Log("光流识别点");
                    if (IsErrorCommand())
                    {
                        break;
                    }
                    m_DroneStatus = ProgramDroneStatus.Flying;

                    bool isgg = false;
                    // The mask keeps every layer except ground, default, UI and targetable
                    // objects. A hit on any other layer within 500 units below returns "1".
                    int opticalFlowLayerMask = ~(1 << Constant.Layer.GroundLayerId | 1 << Constant.Layer.DefaultLayerId | 1 << Constant.Layer.UILayerId | 1 << Constant.Layer.TargetableObjectLayerId);
                    if (LevelGameUtility.GetRaycastHit(m_Drone.position, Vector3.down, out RaycastHit hit, 500f, opticalFlowLayerMask, QueryTriggerInteraction.Ignore))
                    {
                        isgg = true;
                    }
                    else
                    {
                        isgg = false;
                    }
                    EmitLater(duration, OnCompleteCallback($"{(isgg?1:0)}"));
                    UpdateEmbedCommands(levelFunctionData, MoveCommandsFunctionName.TagCard, levelFunctionData.Duration);
                    break;

                //清除所有积木块
                case MoveCommandsFunctionName.AllCommandClear:
					if (m_DroneStatus == ProgramDroneStatus.Land || m_DroneLastStatus == ProgramDroneStatus.Standby)
					{
						FireAllCommandClearEventArgs();
						break;
					}

					FireAllCommandClearEventArgs();
					break;
				//连接成功
				case MoveCommandsFunctionName.Connected:
					Debug.Log($"网页连接成功! {DateTime.Now:HH:mm:ss:fff}");
					// On connection, sends the saved workspace for the current chapter and level,
					// since 0,0 means the stored settings.
					SendSavedBlockJsonData(0, 0);
					break;
				case MoveCommandsFunctionName.BlockJsonData:
					// Every backslash is removed, so {\"a\":1} is stored as {"a":1}.
					BlockJsonData = levelFunctionData.BlockJsonData.Replace(@"\", null);
					break;
				case MoveCommandsFunctionName.ScratchLoadComplete:
					Debug.Log($"网页加载完成! {DateTime.Now:HH:mm:ss:fff}");
					// The event fires only if a timeout close is still pending, and the marker is
					// cleared first so CloseLoadingFormWhenTimeout cannot fire it again.
					if (m_CloseLoadingFormDateTime != default(DateTime))
					{
						m_CloseLoadingFormDateTime = default(DateTime);
						LoadingProgressEventArgs loadingProgress = LoadingProgressEventArgs.Create(true);
						GameEntry.Event.Fire(this, loadingProgress);
					}
					break;
			}
		}

		/// <summary>
		/// 更新内嵌指令。
		/// </summary>
		/// <param name="levelFunctionData">关卡方法数据。</param>
		/// <param name="moveCommands">移动指令。</param>
		/// <param name="duration">指令持续时间。</param>
		private void UpdateEmbedCommands(LevelFunctionData levelFunctionData, MoveCommandsFunctionName moveCommands, float duration = 1f)
		{
			// EmbedId is cast to the embed command enum.
			LevelEmbedCommandsFunctionName embedCommands = (LevelEmbedCommandsFunctionName)levelFunctionData.EmbedId;
			// Duration is overwritten before firing, so listeners get the timing computed for this
			// motion.
			levelFunctionData.Duration = duration;
			switch (embedCommands)
			{
				case LevelEmbedCommandsFunctionName.UpdateDroneLightEffect:
					// A light-effect embed is applied here directly as well as announced through
					// the event.
					UpdateLightEffect(levelFunctionData);
					FireEmbedCommandEventArgs(moveCommands, embedCommands, levelFunctionData);
					break;
				case LevelEmbedCommandsFunctionName.None:
				case LevelEmbedCommandsFunctionName.CountLandingPoint:          // 统计地面积木数量
				case LevelEmbedCommandsFunctionName.HideGround:                 // 隐藏地面
				case LevelEmbedCommandsFunctionName.PickElement:
				case LevelEmbedCommandsFunctionName.ThrowElement:
				case LevelEmbedCommandsFunctionName.HitTarget:
				case LevelEmbedCommandsFunctionName.CircleTarget:
				case LevelEmbedCommandsFunctionName.OpenWing:                   // 设置固定翼状态
				case LevelEmbedCommandsFunctionName.QRCode:                     // 读取二维码的数据
				case LevelEmbedCommandsFunctionName.SetLaserRay:                // 设置激光射线是否显示
					FireEmbedCommandEventArgs(moveCommands, embedCommands, levelFunctionData);
					break;
				// Unrecognised embed ids are ignored without firing any event.
				default:
					break;
			}
		}

		/// <summary>
		/// 发送已保存的积木json数据。
		/// </summary>
		/// <param name="chapterId">章节id。</param>
		/// <param name="levelId">关卡id。</param>
		private void SendSavedBlockJsonData(int chapterId, int levelId)
		{
			// A zero id means the chapter or level saved in settings; this is how the Connected
			// case asks for the current level.
			chapterId = (chapterId == 0 ? GameEntry.Setting.GetInt("CurrentChapterId") : chapterId);
			levelId = (levelId == 0 ? GameEntry.Setting.GetInt("CurrentLevelId") : levelId);
			GameEntry.ChapterInfo.GetLevelStar(chapterId, levelId, out LevelInfo currentLevelInfo);
			// If the level has no saved workspace, the default is sent. Saved workspaces have
			// every \' sequence removed.
			string blockJsonData = string.IsNullOrEmpty(currentLevelInfo.BlockJsonData) ? GameEntry.ChapterInfo.DefaultBlockJsonData : currentLevelInfo.BlockJsonData.Replace(@"\'", null);
			string language = null;
			// Maps the game language to the page's language codes; any other language falls back
			// to zh-cn.
			switch (GameEntry.Localization.Language)
			{
				case Language.ChineseSimplified:
					language = "zh-cn";
					break;
				case Language.ChineseTraditional:
					language = "zh-tw";
					break;
				case Language.English:
					language = "en";
					break;
				case Language.Russian:
					language = "ru";
					break;
				case Language.Japanese:
					language = "ja";
					break;
				case Language.Korean:
					language = "ko";
					break;
				default:
					language = "zh-cn";
					break;
			}

			float webPageScale = 1f;
			// Uses the scale of the first loaded form whose logic is a WebForm, or 1 if none is
			// loaded.
			UIForm[] webFormInGame = GameEntry.UI.GetAllLoadedUIForms();
			foreach (UIForm webForm in webFormInGame)
			{
				WebForm form = webForm.Logic as WebForm;
				if (form == null)
				{
					continue;
				}

				webPageScale = form.WebPageScale;
				break;
			}

			// The scale is sent as text, together with the active block ids, the workspace and the
			// language code.
			LevelGameUtility.SendMessageToHtml(new LevelHtmlInfos { FuncType = (int)MessageFuncType.SendLocalJson, ActiveBlocksId = currentLevelInfo.ActiveBlocksId, BlockJsonData = blockJsonData, Language = language, WebPageScale = string.Format("{0}", webPageScale), });
		}

		/// <summary>
		/// 发出清除所有积木块的事件。
		/// </summary>
		private void FireAllCommandClearEventArgs()
		{
			// Announces the clear with Standby as the status, for listeners to reset against.
			AllCommandClearEventArgs allCommandClear = AllCommandClearEventArgs.Create(ProgramDroneStatus.Standby);
			GameEntry.Event.Fire(this, allCommandClear);
		}

		/// <summary>
		/// 发出内嵌指令的事件。
		/// </summary>
		/// <param name="moveCommands">普通移动指令。</param>
		/// <param name="embedCommands">内嵌指令。</param>
		/// <param name="levelFunctionData">关卡方法数据。</param>
		private void FireEmbedCommandEventArgs(MoveCommandsFunctionName moveCommands, LevelEmbedCommandsFunctionName embedCommands, LevelFunctionData levelFunctionData)
		{
			// Wraps the motion, the embed id and the data in a single event for the game-side
			// handlers.
			EmbedCommandEventArgs embedCommand = EmbedCommandEventArgs.Create(moveCommands, embedCommands, levelFunctionData);
			GameEntry.Event.Fire(this, embedCommand);
		}

		/// <summary>
		/// 无法翻跟头时自动完成。
		/// </summary>
		private void AutoCompleteWhenCannotFlip()
		{
			// Lets DroneFlip finish a flip that cannot start, using the same path as a normal
			// completion.
			OnCompleteCallback()();
		}

		#region 玩具相关的动作

		/// <summary>
		/// 无人机处于飞行状态的移动。
		/// </summary>
		/// <param name="allSteps">总的移动步数。</param>
		/// <param name="direction">移动方向。</param>
		/// <param name="callback">移动之后的回调函数。</param>
		private void DroneMoveForward(int allSteps, Direction direction, Action callback = null)
		{
			// KeepMoving may shorten the move, stopping before a blocking cell or a gap.
			var destination = KeepMoving(direction, allSteps, out int moveSteps, true);
			// Travel is timed at 0.5 units per second, so 2 steps (1 unit) take 2 s.
			float duration = destination.magnitude / 0.5f; // 实际与理论值存在偏差也只能近似处理
			destination += m_Drone.position;
			// After the main move, the drone snaps to LevelGameUtility.TargetPoint over 0.3 s, and
			// only then is the callback invoked.
			m_Tween = m_Drone.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				Vector3 targetPosition = LevelGameUtility.TargetPoint(m_Drone);
				m_Drone.DOMove(targetPosition, .3f).SetEase(Ease.Linear).OnComplete(delegate ()
				{
					callback?.Invoke();
				});
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 无人机向前后半步移动(0.5*0.5米)，再返回到原点。
		/// </summary>
		/// <param name="direction">移动方向。</param>
		/// <param name="callback">移动之后的回调函数。</param>
		private void DroneMoveHalfStep(Direction direction, Action callback = null)
		{
			// Stops any running tweens on the drone first, so the out-and-back path starts from a
			// still position.
			m_Drone.DOKill();
			m_Sequence?.Kill();
			m_Sequence = DOTween.Sequence();
			Vector3 oldPos = m_Drone.position;
			// The offset is 0.25 units; at 0.5 units per second, each leg takes 0.5 s, so the
			// round trip lasts 1 s before the 0.3 s snap.
			Vector3 vector3 = LevelGameUtility.GetDirection(m_Drone, direction) * .25f;
			float duration = vector3.magnitude / 0.5f; //实际与理论值存在偏差也只能近似处理
			vector3 += oldPos;
			m_Sequence.Append(m_Drone.DOMove(vector3, duration).SetEase(Ease.Linear));
			m_Sequence.Append(m_Drone.DOMove(oldPos, duration).SetEase(Ease.Linear));
			m_Sequence.OnComplete(delegate ()
			{
				Vector3 targetPosition = LevelGameUtility.TargetPoint(m_Drone);
				m_Drone.DOMove(targetPosition, .3f).SetEase(Ease.Linear).OnComplete(delegate ()
				{
					callback?.Invoke();
				});
			});
			m_Sequence.Play();
			// Speed is applied after Play so the whole sequence follows the game speed.
			m_Sequence?.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 垂直起飞。
		/// </summary>
		/// <param name="height">起飞高度。</param>
		/// <param name="duration">所需时间。</param>
		/// <param name="callback">移动之后的回调函数。</param>
		private void Launch(float height, out float duration, Action callback = null)
		{
			// 20 becomes 0.2, and the target height is clamped to between 0.2 and 1.8.
			height /= 100f;
			float Y = m_Drone.position.y + height;
			Y = Mathf.Clamp(Y, .2f, 1.8f);
			// The time comes from the target height, not from the climb: a target of 0.2 takes 0.4
			// s, while 1.0 to 1.2 takes 2.4 s.
			duration = Y / .5f; //实际与理论值存在偏差也只能近似处理
			m_Tween = m_Drone.DOMoveY(Y, duration).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				callback?.Invoke();
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 垂直降落。
		/// </summary>
		/// <param name="duration">所需时间。</param>
		private void Apron(out float duration)
		{
			// The ray starts 0.15 below the drone when it holds a fruit basket, so it clears the
			// basket; otherwise it starts 0.05 above the drone.
			Vector3 origin = LevelGameUtility.GrabbingFruitBasket ? m_Drone.position + Vector3.down * .15f : m_Drone.position + Vector3.up * .05f;
			bool isHit = LevelGameUtility.GetRaycastHit(origin, Vector3.down, out RaycastHit hit);
			// A drop of 0.6 takes 1.2 s; with nothing below, the duration is 1 s.
			duration = isHit ? Vector3.Distance(m_Drone.position, hit.point) / .5f : 1; //实际与理论值存在偏差也只能近似处理
		}

		/// <summary>
		/// 原地悬停(无人机保持着当前的状态，没有做动作，是为了兼容卡顿时数字也按正常速度计算)。
		/// </summary>
		/// <param name="duration">持续时间。</param>
		/// <param name="callback">移动之后的回调函数。</param>
		private void DroneHovering(float duration, Action callback = null)
		{
			// Tweening to the current position acts as a timer, so hovering follows the game speed
			// and can be killed like any motion.
			Vector3 destination = m_Drone.position;
			m_Tween = m_Drone.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				callback?.Invoke();
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}
		#endregion
		#region 基础积木

		/// <summary>
		/// 向特定方向水平移动。
		/// </summary>
		/// <param name="direction">移动方向。</param>
		/// <param name="allSteps">移动步数(1次移动0.5米)。</param>
		/// <param name="duration">所需时间。</param>
		/// <param name="callback">移动之后的回调函数。</param>
		private void MoveByDirection(Direction direction, int allSteps, out float duration, Action callback = null)
		{
			// The step timing matches DroneMoveForward: the offset length divided by 0.5 units per
			// second.
			var destination = KeepMoving(direction, allSteps, out int moveSteps, true);
			duration = destination.magnitude / .5f; //实际与理论值存在偏差也只能近似处理
			destination += m_Drone.position;
			float minPosY = LevelGameUtility.GrabbingFruitBasket ? .2f : 0f; //兼容无人机下降的高度(即手不抓积木0m，手抓积木0.2m)
			float setPosY = direction == Direction.Down ? minPosY : .2f; //下降时兼容抓起积木时的无人机位置, 正常移动时无人机的高度
			// Height is clamped to at most 1.8. Downward moves may reach 0, or 0.2 when holding a
			// basket; all other moves stay at 0.2 or above. Duration was computed before clamping.
			destination.y = Mathf.Clamp(destination.y, setPosY, 1.8f);
			m_Tween = m_Drone.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				Vector3 targetPosition = LevelGameUtility.TargetPoint(m_Drone);
				m_Drone.DOMove(targetPosition, .3f).SetEase(Ease.Linear).OnComplete(delegate ()
				{
					callback?.Invoke();
				});
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 转向特定角度。
		/// </summary>
		/// <param name="angle">角度。</param>
		/// <param name="clockWise">是否顺时针。</param>
		/// <param name="duration">所需时间。</param>
		/// <param name="callback">转向之后的回调函数。</param>
		private void RotateDegrees(float angle, bool clockWise, out float duration, Action callback = null)
		{
			// Counter-clockwise turns use a negative angle.
			angle = clockWise ? angle : -angle;
			Vector3 vector3 = m_Drone.eulerAngles;
			vector3.y += angle;
			Vector3 target = vector3;
			// 90 degrees gives a reported duration of 1 s, but the tween plays in 0.65 of that,
			// here 0.65 s.
			duration = Mathf.Abs(angle) / 90f; //实际与理论值存在偏差也只能近似处理
			m_Tween = m_Drone.DORotate(target, duration * .65f, RotateMode.FastBeyond360).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				callback?.Invoke();
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}
		#endregion
		#region 高级积木

		/// <summary>
		/// 翻跟头的移动。
		/// </summary>
		/// <param name="direction">方向。</param>
		/// <param name="duration">所需时间。</param>
		/// <param name="interruptCallback">可能发生中断的回调函数。</param>
		/// <param name="completeCallback">完成时的回调函数。</param>
		private void DroneFlip(Direction direction, out float duration, Action interruptCallback, Action completeCallback)
		{
			// A flip covers up to 2 steps. Passing false to KeepMoving means a flip never fires
			// step-update events.
			int maxSteps = 2;
			duration = 1; //翻跟头动作本身的持续时间
			KeepMoving(direction, maxSteps, out int flipSteps, false);
			if (flipSteps == 0)
			{
				interruptCallback?.Invoke();
				return;
			}
			// The path covers only the steps KeepMoving allowed, and targetOffset is the rotation
			// the flip adds.
			Vector3[] path = BezierUtility.GetFlipPath(m_Drone, direction, .5f, flipSteps, out Vector3 targetOffset); //贝塞尔曲线的偏移量
			// The flip's rotation is added to the current euler angles, not set as an absolute
			// value.
			Vector3 target = targetOffset + m_Drone.eulerAngles;
			// Both tweens are stored in the static LevelGameUtility fields so speed changes,
			// resets and Shutdown can reach them.
			LevelGameUtility.DroneFlipRotateTween = m_Drone.DORotate(target, duration, RotateMode.FastBeyond360).SetEase(Ease.Linear);
			LevelGameUtility.DroneFlipMoveTween = m_Drone.DOPath(path, duration).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				completeCallback?.Invoke();
			});
			LevelGameUtility.DroneFlipRotateTween.DOTimeScale(m_LevelGameSpeed, 0f);
			LevelGameUtility.DroneFlipMoveTween.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 上下飞行。
		/// </summary>
		/// <param name="height">high米高度。</param>
		/// <param name="loops">循环次数。</param>
		/// <param name="duration">所需时间。</param>
		/// <param name="callback">上下飞行之后的回调函数。</param>
		private void BouncingFlight(float height, int loops, out float duration, Action callback = null)
		{
			// Each up-and-down trip takes 2 times the height in seconds: 0.5 gives 1 s, and 3
			// loops give 3 s. A negative height bounces downward.
			float time = Mathf.Abs(height) * 2f / .5f; //实际与理论值存在偏差也只能近似处理
			time = time / 2;
			duration = loops * time;
			Vector3 peekPosition = (Vector3.up * height);
			peekPosition += m_Drone.position;
			// The path runs start, peak, start, so each loop ends where it began.
			Vector3[] path = { m_Drone.position, peekPosition, m_Drone.position, };
			m_Tween = m_Drone.DOPath(path, time).SetEase(Ease.Linear).SetLoops(loops).OnComplete(delegate ()
			{
				callback?.Invoke();
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 自转圈。
		/// </summary>
		/// <param name="levelFunctionData">关卡方法数据。</param>
		/// <param name="blockHashCode">积木块hashcode。</param>
		/// <param name="callback">自转圈之后的回调函数。</param>
		private void RotateAroundPoint(LevelFunctionData levelFunctionData, out int blockHashCode, Action callback = null)
		{
			float radius = levelFunctionData.Radius;
			// With no embed, the drone always circles and the hash code is 0.
			if (levelFunctionData.EmbedId <= 0)
			{
				blockHashCode = 0;
				RotateAroundPoint(radius, levelFunctionData.ClockWise, callback);
				return;
			}

			// With an embed, the nearest fruit tree within the radius (truncated to an int) is
			// looked for. If one is found, no circle starts here and the callback is not invoked
			// by this method.
			bool hasRotateAroundPoint = LevelGameUtility.HasNearestFruitTreeWhenMoveCommandsFunctionNameIsRotateAroundPoint(m_Drone, (int)radius, out Vector3 fruitTreeDirection, out blockHashCode);
			if (hasRotateAroundPoint)
			{
				return;
			}

			RotateAroundPoint(radius, levelFunctionData.ClockWise, callback);
		}

		/// <summary>
		/// 自转圈。
		/// </summary>
		/// <param name="radius">半径。</param>
		/// <param name="clockWise">是否顺时针。</param>
		/// <param name="callback">自转圈之后的回调函数。</param>
		private void RotateAroundPoint(float radius, bool clockWise, Action callback = null)
		{
			Quaternion curRotation = m_Drone.rotation;
			// The centre lies half the radius ahead of the drone and the circle's radius is also
			// half, so the drone starts on the circle. A radius of 2 gives a circumference of
			// about 6.28 and a duration of about 12.57 s.
			float realRadius = radius * .5f; //减小半径
			Vector3 center = radius * m_Drone.forward * .5f; //圆的圆心
			center += m_Drone.position;
			Vector3[] path = BezierUtility.CirclePath(m_Drone, Vector3.up, center, realRadius, 5, clockWise); //圆上移动的点
			float perimeter = 2 * Mathf.PI * realRadius; //圆周长
			float duration = perimeter / .5f;
			// The drone first turns 0.3 s to face the centre, then follows the circle, looking at
			// the centre every frame.
			m_Tween = m_Drone.DOLookAt(center, .3f).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				m_Drone.DOPath(path, duration, PathType.Linear).SetEase(Ease.Linear).OnUpdate(delegate ()
				{
					m_Drone.LookAt(center);
					// Each frame the neighbouring blocks are checked; the first action clears
					// m_Tween, and the second completes the block.
					LevelGameUtility.CheckLeftOrRightBlock(m_Drone, clockWise, delegate ()
					{
						m_Tween?.Kill();
						m_Tween = null;
					}, delegate ()
					{
						callback?.Invoke();
					});

				}).SetEase(Ease.Linear).OnComplete(delegate ()
				{
					// After the circle, the drone turns back to its starting rotation over 0.3 s,
					// and only then is the callback invoked.
					m_Drone.DORotateQuaternion(curRotation, .3f).SetEase(Ease.Linear).OnComplete(delegate ()
					{
						callback?.Invoke();
					});
				});
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 自转。
		/// </summary>
		/// <param name="loops">自转圈数(1圈0.3秒)。</param>
		/// <param name="clockWise">是否顺时针。</param>
		/// <param name="duration">所需时间。</param>
		/// <param name="callback">自转之后的回调函数(最大偏差值0.001)。</param>
		private void RotateSelf(int loops, bool clockWise, out float duration, Action callback = null)
		{
			// The rotation is added around the world Y axis, ±360 degrees per loop.
			float wise = clockWise ? loops * 360f : loops * -360f;
			// Each loop takes 0.0083 × 360 ≈ 2.988 s, so 2 loops take about 5.98 s.
			duration = (loops * 0.0083f) * 360f;
			Vector3 target = (Vector3.up * wise);
			m_Tween = m_Drone.DORotate(target, duration, RotateMode.WorldAxisAdd).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				callback?.Invoke();
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}

		/// <summary>
		/// 线性移动或者椭圆轨迹移动。
		/// </summary>
		/// <param name="blockHashCode">积木块hashcode。</param>
		private void MoveStraightOrElliptic(out int blockHashCode)
		{
			// If a guidepost is found, its hash code goes out and no completion is sent here;
			// otherwise the block completes at once.
			if (LevelGameUtility.HasNearestGuidepost(m_Drone, out blockHashCode))
			{
				return;
			}

			OnCompleteCallback()?.Invoke();
		}
		#endregion
		#region 内嵌积木(不影响剧情)

		/// <summary>
		/// 更新灯光效果。
		/// </summary>
		/// <param name="levelFunctionData">关卡方法数据。</param>
		/// <param name="callback">动作完成的回调函数。</param>
		private void UpdateLightEffect(LevelFunctionData levelFunctionData, Action callback = null)
		{
			// Both mode names are required; if either is empty, nothing happens and the callback
			// is not invoked.
			if (string.IsNullOrEmpty(levelFunctionData.ColorMode) || string.IsNullOrEmpty(levelFunctionData.LightEffectMode))
			{
				return;
			}

			// Enum.Parse throws if the name is not a member of the enum.
			ColorMode colorMode = (ColorMode)Enum.Parse(typeof(ColorMode), levelFunctionData.ColorMode);
			LightEffectMode lightEffectMode = (LightEffectMode)Enum.Parse(typeof(LightEffectMode), levelFunctionData.LightEffectMode);
			Color color = LevelGameUtility.GetDroneLight(colorMode);
			// The colour and effect play for levelFunctionData.Duration seconds on the drone's
			// emission component.
			BasicFunctions.UpdateDroneEmissionEffect(m_Emission, color, levelFunctionData.Duration, lightEffectMode, null);
			callback?.Invoke();
		}

		/// <summary>
		/// 发射gif显示的钻头要等钻头动画播完才能关掉，所以总体时长为gif本身的时长
		/// </summary>
		private void EmitLater(float duration, Action callback = null)
		{
			// Tweening to the current position works as a speed-scaled wait of the given duration.
			Vector3 destination = m_Drone.position;
			m_Tween = m_Drone.DOMove(destination, duration).SetEase(Ease.Linear).OnComplete(delegate ()
			{
				callback?.Invoke();
			});
			m_Tween.DOTimeScale(m_LevelGameSpeed, 0f);
		}
		#endregion
		/// <summary>
		/// 继续移动(保证移动方向至少有1米可移动, 不然无人机会发生穿透)。
		/// </summary>
		/// <param name="direction">移动方向。</param>
		/// <param name="allSteps">所有的移动步数(1步移动0.5米)。</param>
		/// <param name="moveSteps">穿透步数(穿透会使剩下的积木失效)。</param>
		/// <param name="updateLevelSteps">是否更新关卡的积木数量。</param>
		/// <returns>返回位置偏移。</returns>
		private Vector3 KeepMoving(Direction direction, int allSteps, out int moveSteps, bool updateLevelSteps)
		{
			// Horizontal moves cover 0.5 per step.
			float offsetDistance = allSteps * .5f;
			if (direction == Direction.Up || direction == Direction.Down)
			{
				moveSteps = 0;
				Vector3 targetPosition = Vector3.up;
				// Vertical moves cover 0.3 per step and report 0 moveSteps. Upward moves have no
				// collision check: 3 steps give (0, 0.9, 0).
				offsetDistance = allSteps * .3f; //兼容上升和下降速度比水平速度快
				if (direction == Direction.Up)
				{
					targetPosition.y *= offsetDistance;
					return targetPosition;
				}

				// The downward ray uses the same offset origin as Apron.
				Vector3 origin = LevelGameUtility.GrabbingFruitBasket ? m_Drone.position + Vector3.down * .15f : m_Drone.position + Vector3.up * .05f;
				bool isHit = LevelGameUtility.GetRaycastHit(origin, Vector3.down, out RaycastHit hit); //发射线碰撞会有0.05的误差
				float distance = hit.distance - .05f;
				// Over a stairway block, the gap is measured from the drone (or the ray origin
				// when holding a basket) to 0.15 above the block's position.
				if (isHit && hit.transform.GetComponent<LandStairwayBlock>()) //在下降方向角色还有阶梯积木，朝下方向做射线碰撞检测不能减0.05的误差(注：会影响落地减速)
				{
					distance = (LevelGameUtility.GrabbingFruitBasket ? origin.y : m_Drone.position.y) - (hit.transform.position.y + .15f); //阶梯积木的高度 - 下落积木的高度
				}
				// The drop is shortened to the measured gap when that is smaller. Two steps down
				// are 0.6, but a ground hit at 0.45 gives a gap of 0.4, so the result is (0, -0.4,
				// 0).
				offsetDistance = isHit && distance <= offsetDistance ? distance : offsetDistance;
				targetPosition.y *= -offsetDistance;
				return targetPosition;
			}

			moveSteps = allSteps;
			Vector3 vector3 = LevelGameUtility.GetDirection(m_Drone, direction);
			Vector3 destination = vector3 * offsetDistance;
			// Walks the path half a unit at a time and stops before the first cell that blocks or
			// has no ground. For example, 3 steps with no ground under the second cell return 1
			// step, or 0.5 units.
			for (int i = 0; i < allSteps; i++)
			{
				Vector3 origin = LevelGameUtility.GrabbingFruitBasket ? m_Drone.position + Vector3.down * .15f : m_Drone.position + Vector3.up * .05f;
				// Casts 0.5 ahead from the start of cell i to find a block that may stop the
				// drone.
				LevelGameUtility.GetRaycastHit(origin + .5f * i * vector3, vector3, out RaycastHit hit, .5f);
				if (hit.transform != null)
				{
					bool keepUpdateSteps = true;
					// The block decides whether the drone may pass; if keepUpdateSteps comes back
					// false, the move ends at i steps.
					UpdateBlock(hit, direction, ref keepUpdateSteps); //向上求积木块的当前状态
					if (!keepUpdateSteps)
					{
						moveSteps = i;
						return .5f * i * vector3;
					}
				}

				int step = i + 1;
				// Checks for ground under the next cell; with no ground, the move ends before that
				// cell.
				LevelGameUtility.GetRaycastHit(origin + .5f * step * vector3, Vector3.down, out RaycastHit downHit);
				if (downHit.transform == null)
				{
					moveSteps = i;
					return .5f * i * vector3;
				}
				Block downBlock = downHit.transform.GetComponent<Block>();
				// Teleport, air-flow and wind-tunnel blocks report the remaining steps, clamped to
				// 0 to 500. Four steps with such a block under step 2 report 2 remaining.
				bool hasExtraSteps = downBlock is TeleportPointBlock || downBlock is AirFlowBlock || downBlock is WindTunnelBlock;
				if (updateLevelSteps && hasExtraSteps)
				{
					int surplusSteps = Mathf.Clamp(allSteps - step, 0, 500);
					UpdateLevelStepsEventArgs updateLevelSteps1 = UpdateLevelStepsEventArgs.Create(allSteps, surplusSteps);
					GameEntry.Event.Fire(this, updateLevelSteps1);
				}
				bool isFlyable = true;
				// A stairway cell is flyable only if the drone is at least 0.15 above the stair's
				// position.
				switch(downBlock)
				{
					case LandStairwayBlock landStair:
						isFlyable = m_Drone.position.y >= landStair.Position.y  + .15f;
						break;
				}
				// A cell with no Block component, a non-flyable block or a stair that is too high
				// ends the move at i steps.
				if (!downBlock || !downBlock.Flyable || !isFlyable) //和地面保持10厘米距离算正常飞行(滞空高度)
				{
					moveSteps = i;
					return .5f * i * vector3;
				}
			}
			return destination;
		}

		/// <summary>
		/// 检测下方积木（特殊情况处理，无人机已处于waring状态，并且下面并没有没有任何积木块，可以直接判定为游戏结束）。
		/// </summary>
		private void CheckDownBlock()
		{
			// Each frame, the block straight below is told the drone is above it, using the same
			// ray origin as the other downward checks.
			Vector3 origin = LevelGameUtility.GrabbingFruitBasket ? m_Drone.position + Vector3.down * .15f : m_Drone.position + Vector3.up * .05f;
			LevelGameUtility.GetRaycastHit(origin, Vector3.down, out RaycastHit hit);
			bool keepUpdateSteps = true;
			// The keep-moving result is not used here; only the block's reaction matters.
			UpdateBlock(hit, Direction.Down, ref keepUpdateSteps); //保持移动
		}

		/// <summary>
		/// 即时更新积木状态。
		/// </summary>
		/// <param name="hit">射线发射器碰撞到的物体。</param>
		/// <param name="hitDirection">碰撞方向。</param>
		/// <param name="keepMoving">保持移动方向。</param>
		private void UpdateBlock(RaycastHit hit, Direction hitDirection, ref bool keepMoving)
		{
			// With no hit, or no Block component on the hit object, keepMoving is left as the
			// caller set it.
			if (hit.transform == null)
			{
				return;
			}

			Block blockScript = hit.transform.GetComponent<Block>();
			if (!blockScript)
			{
				return;
			}

			// The block updates its own look and may clear keepMoving, which KeepMoving reads to
			// stop the drone.
			blockScript.UpdateInteractionPerformance(hitDirection, ref keepMoving);
		}
	}
}
