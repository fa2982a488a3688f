using UnityEngine;

namespace LevelProgramming
{
    /// <summary>
    /// 可调整高度的方块(继承该类, 当方块值修改时, 对应方块高度将可修改)
    /// </summary>
    public class BlockHeight : Block
    {
        /// <summary>
        /// 方块高度
        /// </summary>
        [Space(5f)] [SerializeField]
        private float m_BlockHeight;

        /// <summary>
        /// 方块高度
        /// </summary>
        public float CustomBlockHeight => m_BlockHeight;

        /// <summary>
        /// 更新方块高度
        /// </summary>
        /// <param name="height"></param>
        public void OnEditorUpdateBlockHeight(float height)
        {
            // Stored exactly as given, without the centimetre-to-unit division used for
            // interaction heights.
            m_BlockHeight = height;
        }
    }
}
