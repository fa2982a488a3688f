/*
 * Fruit-tree block whose editor data is serialized: interaction role, single or multi type, radius
 * and center transform. OnEditorInitFruitTreeBlockGroup writes this data when the block manager
 * runs its fruit-tree pass.
 */
using UnityEngine;

namespace LevelProgramming
{
    public class FruitTreeBlockGroup : Block
    {
        [SerializeField] private InteractionType m_InteractionType = InteractionType.Default;

        [Space(5f)]
        [SerializeField] private FruitTreeBlockGroupType m_FruitTreeBlockGroupType
            = FruitTreeBlockGroupType.SingleFruitTree;

        
        [SerializeField] private int m_Radius = 1;
        /// <summary>
        /// Holds the center's transform rather than the block itself; null when no center was
        /// given.
        /// </summary>
        [SerializeField] protected Transform m_CenterBlock = null;

        public Transform CenterBlock => m_CenterBlock;

        public int Radius => m_Radius;

        public InteractionType InteractionType => m_InteractionType;

        public FruitTreeBlockGroupType FruitTreeBlockGroupType => m_FruitTreeBlockGroupType;

        /// <summary>
        /// 初始化果树地图
        /// </summary>
        /// <param name="radius">半径</param>
        /// <param name="centerBlock">中心果树地图</param>
        /// <param name="fruitTreeBlockGroupType">果树地图类型</param>
        public virtual void OnEditorInitFruitTreeBlockGroup(int radius, FruitTreeBlockGroup centerBlock,
            FruitTreeBlockGroupType fruitTreeBlockGroupType)
        {
            m_Radius = radius;
            m_CenterBlock = centerBlock == null ? null : centerBlock.CachedTransform;
            // CenterPoint only when the given center is this block itself, compared by transform
            // hash code. Any other call, including one with a null center, sets the role to
            // Default and overwrites any role set in the inspector.
            m_InteractionType = (centerBlock && CachedTransform.GetHashCode() == centerBlock.CachedTransform.GetHashCode())
                ? InteractionType.CenterPoint
                : InteractionType.Default;
            m_FruitTreeBlockGroupType = fruitTreeBlockGroupType;
        }
    }
}
