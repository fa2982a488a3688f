/*
 * A level block the drone can interact with. The editor methods fill its serialized fields, and
 * runtime code reads them through read-only properties. Initialize must run first: it stores the
 * drone, caches the transform and snapshots position, rotation and scale, which
 * ResetBlockProperties, also reached through Shutdown, later restores. Subclasses override
 * UpdateInteractionPerformance to decide per move direction whether the drone keeps moving. They
 * use the protected helpers to check distance and facing by raycast and to publish completion and
 * collection events through GameEntry.Event.
 */
using System;
using DG.Tweening;
using DroneProgramming;
using GameMain;
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// 关卡方块
    /// </summary>
    [DisallowMultipleComponent]
    public class Block : MonoBehaviour
    {
        /// <summary>
        /// 无人机Transform
        /// </summary>
        [SerializeField]
        private Transform m_Drone;

        /// <summary>
        /// 是否可穿越(方块可穿越时, 才允许无人机穿越)
        /// </summary>
        [SerializeField]
        private bool m_Flyable;

        /// <summary>
        /// 方块交互高度, 当无人机位于方块交互高度时, 才允许无人机交互
        /// 交互高度从方块底面开始计算, 高度为0
        /// </summary>
        [SerializeField]
        private float m_MinInteractionHeight;
        
        /// <summary>
        /// 方块交互高度, 当无人机位于方块交互高度时, 才允许无人机交互
        /// 交互高度从方块底面开始计算, 高度为0
        /// </summary>
        [SerializeField]
        private float m_MaxInteractionHeight;
        
        /// <summary>
        /// 方块类型
        /// </summary>
        [Space(5f)]
        [SerializeField]
        private BlockType m_BlockType = BlockType.BasicBlock;
        
        /// <summary>
        /// 开始交互前, 已近完成交互时, 将不进行交互逻辑
        /// </summary>
        protected bool m_InteractComplete;
        
        /// <summary>
        /// 方块原始位置
        /// </summary>
        protected Vector3 m_OriginPosition = Vector3.zero;

        /// <summary>
        /// 方块原始旋转
        /// </summary>
        protected Quaternion m_OriginRotation = Quaternion.identity;

        /// <summary>
        /// 方块原始本地缩放
        /// </summary>
        protected Vector3 m_OriginLocalScale = Vector3.one;

        /// <summary>
        /// 缓存Transform
        /// </summary>
        [SerializeField]
        protected Transform m_CachedTransform;

        /// <summary>
        /// 无人机Transform
        /// </summary>
        public Transform Drone => m_Drone;

        /// <summary>
        /// 方块类型
        /// </summary>
        public BlockType BlockType => m_BlockType;

        /// <summary>
        /// 是否可穿越
        /// </summary>
        public virtual bool Flyable => m_Flyable;

        /// <summary>
        /// 交互最低点
        /// </summary>
        public float MinInteractionHeight => m_MinInteractionHeight + Position.y;

        /// <summary>
        /// 交互最高点
        /// </summary>
        public float MaxInteractionHeight => m_MaxInteractionHeight + Position.y;

        /// <summary>
        /// 无人机高度
        /// </summary>
        protected float DroneHeight => m_Drone.position.y;

        /// <summary>
        /// 地块触发时是否可交互
        /// </summary>
        public virtual bool Interactive => true;

        /// <summary>
        /// 方块是否完成交互
        /// </summary>
        public bool InteractComplete => m_InteractComplete;

        /// <summary>
        /// 缓存Transform
        /// </summary>
        public Transform CachedTransform
        {
            get
            {
                // Falls back to the component's own transform when the serialized reference is
                // unset; Unity's implicit bool check also treats a destroyed Transform as unset.
                if (!m_CachedTransform)
                {
                    m_CachedTransform = transform;
                }
                
                return m_CachedTransform;
            }
        }

        /// <summary>
        /// 方块位置
        /// </summary>
        public Vector3 Position => CachedTransform.position;

        /// <summary>
        /// 方块旋转
        /// </summary>
        public Quaternion Rotation => CachedTransform.rotation;

        /// <summary>
        /// 方块本地缩放
        /// </summary>
        public Vector3 LocalScale => CachedTransform.localScale;

        /// <summary>
        /// 初始化方块
        /// </summary>
        /// <param name="drone">无人机</param>
        public virtual void Initialize(Transform drone)
        {
            // The original position, rotation and scale are captured here, before anything moves
            // the block, and become the state ResetBlockProperties returns to.
            // InitializeProperties runs last, so overrides see the drone and cached transform
            // already set.
            m_Drone = drone;

            m_CachedTransform = transform;

            m_OriginPosition = Position;
            
            m_OriginRotation = Rotation;
            
            m_OriginLocalScale = LocalScale;

            InitializeProperties();
        }

        /// <summary>
        /// 更新方块
        /// </summary>
        /// <param name="elapseSeconds">逻辑经过时间</param>
        /// <param name="realElapseSeconds">真实经过时间</param>
        public virtual void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
        }

        /// <summary>
        /// 关闭方块
        /// </summary>
        public virtual void Shutdown()
        {
            // Shutdown only restores the initial pose and clears the completion flag, through
            // ResetBlockProperties.
            ResetBlockProperties();
        }

        /// <summary>
        /// 初始化方块属性
        /// </summary>
        protected virtual void InitializeProperties()
        {
            m_InteractComplete = false;
        }

        /// <summary>
        /// 重置方块属性
        /// </summary>
        public virtual void ResetBlockProperties()
        {
            // Uses m_CachedTransform directly rather than through CachedTransform, so it relies on
            // Initialize or the serialized reference having set it. Before Initialize the origin
            // fields hold zero position, identity rotation and unit scale.
            m_InteractComplete = false;
            
            m_CachedTransform.SetPositionAndRotation(m_OriginPosition, m_OriginRotation);
            
            m_CachedTransform.localScale = m_OriginLocalScale;
        }

        /// <summary>
        /// 更新无人机当前交互方块的交互状态
        /// </summary>
        public virtual void UpdateInteractionPerformance(Direction direction, ref bool keepMoving)
        {
            // The base rule forces keepMoving to false. Subclasses that return before calling it
            // leave the caller's value unchanged.
            keepMoving = false;
        }

        /// <summary>
        /// 发布无人机交互[进入完成状态]消息
        /// </summary>
        protected void FireInteractiveCompleteEventArgs(bool gameOver = false, bool landOnApronPoint = false)
        {
            // Creates the event args and fires them with this block as sender; gameOver and
            // landOnApronPoint pass through unchanged.
            var args = InteractiveCompleteEventArgs.Create(gameOver, landOnApronPoint);

            GameEntry.Event.Fire(this, args);
        }

        /// <summary>
        /// 发布更新无人机收集物体数量[进入完成状态]消息
        /// </summary>
        protected void FireUpdateCollectItemsEventArgs(int diamondNumber, int backpackNumber, int saplingNumber = 0, int treeletNumber = 0, int bigTreeNumber = 0, int florescenceNumber = 0, int fruiterNumber = 0, int fruitBasketNumber = 0, int photoNumber = 0, int electromagneticNumber = 0)
        {
            // Counts are forwarded in the same order to UpdateCollectItemsEventArgs.Create; only
            // the first two are required, and the rest default to 0.
            var args = UpdateCollectItemsEventArgs.Create(diamondNumber, backpackNumber,saplingNumber, treeletNumber, bigTreeNumber, florescenceNumber, fruiterNumber, fruitBasketNumber,photoNumber,electromagneticNumber);

            GameEntry.Event.Fire(this, args);
        }
        
        /// <summary>
        /// 设置Tween时间缩放
        /// </summary>
        protected void DoTimeScale(Tween tween, float gameSpeed = 1f)
        {
            // A null tween is ignored; otherwise DOTimeScale with duration 0 sets the tween's
            // timeScale to gameSpeed at once, so 2 makes it play twice as fast.
            if (tween != null)
            {
                tween.DOTimeScale(gameSpeed, 0f);
            }
        }

        /// <summary>
        /// 无人机是否位于方块交互距离内
        /// </summary>
        /// <param name="position">目标点坐标</param>
        /// <param name="minDistance">最小距离</param>
        /// <param name="ignoreY">忽略距离计算时y轴的距离</param>
        protected bool InInteractiveDistance(Vector3 position, float minDistance = 0.02f,
            bool ignoreY = true)
        {
            // The positions are copied into locals, so zeroing y when ignoreY is set compares only
            // horizontal distance. Example: drone at (1, 3, 1), target (1.01, 0, 1): with ignoreY
            // the distance is 0.01, within the 0.02 default; without it about 3, so false.
            var from = Drone.position;
            var to = position;

            if (ignoreY)
            {
                from.y = to.y = 0f;
            }

            return Vector3.Distance(from, to) <= minDistance;
        }
        
        /// <summary>
        /// 无人机是否朝向方块
        /// </summary>
        /// <param name="blockTransform"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        protected bool Facing(Transform blockTransform,Direction direction)
        {
            var forward = LevelGameUtility.GetDirection(Drone,direction);
            // Two casts, both ignoring triggers and every layer except UI and TargetableObject:
            // one 0.5 units forward from the drone, and one 500 units straight down from a point
            // 0.5 units ahead, dropped 0.15 while a fruit basket is grabbed and raised 0.05
            // otherwise. The non-short-circuit | runs both casts, so both hit infos are filled.
            if (LevelGameUtility.GetRaycastHit(Drone.position, forward, out var hitInfoSide, 0.5f, ~(1 << GameMain.Constant.Layer.UILayerId | 1 << GameMain.Constant.Layer.TargetableObjectLayerId),QueryTriggerInteraction.Ignore)
                | LevelGameUtility.GetRaycastHit((LevelGameUtility.GrabbingFruitBasket ? Drone.position + (Vector3.down*.15f) : Drone.position + (Vector3.up*.05f)) + (forward*.5f), Vector3.down,out var hitInfo, 500f, ~(1 << GameMain.Constant.Layer.UILayerId | 1 << GameMain.Constant.Layer.TargetableObjectLayerId),QueryTriggerInteraction.Ignore))
            {
                // Blocks are matched by comparing Transform hash codes; a missing hit gets code 0.
                var hashCode = blockTransform.GetHashCode();
                var hitCode = hitInfoSide.transform ? hitInfoSide.transform.GetHashCode() : 0;
                var hitCode1 = hitInfo.transform ? hitInfo.transform.GetHashCode() : 0;
                var equalSide = hashCode == hitCode;
                var equal = hashCode == hitCode1;
                // A forward hit takes precedence: with something directly ahead, the result is
                // whether that is this block, even if the downward cast hit it. Only with nothing
                // ahead does the downward hit decide.
                if (!hitInfoSide.transform)
                {
                    if (!hitInfo.transform)
                    {
                        return false;
                    }
                    return equal;
                }
                return equalSide;
            }
            
            // Reached when neither cast hits; logs with a millisecond timestamp and reports not
            // facing.
            Debug.LogFormat($"无人机向前和向前下方进行射线检测, 检测结果为空值!{DateTime.Now:HH:mm:ss:fff}");
            return false;
        }

        /// <summary>
        /// 数组随机
        /// </summary>
        /// <param name="array"></param>
        /// <typeparam name="T"></typeparam>
        protected void RandomArray<T>(T[] array)
        {
            // Swaps each index with a random index anywhere in the array, possibly itself. The int
            // overload of Random.Range excludes its upper bound, so rand stays within 0..length-1.
            // An empty array is left as is.
            int length = array.Length;
                    
            for (int i = 0; i < length; i++)
            {
                var t = array[i];

                var rand = UnityEngine.Random.Range(0, length);

                array[i] = array[rand];
                        
                array[rand] = t;
            }
        }

        #region 关卡编辑器

        /// <summary>
        /// 方块中文目录名
        /// </summary>
        [Space(5f)]
        [SerializeField]
        private string m_ChineseFolderName;
        
        /// <summary>
        /// 方块中文目录名
        /// </summary>
        public string ChineseFolderName => m_ChineseFolderName;

        /// <summary>
        /// 创建方块
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="position"></param>
        /// <param name="blockType"></param>
        /// <param name="flyable">是否可穿越</param>
        /// <param name="minInteractionHeight">允许无人机交互最小高度(厘米单位)</param>
        /// <param name="maxInteractionHeight">允许无人机交互最大高度(厘米单位)</param>
        /// <param name="chineseFolderName">目录名</param>
        public void OnEditorCreateBlock(Transform parent, Vector3 position, BlockType blockType, bool flyable,
            float minInteractionHeight, float maxInteractionHeight, string chineseFolderName = null)
        {
            // 设置父物体
            transform.SetParent(parent);

            // 设置位置
            transform.position = position;

            // Sets the type and the flyable flag that runtime code reads through BlockType and
            // Flyable.
            m_BlockType = blockType;

            m_Flyable = flyable;

            // Heights arrive in centimetres and are stored in metres, so 150 becomes 1.5.
            // MinInteractionHeight and MaxInteractionHeight then add the block's world y, so a
            // block at y = 2 with 1.5 stored reports 3.5.
            m_MinInteractionHeight = minInteractionHeight / 100f;
            
            m_MaxInteractionHeight = maxInteractionHeight / 100f;

            m_ChineseFolderName = chineseFolderName;
        }

        /// <summary>
        /// 初始化方块
        /// </summary>
        /// <param name="blockType"></param>
        /// <param name="flyable">是否可穿越</param>
        /// <param name="minInteractionHeight">允许无人机交互最小高度(厘米单位)</param>
        /// <param name="maxInteractionHeight">允许无人机交互最大高度(厘米单位)</param>
        public void OnEditorInitializeBlock(BlockType blockType, bool flyable,
            float minInteractionHeight, float maxInteractionHeight)
        {
            // Same field setup as OnEditorCreateBlock, without reparenting, moving or changing the
            // folder name.
            m_BlockType = blockType;

            m_Flyable = flyable;

            m_MinInteractionHeight = minInteractionHeight / 100f;
            
            m_MaxInteractionHeight = maxInteractionHeight / 100f;
        }

        #endregion
    }
}
