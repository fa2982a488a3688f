/*
 * Moves the drone when an embed command addressed to this block arrives, either in a straight line
 * or along an elliptic path, and then fires an interactive-complete event. The command handler
 * only stores the target offset and direction and raises m_Interacting; the next OnUpdate consumes
 * that flag in GuidepostAnimation and starts one DOTween movement. A command for this block with
 * the wrong move or embed type completes at once without moving. Speed events retime the current
 * movement tween, and the reset paths kill it and clear any pending request.
 */
using DG.Tweening;
using DroneProgramming;
using GameFramework.Event;
using GameMain;
using UnityEngine;
namespace LevelProgramming
{
    public class GuidepostBlock : Block
    {
        /// <summary>
        /// Evaluated on every read by calling InInteractiveDistance with this block's Position and
        /// 0.02.
        /// </summary>
        public override bool Interactive { get { return InInteractiveDistance(Position, 0.02f, true); } }
        [Space(5f)]
        [SerializeField] MoveCommandsFunctionName m_MoveCommands = MoveCommandsFunctionName.MoveToPoint;//交互方式
        /// <summary>
        /// Set by OnEmbedCommand and cleared by GuidepostAnimation on the next update, so each
        /// command starts exactly one movement.
        /// </summary>
        private bool m_Interacting;                             //交互中
        private bool m_ClockWise;                               //顺时针
        private Vector3 m_TargetPosition = Vector3.zero;        //路标坐标
        private Tween m_Tween;                                  //Tween
        private float m_LevelGameSpeed = 1f;                    //游戏速度
        public override void Initialize(Transform drone)
        {
            base.Initialize(drone);
            GameEntry.Event.Subscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
        }
        public override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
            GuidepostAnimation();
        }
        public override void Shutdown()
        {
            base.Shutdown();
            GameEntry.Event.Unsubscribe(EmbedCommandEventArgs.EventId, OnEmbedCommand);
            GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
        }
        private void OnEmbedCommand(object sender, GameEventArgs e)
        {
            EmbedCommandEventArgs args = e as EmbedCommandEventArgs;
            // Commands are matched to this block by the hash of its cached transform; commands
            // addressed to other blocks are ignored.
            if (args == null || args.LevelFunctionData.BlockHashCode != CachedTransform.GetHashCode())
                return;
            if (args.MoveCommands != m_MoveCommands || args.EmbedCommands != LevelEmbedCommandsFunctionName.ActivateGuidepost)
            {
                // The command reached the right block with the wrong type, so it reports
                // completion with both flags false and does not move the drone.
                FireInteractiveCompleteEventArgs(false, false);
                return;
            }
            m_Interacting = true;
            m_TargetPosition = LevelGameUtility.VectorParse(args.LevelFunctionData.Position, true);
            m_ClockWise = args.LevelFunctionData.ClockWise;
        }
        private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
        {
            UpdateLevelGameSpeedEventArgs args = e as UpdateLevelGameSpeedEventArgs;
            m_LevelGameSpeed = args.GameSpeed;
            // With a duration of 0, DOTimeScale applies the new speed to the running movement
            // immediately.
            m_Tween?.DOTimeScale(m_LevelGameSpeed, 0f);
        }
        protected override void InitializeProperties()
        {
            base.InitializeProperties();
            // Kills any movement still in progress so it cannot continue after re-initialization.
            m_Tween?.Kill();
            m_Tween = null;
            m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
            m_Interacting = false;
            m_TargetPosition = Vector3.zero;
            m_ClockWise = false;
        }
        public override void ResetBlockProperties()
        {
            base.ResetBlockProperties();
            m_Tween?.Kill();
            m_Tween = null;
            m_Interacting = false;
            m_TargetPosition = Vector3.zero;
            m_ClockWise = false;
        }
        private void GuidepostAnimation()
        {
            if (!m_Interacting)
                return;
            // The flag is cleared before the movement starts, so later frames do not start it
            // again.
            m_Interacting = false;
            // The serialized m_MoveCommands chooses the path shape; the handler has already
            // checked that the command matches it.
            if (m_MoveCommands == MoveCommandsFunctionName.MoveToPoint)
            {
                MoveToPoint(
                    offset: m_TargetPosition,
                    duration: out _,
                    callback: () => FireInteractiveCompleteEventArgs(false, false));
                return;
            }
            MoveByEllipticCurve(
                offset: m_TargetPosition,
                clockWise: m_ClockWise,
                duration: out _,
                callback: () => FireInteractiveCompleteEventArgs(false, false));
        }
        /// <summary>
        /// Returns the largest absolute component, for example (0.3, -1.2, 0.5) gives 1.2.
        /// </summary>
        private float GetMaxValue(Vector3 position)
        {
            float x = Mathf.Abs(position.x), y = Mathf.Abs(position.y), z = Mathf.Abs(position.z);
            if (x >= y && x >= z)
                return x;
            else if (y >= x && y >= z)
                return y;
            else if (z >= x && z >= y)
                return z;
            else
                return x;
        }
        /// <summary>
        /// 移动到指定坐标
        /// </summary>
        /// <param name="offset">目标位置</param>
        /// <param name="callback">回调</param>
        private void MoveToPoint(Vector3 offset, out float duration, System.Action callback = null)
        {
            // Swaps y and z, so the offset's y moves along Drone.forward and its z along Drone.up;
            // for example (1, 2, 0.5) means 1 right, 2 forward and 0.5 up.
            Vector3 position = new Vector3(offset.x, offset.z, offset.y);
            float value = GetMaxValue(offset);
            // The duration is the largest component divided by 0.5, so the largest axis is covered
            // at 0.5 units per second; a maximum of 1.2 takes 2.4 s.
            duration = value / 0.5f;
            Vector3 targetPosition = Drone.position + Drone.right * position.x + Drone.up * position.y + Drone.forward * position.z;
            // Keeps the target height within 0.2 to 1.8; the duration still comes from the
            // unclamped offset.
            targetPosition.y = Mathf.Clamp(targetPosition.y, 0.2f, 1.8f);
            m_Tween = Drone
                .DOMove(targetPosition, duration)
                .SetEase(Ease.Linear)
                .OnUpdate(() => LevelGameUtility.CheckDroneAround(Drone, () => callback?.Invoke()))
                .OnComplete(() => callback?.Invoke());
            // Applies the current level speed as soon as the movement is created.
            m_Tween?.DOTimeScale(m_LevelGameSpeed, 0f);
        }
        /// <summary>
        /// 椭圆形移动到指定坐标
        /// </summary>
        /// <param name="offset">目标坐标</param>
        /// <param name="clockWise">移动方向</param>
        /// <param name="callback">回调</param>
        private void MoveByEllipticCurve(Vector3 offset, bool clockWise, out float duration, System.Action callback = null)
        {
            // BezierUtility builds the elliptic path from the drone's pose, the offset and the
            // direction; PathType.Linear joins its points with straight segments.
            Vector3[] path = BezierUtility.GetEllipticPath(Drone, offset, clockWise, out _);
            float value = GetMaxValue(offset);
            // The duration uses the same rule as MoveToPoint and depends on the largest offset
            // component, not on the path length.
            duration = value / 0.5f;
            m_Tween = Drone
                .DOPath(path, duration, PathType.Linear, PathMode.Full3D)
                .SetEase(Ease.Linear)
                .OnUpdate(() => LevelGameUtility.CheckDroneAround(Drone, () => callback?.Invoke()))
                .OnComplete(() => callback?.Invoke());
            m_Tween?.DOTimeScale(m_LevelGameSpeed, 0f);
        }
    }
}
