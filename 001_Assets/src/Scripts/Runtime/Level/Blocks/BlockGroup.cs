using DG.Tweening;
using DroneProgramming;
using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// Adds a group id and an interaction type so related blocks can be linked. BlockGroupType
    /// defaults to TwoGroups, and subclasses override it.
    /// </summary>
    public class BlockGroup : Block
    {
        /// <summary>
        /// 方块组(用于区分和关联方块)
        /// </summary>
        [Space(5f)] [SerializeField]
        private int m_GroupId;

        /// <summary>
        /// 无人机交互类型(用于区分同一组交互集合)
        /// </summary>
        [SerializeField]
        private InteractionType m_InteractionType;
        
        /// <summary>
        /// 方块组(用于区分和关联方块)
        /// </summary>
        public int GroupId => m_GroupId;

        /// <summary>
        /// 无人机交互类型(用于区分同一组交互集合)
        /// </summary>
        public InteractionType InteractionType => m_InteractionType;
        
        /// <summary>
        /// 方块组类型
        /// </summary>
        public virtual BlockGroupType BlockGroupType => BlockGroupType.TwoGroups;


        /// <summary>
        /// 更新方块组(交互类型组id)
        /// </summary>
        /// <param name="groupId">方块组Id</param>
        /// <param name="interactionType">交互类型</param>
        /// <param name="clockwise">升起时是否执行顺时针旋转</param>
        public virtual void OnEditorUpdateGroups(int groupId, InteractionType interactionType, bool clockwise = false)
        {
            // 更新方块组Id
            m_GroupId = groupId;
            
            // 更新交互类型
            m_InteractionType = interactionType;
        }

        /// <summary>
        /// 编辑器场景初始化方块组时调用
        /// </summary>
        /// <param name="centerBlock">目标方块</param>
        /// <param name="endBlock">结束方块</param>
        public virtual void OnEditorInitBlockGroup(BlockGroup centerBlock, BlockGroup endBlock)
        {
        }
    }
}
