/*
 * Drives a fruit tree block's reaction to embedded drone commands. It listens on the game event
 * system for embed commands, game-speed changes and interrupts, and filters embed commands by its
 * configured move command, its embed command and block identity. A matching command either flies
 * the drone in a circle around the center block or plays a prop animation. When the prop finishes,
 * the canvas and effects are hidden, and the center block alone fires a collect-items event
 * counting 1 or 9 trees. The bubble tween, prop tween and orbit sequence are shared state that
 * InitializeProperties and ResetBlockProperties rebuild or kill, and m_LevelGameSpeed carries the
 * current speed into every tween started later.
 */
using GameFramework.Event;
using GameMain;
using DG.Tweening;
using DroneProgramming;
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// 果树方块
    /// </summary>
    public class FruitTreeBlock : FruitTreeBlockGroup
    {
        /// <summary>
        /// Selects which move command's embed events this block answers; with RotateAroundPoint,
        /// events carrying another embed command only make the drone orbit, and
        /// FruiterTreeAnimation uses it to choose between playing the prop directly (Hovering) or
        /// orbiting first.
        /// </summary>
        [Space(3f), SerializeField]
        private MoveCommandsFunctionName m_MoveCommands = MoveCommandsFunctionName.RotateAroundPoint;

        /// <summary>
        /// The embed command this block performs; it must match the event's command for any prop
        /// animation, and it picks which argument slot
        /// FireUpdateCollectItemsEventArgsByEmbedCommands fills.
        /// </summary>
        [SerializeField] private LevelEmbedCommandsFunctionName m_EmbedCommands = LevelEmbedCommandsFunctionName.Weeding;

        /// <summary>
        /// 交互的移动指令数据
        /// </summary>
        public MoveCommandsFunctionName MoveCommand => m_MoveCommands;

        /// <summary>
        /// Hidden when the prop tween finishes; InitializeProperties and ResetBlockProperties
        /// activate it again.
        /// </summary>
        [Space(5f), SerializeField] private Canvas m_Canvas;

        [SerializeField] private RectTransform m_BubbleGroup;

        [SerializeField] private RectTransform m_PropGroup;
        /// <summary>
        /// Looked up in m_PropGroup's children on the first InitializeProperties and kept
        /// afterwards; its speed follows the level game speed.
        /// </summary>
        private Animator m_PropAnimator;
        [SerializeField] private Transform m_EffectGroup;
        /// <summary>
        /// Last known level game speed, applied to every tween this block starts so tweens created
        /// after a speed change still run at that speed.
        /// </summary>
        private float m_LevelGameSpeed = 1f;
        /// <summary>
        /// Delay tween that hides the canvas and effects and fires the collect event once the prop
        /// has played; killing it cancels that event.
        /// </summary>
        private Tween m_PropTween;
        /// <summary>
        /// Pending 0.5 s delay that shows the bubble again; killed before each new one so only one
        /// is pending.
        /// </summary>
        private Tween m_BubbleTween;
        /// <summary>
        /// The drone's look-at plus orbit sequence; starting a new orbit kills the previous one.
        /// </summary>
        private Sequence m_Sequence;

        public override void Initialize(Transform drone)
        {
            base.Initialize(drone);
            // These subscriptions are matched by the Unsubscribe calls in Shutdown, so a shut-down
            // block no longer handles these events.
            GameEntry.Event.Subscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
            GameEntry.Event.Subscribe(InterruptCommandEventArgs.EventId, OnInterruptCommand);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            GameEntry.Event.Unsubscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
            GameEntry.Event.Unsubscribe(InterruptCommandEventArgs.EventId, OnInterruptCommand);
            // Kills any pending bubble delay so it cannot reactivate the bubble group after
            // shutdown.
            m_BubbleTween?.Kill();
            m_BubbleTween = null;
        }

        private void OnEmbedCommand(object sender, GameEventArgs e)
        {
            if (e is not EmbedCommandEventArgs args) return;

            //判断是否转动攻击或施肥指令且果树是否为中心点
            if (args.MoveCommands != m_MoveCommands || !m_CenterBlock) return;
            // Accepts the event only when its block hash code equals that of this block's
            // transform or of its center block; GetHashCode serves as the identity key on both
            // sides.
            if (args.LevelFunctionData.BlockHashCode != CachedTransform.GetHashCode() && args.LevelFunctionData.BlockHashCode != m_CenterBlock.GetHashCode()) return;

            //如果每个方块只包含一颗果树，则转动指令与当前组件无关。
            if (m_MoveCommands == MoveCommandsFunctionName.RotateAroundPoint && args.EmbedCommands != m_EmbedCommands)
            {
                // For an orbit command with a different embed command the drone only flies around;
                // no prop plays and no collect event fires.
                RotateAroundPoint(args.LevelFunctionData.Radius, args.LevelFunctionData.ClockWise);
                return;
            }

            //方块包含中心点和其他8颗果树时
            var duration = args.LevelFunctionData.Duration;
            // Every case also requires the event's embed command to equal m_EmbedCommands, so a
            // block reacts only to its own kind of work.
            switch (args.EmbedCommands)
            {
                //转动攻击指令，执行弧形面积范围内所有果树方块的锄草动画
                case LevelEmbedCommandsFunctionName.Weeding:
                    // The event radius is truncated before comparing: 2.7 matches a block Radius
                    // of 2.
                    if ((int)args.LevelFunctionData.Radius == Radius && args.EmbedCommands == m_EmbedCommands)
                    {
                        FruiterTreeAnimation(args.LevelFunctionData.Radius, args.LevelFunctionData.ClockWise, duration);
                    }

                    break;
                //转动灭虫指令，执行弧形面积范围内所有果树方块的浇水动画
                case LevelEmbedCommandsFunctionName.Deworming:
                    if ((int)args.LevelFunctionData.Radius == Radius && args.EmbedCommands == m_EmbedCommands)
                    {
                        FruiterTreeAnimation(args.LevelFunctionData.Radius, args.LevelFunctionData.ClockWise, duration);
                    }

                    break;
                //水壶方向键，果树显示气泡状态时
                case LevelEmbedCommandsFunctionName.Irrigating:
                    // Duration is truncated, so 3.0 through 3.99 pass; watering also needs a
                    // positive CurrentDropNumbers.
                    if ((int)args.LevelFunctionData.Duration == 3 &&
                        LevelGameUtility.CurrentDropNumbers > 0 &&
                        args.EmbedCommands == m_EmbedCommands)
                    {
                        FruiterTreeAnimation(args.LevelFunctionData.Radius, args.LevelFunctionData.ClockWise, duration);
                    }

                    break;
                //施肥机方向键，果树显示气泡状态时
                case LevelEmbedCommandsFunctionName.Fertilizing:
                    // Same gate as irrigating, but it checks CurrentManureNumbers instead.
                    if ((int)args.LevelFunctionData.Duration == 3 &&
                        LevelGameUtility.CurrentManureNumbers > 0 &&
                        args.EmbedCommands == m_EmbedCommands)
                    {
                        FruiterTreeAnimation(args.LevelFunctionData.Radius, args.LevelFunctionData.ClockWise, duration);
                    }

                    break;
                //收获果实，果树现实气泡状态时
                case LevelEmbedCommandsFunctionName.PickingFruit:
                    // Picking needs only the truncated duration of 3 and a matching embed command.
                    if ((int)args.LevelFunctionData.Duration == 3 && args.EmbedCommands == m_EmbedCommands)
                    {
                        FruiterTreeAnimation(args.LevelFunctionData.Radius, args.LevelFunctionData.ClockWise, duration);
                    }

                    break;
            }
        }

        private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
        {
            if (e is not UpdateLevelGameSpeedEventArgs args) return;
            // Stores the speed first so tweens created later pick it up, then rescales the running
            // prop tween, orbit sequence and prop animator.
            m_LevelGameSpeed = args.GameSpeed;
            DoTimeScale(m_PropTween, m_LevelGameSpeed);
            m_Sequence.DOTimeScale(m_LevelGameSpeed, 0f);
            m_PropAnimator.speed = m_LevelGameSpeed;
        }

        private void OnInterruptCommand(object sender, GameEventArgs e)
        {
            if (e is not InterruptCommandEventArgs args) return;
            if (args.MoveCommands != MoveCommandsFunctionName.RotateAroundPoint) return;
            // Only an orbit interrupt aimed at this block's transform resets it; interrupts for
            // other blocks or move commands are ignored.
            if (args.BlockHashCode != CachedTransform.GetHashCode()) return;
            ResetBlockProperties();
        }

        protected override void InitializeProperties()
        {
            //果树平时关闭气泡，只有当无人机转动后才开启气泡。
            m_InteractComplete = false;
            // If any of the four references is missing, all visual setup is skipped, including the
            // animator lookup and its speed, and an error is logged; the speed field below is
            // still synced.
            if (m_Canvas && m_BubbleGroup && m_PropGroup && m_EffectGroup)
            {
                m_Canvas.gameObject.SetActive(true);
                // Kills a show still pending from an earlier call before scheduling a new one.
                m_BubbleTween?.Kill();
                m_BubbleGroup.gameObject.SetActive(false);
                //解决无人机刚进入该方块区域时，发现气泡同时显示又消失的过程。
                //气泡显示的延迟时间比方块大小区域的四分之一的时间久，比二分之一小，设为0.5秒
                m_BubbleTween = DOTweenUtility.SingleDOTweenTo(0.5f, () => m_BubbleGroup.gameObject.SetActive(true));
                m_PropGroup.gameObject.SetActive(false);
                // The Animator is looked up once and cached; later calls only refresh its speed.
                if (m_PropAnimator == null)
                {
                    m_PropAnimator = m_PropGroup.GetComponentInChildren<Animator>();
                }
                m_PropAnimator.speed = LevelGameUtility.LevelGameSpeed;
                m_EffectGroup.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogError(name + "的果树组件中的气泡、水壶、画布和特效已丢失!");
            }
            // Synced outside the reference check so later tweens use the current level speed even
            // when visuals are missing.
            m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
        }

        public override void ResetBlockProperties()
        {
            // Cleared so the next matching embed command can animate this block again.
            m_InteractComplete = false;
            if (m_Canvas && m_BubbleGroup && m_PropGroup && m_EffectGroup)
            {
                m_Canvas.gameObject.SetActive(true);
                m_BubbleTween?.Kill();
                m_BubbleGroup.gameObject.SetActive(false);
                //解决无人机刚进入该方块区域时，发现气泡同时显示又消失的过程。
                //气泡显示的延迟时间比方块大小区域的四分之一的时间久，比二分之一小，设为0.5秒
                m_BubbleTween = DOTweenUtility.SingleDOTweenTo(0.5f, () => m_BubbleGroup.gameObject.SetActive(true));
                m_PropGroup.gameObject.SetActive(false);
                m_EffectGroup.gameObject.SetActive(true);
            }
            //销毁水壶和化肥的动作。
            m_PropTween?.Kill();
            // Both tweens are killed even when the visual references are missing, so no delayed
            // collect event or orbit survives the reset.
            m_PropTween = null;
            //销毁旋转的动作
            m_Sequence?.Kill();
            m_Sequence = null;
        }

        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            // Downward moves return without calling the base, so keepMoving keeps the caller's
            // value.
            if (direction == Direction.Down) return;
            base.UpdateInteractionPerformance(direction, ref keepMoving);
        }

        /// <summary>
        /// 根据圆周范围内方块包含的果树本质数据，返回本次交互果树的标识，触发交互事件
        /// </summary>
        private void FireUpdateCollectItemsEventArgsByEmbedCommands()
        {
            //判断中心点是否被占用，避免出现多个果树同时触发交互事件的情况。
            if (!m_CenterBlock || m_CenterBlock.GetHashCode() != CachedTransform.GetHashCode()) return;
            //果树方块的类型
            int statisticsNums = FruitTreeBlockGroupType == LevelProgramming.FruitTreeBlockGroupType.MultiFruitTrees ? 9 : 1;
            //每个果树方块包含1颗或9颗果树
            switch (m_EmbedCommands)
            {
                // The count goes into a different argument slot per command: weeding third,
                // deworming fourth, irrigating fifth, fertilizing sixth, picking seventh, and any
                // other command fires nothing; for a MultiFruitTrees group, weeding sends 9 in the
                // third slot.
                case LevelEmbedCommandsFunctionName.Weeding:
                    FireUpdateCollectItemsEventArgs(0, 0, statisticsNums, 0, 0, 0, 0, 0, 0, 0);
                    break;
                case LevelEmbedCommandsFunctionName.Deworming:
                    FireUpdateCollectItemsEventArgs(0, 0, 0, statisticsNums, 0, 0, 0, 0, 0, 0);
                    break;
                case LevelEmbedCommandsFunctionName.Irrigating:
                    FireUpdateCollectItemsEventArgs(0, 0, 0, 0, statisticsNums, 0, 0, 0, 0, 0);
                    break;
                case LevelEmbedCommandsFunctionName.Fertilizing:
                    FireUpdateCollectItemsEventArgs(0, 0, 0, 0, 0, statisticsNums, 0, 0, 0, 0);
                    break;
                case LevelEmbedCommandsFunctionName.PickingFruit:
                    FireUpdateCollectItemsEventArgs(0, 0, 0, 0, 0, 0, statisticsNums, 0, 0, 0);
                    break;
            }
        }

        /// <summary>
        /// 触发交互动画的行为
        /// </summary>
        /// <param name="radius">执行转动操作是的半径</param>
        /// <param name="clockWise">顺时针转动的标识</param>
        /// <param name="duration">动画周期</param>
        private void FruiterTreeAnimation(float radius, bool clockWise, float duration)
        {
            // Hovering plays the prop with the event's duration and ignores repeats once complete;
            // an orbit that is already complete instead fires interactive complete at once without
            // moving the drone.
            if (m_MoveCommands == MoveCommandsFunctionName.Hovering)
            {
                if (m_InteractComplete) return;
                PlayPropTween(duration);
            }
            else
            {
                if (m_InteractComplete)
                {
                    FireInteractiveCompleteEventArgs(false, false);
                    return;
                }
                // The out overload replaces the event's duration with the full orbit time, so the
                // prop ends when the drone is back: radius 2 gives r = 1, 2π / 0.5 ≈ 12.57 s, plus
                // 0.6 s ≈ 13.17 s.
                RotateAroundPoint(radius, clockWise, out duration);
                PlayPropTween(duration);
            }
        }

        /// <summary>
        /// 播放水壶或化肥施肥机的动作
        /// </summary>
        /// <param name="duration">动画周期</param>
        private void PlayPropTween(float duration)
        {
            // Set before the reference check, so even a block with missing visuals counts as
            // interacted and will not play again until reset.
            m_InteractComplete = true;
            if (!m_Canvas || !m_BubbleGroup || !m_PropGroup || !m_EffectGroup)
            {
                Debug.LogError(name + "的果树组件中的气泡、水壶、画布或特效已丢失!");
                return;
            }
            m_PropGroup.gameObject.SetActive(true);
            // The collect event fires only at the end of this delay, so killing m_PropTween
            // earlier (on reset, or through the orbit's stop callback) cancels it.
            m_PropTween = DOTweenUtility.SingleDOTweenTo(duration, () =>
            {
                m_Canvas.gameObject.SetActive(false);
                m_EffectGroup.gameObject.SetActive(false);
                FireUpdateCollectItemsEventArgsByEmbedCommands();
            });
            // Applied right after creation, so a level already running faster or slower stretches
            // the delay to match.
            DoTimeScale(m_PropTween, m_LevelGameSpeed);
        }

        /// <summary>
        /// 以中心方块为半径，当前方块相对于中心方块旋转一周，角度为360 degree。
        /// </summary>
        /// <param name="radius">半径</param>
        /// <param name="clockWise">顺时针标识</param>
        private void RotateAroundPoint(float radius, bool clockWise)
        {
            // Saved so the drone turns back to its starting orientation after the orbit.
            Quaternion rotation = Drone.rotation;
            // The radius is truncated and then halved: 3.0 gives r = 1.5, and 2.9 gives r = 1.
            float r = (int)radius * 0.5f;
            Vector3 center = CenterBlock.position;
            // The orbit stays at the drone's flying height around the center block's horizontal
            // position.
            center.y = DroneHeight;
            Vector3[] paths = BezierUtility.CirclePath(Drone, Vector3.up,
                center, r, 5f, clockWise);
            float perimeter = 2 * Mathf.PI * r;
            float speed = 0.5f;
            // At 0.5 units per second, a full circle with r = 1.5 takes 2π·1.5 / 0.5 ≈ 18.85 s
            // before time scaling.
            float duration = perimeter / speed;

            m_Sequence?.Kill();
            m_Sequence = DOTween.Sequence();
            // The drone first turns to face the center over 0.3 s; the path is inserted at 0.3 s
            // so it starts after that turn.
            m_Sequence.Join(Drone.DOLookAt(center, 0.3f).SetEase(Ease.Linear));
            m_Sequence.Insert(0.3f, Drone.DOPath(paths, duration, PathType.Linear, PathMode.Full3D, 10)
                .OnUpdate(() =>
                {
                    // Each frame the drone faces the center again, and CheckLeftOrRightBlock
                    // receives two callbacks: one kills this sequence, the other fires interactive
                    // complete.
                    Drone.LookAt(center);
                    LevelGameUtility.CheckLeftOrRightBlock(Drone, clockWise, () =>
                    {
                        m_Sequence?.Kill();
                        m_Sequence = null;
                    }, () => FireInteractiveCompleteEventArgs(false, false));
                }).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    // After the path, the drone rotates back to the saved orientation over 0.3 s
                    // and only then reports completion.
                    Drone.DORotateQuaternion(rotation, 0.3f).SetEase(Ease.Linear).OnComplete(() => FireInteractiveCompleteEventArgs(false, false));
                }));
            m_Sequence.Play();
            // The time scale is set after Play with zero duration, so it takes effect immediately.
            m_Sequence.DOTimeScale(m_LevelGameSpeed, 0f);
        }

        /// <summary>
        /// 以中心方块为半径，当前方块相对于中心方块旋转一周，角度为360 degree。
        /// </summary>
        /// <param name="radius">半径</param>
        /// <param name="clockWise">顺时针标识</param>
        /// <param name="duration">动画周期</param>
        private void RotateAroundPoint(float radius, bool clockWise, out float duration)
        {
            Quaternion rotation = Drone.rotation;
            float r = (int)radius * 0.5f;
            Vector3 center = CenterBlock.position;
            center.y = DroneHeight;
            Vector3[] paths = BezierUtility.CirclePath(Drone, Vector3.up,
                center, r, 5f, clockWise);
            float perimeter = 2 * Mathf.PI * r;
            // Uses the same 0.5 speed as the other overload; the value written here is the bare
            // path time passed to DOPath.
            duration = perimeter / 0.5f;

            m_Sequence?.Kill();
            m_Sequence = DOTween.Sequence();
            m_Sequence.Join(Drone.DOLookAt(center, 0.3f).SetEase(Ease.Linear));
            m_Sequence.Insert(0.3f, Drone.DOPath(paths, duration, PathType.Linear, PathMode.Full3D, 10)
                .OnUpdate(() =>
                {
                    Drone.LookAt(center);
                    LevelGameUtility.CheckLeftOrRightBlock(Drone, clockWise, () =>
                    {
                        m_Sequence?.Kill();
                        m_Sequence = null;
                        // Unlike the other overload, this callback also kills the prop tween, so
                        // the delayed collect event is cancelled when the orbit is stopped.
                        m_PropTween?.Kill();
                        m_PropTween = null;
                    }, () => FireInteractiveCompleteEventArgs(false, false));
                }).SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    Drone.DORotateQuaternion(rotation, 0.3f).SetEase(Ease.Linear).OnComplete(() => FireInteractiveCompleteEventArgs(false, false));
                }));
            // Extended only after the path tween is built, so the path keeps its bare time while
            // the caller gets the total, including the 0.3 s turn in and the 0.3 s turn back.
            duration = duration + 0.3f + 0.3f; //复位延迟
            m_Sequence.Play();
            m_Sequence.DOTimeScale(m_LevelGameSpeed, 0f);
        }
    }
}
