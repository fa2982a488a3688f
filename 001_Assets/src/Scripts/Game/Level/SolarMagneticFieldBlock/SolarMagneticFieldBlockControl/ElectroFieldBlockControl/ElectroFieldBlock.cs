/*
 * Moves the drone along a horizontal arc from a start block around a center block toward an end
 * block, with the three blocks linked in the editor. An interaction from any direction but forward
 * sets keepMoving. The arc then starts only on the start block, when the drone is close enough and
 * no arc has run since the last reset. It builds the arc points and plays a DOPath tween, which
 * snaps the drone to the end block and fires interactive complete. The arc direction comes from
 * the center block's own clockwise flag, and a speed event keeps the running tween in step with
 * the level game speed.
 */
using GameFramework.Event;
using GameMain;
using DG.Tweening;
using DroneProgramming;
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// 电磁场方块
    /// </summary>
    public class ElectroFieldBlock : BlockGroup
    {
        /// <summary>
        /// Read through ClockWise, which ignores it unless this block is the group's center point.
        /// </summary>
        [SerializeField] private bool m_ClockWise;

        [Space(5f), SerializeField] private ElectroFieldBlock m_CenterBlock;

        [SerializeField] private ElectroFieldBlock m_EndBlock;
        /// <summary>
        /// Set when an arc starts so repeated interactions do not start it again; only
        /// InitializeProperties and ResetBlockProperties clear it.
        /// </summary>
        private bool m_ElectroCommand;
        private float m_LevelGameSpeed = 1f;
        private Tween m_Tween;

        /// <summary>
        /// Only the start block of a fully linked group can start the arc, and only while
        /// InInteractiveDistance accepts the block position with the 0.02 argument.
        /// </summary>
        public override bool Interactive =>
            m_CenterBlock && m_EndBlock &&
            InteractionType == InteractionType.StartPoint &&
            InInteractiveDistance(Position, 0.02f, true);

        public bool ClockWise => m_ClockWise && InteractionType == InteractionType.CenterPoint;

        #region Initialize&Shutdown

        public override void Initialize(Transform drone)
        {
            base.Initialize(drone);
            GameEntry.Event.Subscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            GameEntry.Event.Unsubscribe(UpdateLevelGameSpeedEventArgs.EventId, OnUpdateLevelGameSpeed);
        }

        private void OnUpdateLevelGameSpeed(object sender, GameEventArgs e)
        {
            var args = e as UpdateLevelGameSpeedEventArgs;
            m_LevelGameSpeed = args.GameSpeed;
            // Rescales the running arc tween; tweens created later read m_LevelGameSpeed.
            DoTimeScale(m_Tween, m_LevelGameSpeed);
        }

        protected override void InitializeProperties()
        {
            // Clears both flags so the arc can run again after a restart; the link check below
            // only logs an error.
            m_InteractComplete = m_ElectroCommand = false;
            m_Tween = null;
            m_LevelGameSpeed = LevelGameUtility.LevelGameSpeed;
            if (!m_CenterBlock || !m_EndBlock)
            {
                Debug.LogError(name + "的电磁流组件中的中心点或终点已丢失");
                return;
            }
        }

        public override void ResetBlockProperties()
        {
            m_InteractComplete = m_ElectroCommand = false;
            //销毁动画
            m_Tween?.Kill();
            m_Tween = null;
        }

        #endregion Initialize&Shutdown

        #region UpdateInteractionPerformance

        public override void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            if (direction == Direction.Forward) return;
            base.UpdateInteractionPerformance(direction, ref keepMoving);
            keepMoving = true;
            ElectroFieldInteractionAnimation();
        }

        #endregion UpdateInteractionPerformance

        #region HandLeFunction

        /// <summary>
        /// 电磁流的半圆运动
        /// </summary>
        private void ElectroFieldInteractionAnimation()
        {
            if (m_ElectroCommand || !Interactive) return;
            // Given the guard above, this always becomes true, which blocks repeat starts until a
            // reset.
            m_ElectroCommand = !m_ElectroCommand;
            if (!m_CenterBlock || !m_EndBlock)
            {
                Debug.LogError(name + "的电磁流组件中的中心点或终点已丢失");
                // Missing links still fire the completion event, so listeners waiting on this
                // interaction receive it.
                FireInteractiveCompleteEventArgs(false, false);
                return;
            }

            Vector3 startPoint = Position;
            Vector3 centerPoint = m_CenterBlock.Position;
            Vector3 endPoint = m_EndBlock.Position;
            // All three points are set to the drone's height so the arc is horizontal.
            startPoint.y = centerPoint.y = endPoint.y = DroneHeight;
            Vector3[] paths = HalfCirclePath(startPoint, centerPoint, endPoint, out float perimeter,
                m_CenterBlock.ClockWise);
            float speed = 0.5f;
            // Example: with the start 1 unit from the center and the end directly opposite, the
            // perimeter is π, so the duration is ≈ 6.28 s before time scaling.
            float duration = perimeter / speed;

            m_Tween = null;
            m_Tween = Drone.DOPath(paths, duration)
                .SetEase(Ease.Linear).OnComplete(() =>
                {
                    // Snaps to the end block, since the last arc point is the rotated start offset
                    // and need not equal the end position exactly.
                    Drone.position = endPoint;
                    FireInteractiveCompleteEventArgs(false, false);
                });
            DoTimeScale(m_Tween, m_LevelGameSpeed);
        }

        /// <summary>
        /// 获取终点方块需要转动的角度
        /// </summary>
        /// <returns>转动的角度</returns>
        private int GetNeedRotateAngle()
        {
            if (!m_CenterBlock || !m_EndBlock) return 0;
            Vector3 start = Position;
            Vector3 center = m_CenterBlock.Position;
            Vector3 end = m_EndBlock.Position;
            start.y = center.y = end.y = DroneHeight;
            Vector3 directionStart = start - center;
            Vector3 directionEnd = end - center;
            // Returns 180 only when the two directions are exactly opposite (dot product of -1 or
            // less) and 90 otherwise; returns 0 when a link is missing.
            return Vector3.Dot(directionStart.normalized, directionEnd.normalized) > -1f ? 90 : 180;
        }

        /// <summary>
        /// 以起始点到终点是半圆路径点。
        /// </summary>
        /// <param name="startPoint">起始点</param>
        /// <param name="centerPoint">中心点</param>
        /// <param name="endPoint">终点</param>
        /// <param name="perimeter">弧线的周长</param>
        /// <param name="clockWise">是否顺时针方向旋转</param>
        /// <param name="angle">每次旋转的角度</param>
        /// <returns>返回半圆弧线的路径点</returns>
        private Vector3[] HalfCirclePath(Vector3 startPoint, Vector3 centerPoint, Vector3 endPoint,
            out float perimeter,
            bool clockWise = true, float angle = 5f)
        {
            // Opposite start and end directions (dot of -1 or less) mean a half turn; any other
            // pair is treated as a quarter turn, whatever the actual angle between them.
            Vector3 directionStart = startPoint - centerPoint;
            Vector3 directionEnd = endPoint - centerPoint;
            //两个方向向量归一化 点乘判断，是否共线  -1反向（半圆的范围）
            var isCollinear = Vector3.Dot(directionStart.normalized, directionEnd.normalized);
            //旋转的角度数
            float rotateAngle = isCollinear <= -1 ? 360f : 180;

            //旋转的角度数转换成时间，以旋转一周所需时间为周期，rotateAngle为角度，换算时间周期
            //圆周的周长
            Vector3 star = startPoint - centerPoint;
            // π times the start radius is half the circumference; it is kept for a half turn and
            // halved for a quarter turn, so radius 2 gives 2π or π.
            var halfWeek = Mathf.PI * star.magnitude;
            //圆弧周长，如果是旋转180degress,直接使用圆形，需要除2
            perimeter = (isCollinear <= -1f) ? halfWeek : halfWeek / 2;

            //实例化路径点个数
            int counts = Mathf.FloorToInt(rotateAngle / angle) / 2 + 1;
            // With the default 5° step, a half turn gives 360/5/2+1 = 37 points ending at 180°,
            // and a quarter turn gives 180/5/2+1 = 19 points ending at 90°.
            Vector3[] path = new Vector3[counts];

            //赋值路径位置点，注意路径的计算是参照具体的坐标点，而非相对的位置。
            path[0] = startPoint;
            // A negative step reverses the rotation about the up axis for counter-clockwise arcs.
            angle = clockWise ? angle : -angle;
            for (int index = 1; index < counts; index++)
            {
                //与向上向量每5度夹角所画的直线，圆心为中心点，构造环绕路径点
                Vector3 axis = Quaternion.AngleAxis(angle * index, Vector3.up) * star;
                // Each point is the start offset rotated by index steps and shifted back to world
                // space around the center.
                path[index] = axis + centerPoint;
            }

            return path;
        }

        #endregion HandLeFunction
    

        #region Editor

        /// <summary>
        /// 方块块组的类型
        /// </summary>
        public override BlockGroupType BlockGroupType => BlockGroupType.ThreeGroups;

        /// <summary>
        /// 在编辑器模式中，给方块组件赋值
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="interactionType">交互的类型</param>
        public override void OnEditorUpdateGroups(int groupId, InteractionType interactionType, bool clockwise = false)
        {
            base.OnEditorUpdateGroups(groupId, interactionType, clockwise);
            // Stores the editor-supplied flag on this block; it only affects movement when this
            // block is the center point.
            m_ClockWise = clockwise;
        }

        public override void OnEditorInitBlockGroup(BlockGroup centerBlock, BlockGroup endBlock)
        {
            base.OnEditorInitBlockGroup(centerBlock, endBlock);
            // The as casts leave a link null when the given group is not an ElectroFieldBlock,
            // which keeps Interactive false.
            m_CenterBlock = centerBlock as ElectroFieldBlock;
            m_EndBlock = endBlock as ElectroFieldBlock;
        }

        #endregion
    }
}
