/*
 * Owns the level's interactive blocks. Initialize places the drone on the born block and gathers
 * the child Block components, leaving out LandBlock, RiverBlock and GrassBlock types. It then
 * initializes each kept block against the drone, builds a group-id table and zeroes the shared
 * LevelGameUtility counters. OnUpdate, ResetBlocksProperties and Shutdown all loop over the same
 * array, so they depend on Initialize having filled it and set BlockCount. The OnEditor methods
 * support level editing: they re-collect and rename child blocks, rebuild the group table, return
 * a group's start, center and end points, and classify fruit-tree blocks by raycasting to their
 * neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelProgramming
{
    public class BlockManager : MonoBehaviour
    {
        /// <summary>
        /// Serialized, but Initialize and the editor refresh overwrite it from the child hierarchy;
        /// every loop over it in this class is bounded by BlockCount, not by its Length.
        /// </summary>
        [SerializeField] private Block[] m_Blocks = null;

        /// <summary>
        /// Maps a nonzero group id to that group's members, holding at most one BlockGroup per
        /// InteractionType; InitBlockGroupDict fills it.
        /// </summary>
        private readonly Dictionary<int, List<BlockGroup>> m_BlockGroupDict =
            new Dictionary<int, List<BlockGroup>>();

        /// <summary>
        /// Set by OnEditorUpdateBlocks to the first BornBlock child while the field is still empty;
        /// Initialize reads it to place the drone, so it must be assigned before Initialize runs.
        /// </summary>
        [SerializeField] private BornBlock m_BornBlock = null;
        /// <summary>
        /// Filled in the same way, from the first CenterBlock child found while the field is still
        /// empty.
        /// </summary>
        [SerializeField] private CenterBlock m_CenterBlock = null;

        public Block[] Blocks
        {
            get => m_Blocks;
        }

        public int BlockCount { get; private set; }

        public BornBlock BornBlock => m_BornBlock;

        public CenterBlock CenterBlock => m_CenterBlock;

        public Dictionary<int, List<BlockGroup>> BlockGroupDict => m_BlockGroupDict;


        public void Initialize(Transform drone)
        {
            drone.SetPositionAndRotation(BornBlock.Position, BornBlock.Rotation);

            var blocks = GetComponentsInChildren<Block>();

            var blockList = new List<Block>();

            for (var i = 0; i < blocks.Length; i++)
            {
                var block = blocks[i];
                // The is checks also match subclasses, so GrassTransitionBlock and GrassTurfBlock
                // are excluded too. Excluded blocks get no Initialize, OnUpdate, reset or shutdown
                // calls from this manager.
                if (block is LandBlock || block is RiverBlock || block is GrassBlock)
                {
                    continue;
                }

                blockList.Add(block);
            }

            m_Blocks = blockList.ToArray();

            BlockCount = m_Blocks != null ? m_Blocks.Length : 0;
            for (var i = 0; i < BlockCount; i++)
            {
                m_Blocks[i].Initialize(drone);
            }

            // Cleared before the rebuild so that ids from an earlier level or editor pass do not
            // linger.
            m_BlockGroupDict.Clear();
            InitBlockGroupDict();

            // The shared counters are zeroed after the blocks initialize, which overrides whatever
            // a block's Initialize left in them; ManureBlock zeroes its counter there as well.
            LevelGameUtility.GrabbingFruitBasket = false;
            LevelGameUtility.CurrentDropNumbers = 0;
            LevelGameUtility.CurrentManureNumbers = 0;
        }

        /// <summary>
        /// Forwards the frame tick to each kept block in hierarchy order.
        /// </summary>
        public void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            for (var i = 0; i < BlockCount; i++)
            {
                m_Blocks[i].OnUpdate(elapseSeconds, realElapseSeconds);
            }
        }

        /// <summary>
        /// Blocks shut down before the array is dropped. BlockCount keeps its old value, so
        /// Initialize must run again before OnUpdate or ResetBlocksProperties is called.
        /// </summary>
        public void Shutdown()
        {
            for (var i = 0; i < BlockCount; i++)
            {
                m_Blocks[i].Shutdown();
            }

            m_BlockGroupDict.Clear();

            m_Blocks = null;
        }

        /// <summary>
        /// 重置块属性
        /// </summary>
        public void ResetBlocksProperties()
        {
            // Zeroes the same counters Initialize does before resetting the blocks, but leaves
            // GrabbingFruitBasket unchanged.
            LevelGameUtility.CurrentDropNumbers = 0;
            LevelGameUtility.CurrentManureNumbers = 0;
            for (var i = 0; i < BlockCount; i++)
            {
                m_Blocks[i].ResetBlockProperties();
            }
        }

        /// <summary>
        /// Walks the blocks in array order and files each BlockGroup under its GroupId, so for a
        /// given GroupId and InteractionType the first block seen wins. Example: two StartPoint
        /// blocks in group 3 followed by an EndPoint leave group 3 holding the first StartPoint and
        /// the EndPoint.
        /// </summary>
        private void InitBlockGroupDict()
        {
            for (var i = 0; i < BlockCount; i++)
            {
                var block = m_Blocks[i];
                if (!(block is BlockGroup blockGroup))
                {
                    continue;
                }

                // Id 0 is never entered in the table, so point queries for group 0 return false.
                if (blockGroup.GroupId == 0)
                {
                    continue;
                }

                var groupId = blockGroup.GroupId;
                List<BlockGroup> blockLists;
                if (m_BlockGroupDict.ContainsKey(groupId))
                {
                    // Drops null entries and collapses duplicates before the membership check; the
                    // cleaned list then replaces the stored one.
                    blockLists = m_BlockGroupDict[groupId].FindAll(b => b != null);
                    UpdateBlockGroupList(blockLists);
                    var hasBlock = blockLists.Exists(b => b.GroupId == blockGroup.GroupId &&
                                                          b.InteractionType == blockGroup.InteractionType);
                    // The block is added only when neither it nor another block with the same
                    // InteractionType is already in the group.
                    if (!blockLists.Contains(blockGroup) && !hasBlock)
                    {
                        blockLists.Add(blockGroup);
                    }

                    m_BlockGroupDict[groupId] = blockLists;
                }
                else
                {
                    blockLists = new List<BlockGroup>() { blockGroup };
                    m_BlockGroupDict.Add(groupId, blockLists);
                }
            }
        }

        /// <summary>
        /// Removes in place every later entry that shares GroupId and InteractionType with an
        /// earlier one, keeping the first. Scanning j downward means a removal never shifts an
        /// entry that has not been checked yet. Example: [Start, End, Start] becomes [Start, End].
        /// </summary>
        private void UpdateBlockGroupList(List<BlockGroup> blockLists)
        {
            for (var i = 0; i < blockLists.Count; i++)
            {
                var blockInfo = blockLists[i];
                for (var j = blockLists.Count - 1; j > i; j--)
                {
                    var b = blockLists[j];
                    if (b.GroupId == blockInfo.GroupId && b.InteractionType == blockInfo.InteractionType)
                    {
                        blockLists.RemoveAt(j);
                    }
                }
            }
        }


        /// <summary>
        /// 编辑器刷新管理器
        /// </summary>
        public void OnEditorUpdateBlockManager()
        {
            // Blocks are re-collected before the rebuild because InitBlockGroupDict reads m_Blocks
            // and BlockCount.
            OnEditorUpdateBlocks();

            m_BlockGroupDict.Clear();
            InitBlockGroupDict();
        }

        /// <summary>
        /// 编辑器关卡刷新，统一管理三个
        /// </summary>
        private void OnEditorUpdateBlocks()
        {
            // Unlike Initialize, this keeps land, river and grass blocks in the array.
            m_Blocks = GetComponentsInChildren<Block>();

            // When the child count equals the stored BlockCount, the new array is kept, but the
            // BlockCount update, the born and center lookup and the renaming are all skipped.
            if (m_Blocks == null || m_Blocks.Length == BlockCount)
            {
                return;
            }


            BlockCount = m_Blocks.Length;
            for (var i = 0; i < BlockCount; i++)
            {

                // Unity's bool conversion also treats a destroyed object as empty, so such a slot
                // is refilled.
                if (!m_BornBlock && m_Blocks[i] is BornBlock)
                {
                    m_BornBlock = m_Blocks[i] as BornBlock;
                }

                if (!m_CenterBlock && m_Blocks[i] is CenterBlock)
                {
                    m_CenterBlock = m_Blocks[i] as CenterBlock;
                }


                // Each name gets a suffix of 10000 plus the array index, and an existing suffix is
                // cut at the first '@' and replaced. Example: "Tree" at index 5 becomes
                // "Tree@Block10005", and so does "Tree@Block10002" after it moves to index 5.
                if (m_Blocks[i].name.Contains("@Block"))
                {
                    var blockNames = m_Blocks[i].name.Split('@');
                    m_Blocks[i].name = $"{blockNames[0]}@Block{10000 + i}";
                    continue;
                }

                m_Blocks[i].name = $"{m_Blocks[i].name}@Block{10000 + i}";
            }
        }

        /// <summary>
        /// 获取另外两个组件（中点，终点）
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="startBlock"></param>
        /// <param name="centerBlock"></param>
        /// <param name="endBlock"></param>
        /// <param name="blockGroupType"></param>
        /// <returns></returns>
        public bool OnEditorGetOtherBlockGroupPoint(int groupId, out BlockGroup startBlock, out BlockGroup centerBlock,
            out BlockGroup endBlock,
            BlockGroupType blockGroupType = BlockGroupType.TwoGroups)
        {
            List<BlockGroup> blockLists = null;
            endBlock = null;
            // Every out parameter must be set on all paths, so all three start as null and stay
            // null whenever the method returns false.
            startBlock = centerBlock = endBlock;
            if (!m_BlockGroupDict.ContainsKey(groupId))
            {
                return false;
            }

            blockLists = m_BlockGroupDict[groupId];

            // Returns false when the group has fewer than two members, or fewer than three when
            // ThreeGroups is requested. Any other group returns true even if a role is missing.
            // Example: a group with only a StartPoint and an EndPoint returns true with
            // centerBlock null.
            if (blockLists.Count < 2 ||
                (blockGroupType == BlockGroupType.ThreeGroups && blockLists.Count <= 2))
            {
                return false;
            }

            // Each member is placed in the out slot for its InteractionType; as InitBlockGroupDict
            // builds the table, each group holds one block per type.
            for (var i = 0; i < blockLists.Count; i++)
            {
                if (blockLists[i].InteractionType == InteractionType.StartPoint)
                {
                    startBlock = blockLists[i];
                }

                if (blockLists[i].InteractionType == InteractionType.CenterPoint)
                {
                    centerBlock = blockLists[i];
                }

                if (blockLists[i].InteractionType == InteractionType.EndPoint)
                {
                    endBlock = blockLists[i];
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the same existence and size checks as the overload above, but does not return the
        /// start point.
        /// </summary>
        public bool OnEditorGetOtherBlockGroupPoint(int groupId, out BlockGroup centerBlock,
            out BlockGroup endBlock,
            BlockGroupType blockGroupType = BlockGroupType.TwoGroups)
        {
            List<BlockGroup> blockLists = null;
            centerBlock = endBlock = null;
            if (!m_BlockGroupDict.ContainsKey(groupId))
            {
                return false;
            }

            blockLists = m_BlockGroupDict[groupId];

            if (blockLists.Count < 2 ||
                (blockGroupType == BlockGroupType.ThreeGroups && blockLists.Count <= 2))
            {
                return false;
            }

            for (var i = 0; i < blockLists.Count; i++)
            {
                if (blockLists[i].InteractionType == InteractionType.CenterPoint)
                {
                    centerBlock = blockLists[i];
                }

                if (blockLists[i].InteractionType == InteractionType.EndPoint)
                {
                    endBlock = blockLists[i];
                }
            }

            return true;
        }

        #region========FruitTreeBlock=========

        /// <summary>
        /// 获取中心果树块
        /// </summary>
        public void OnEditorGetCenterFruitTreeBlock()
        {
            // Two passes run in order. First each fruit-tree block classifies itself from its
            // neighbours, then plain blocks are linked to nearby center blocks. The second pass
            // reads the InteractionType that the first pass wrote.
            var fruitTreeBlockGroups = OnEditorGetFruitTreeBlockGroupList();
            var fruitTreeBlockLength = fruitTreeBlockGroups.Count;
            for (var i = 0; i < fruitTreeBlockLength; i++)
            {
                OnEditorIsCenterFruitTreeBlock(fruitTreeBlockGroups[i]);
            }

            OnEditorUpdateFruitTreeBlock(fruitTreeBlockGroups);
        }


        /// <summary>
        /// 通过场景中的获取果树列表
        /// </summary>
        /// <returns></returns>
        private List<FruitTreeBlockGroup> OnEditorGetFruitTreeBlockGroupList()
        {
            // Takes FruitTreeBlockGroup entries from the first BlockCount blocks, keeping array
            // order and skipping repeats.
            var fruitTreeBlockGroups = new List<FruitTreeBlockGroup>();
            for (var i = 0; i < BlockCount; i++)
            {
                var fruitTreeBlockGroup = m_Blocks[i] as FruitTreeBlockGroup;
                if (fruitTreeBlockGroup == null)
                {
                    continue;
                }

                if (fruitTreeBlockGroups.Contains(fruitTreeBlockGroup))
                {
                    continue;
                }

                fruitTreeBlockGroups.Add(fruitTreeBlockGroup);
            }

            return fruitTreeBlockGroups;
        }

        /// <summary>
        /// 刷新所有cellFruitTreeBlock
        /// </summary>
        private void OnEditorUpdateFruitTreeBlock(List<FruitTreeBlockGroup> fruitTreeBlockGroups)
        {
            // Splits the trees into CenterPoint blocks and the rest. Each other block within 0.8
            // units of a center is re-initialized with radius 2, that center and MultiFruitTrees.
            // When several centers are in range, the last one in list order is kept.
            var cellFruitTreeBlocks = new List<FruitTreeBlockGroup>();
            var centerFruitTreeBlocks = new List<FruitTreeBlockGroup>();
            var count = fruitTreeBlockGroups.Count;
            for (var i = 0; i < count; i++)
            {
                if (fruitTreeBlockGroups[i].InteractionType == InteractionType.CenterPoint)
                {
                    if (!centerFruitTreeBlocks.Contains(fruitTreeBlockGroups[i]))
                    {
                        centerFruitTreeBlocks.Add(fruitTreeBlockGroups[i]);
                    }

                    continue;
                }

                if (!cellFruitTreeBlocks.Contains(fruitTreeBlockGroups[i]))
                {
                    cellFruitTreeBlocks.Add(fruitTreeBlockGroups[i]);
                }
            }

            var cellLength = cellFruitTreeBlocks.Count;
            var centerLength = centerFruitTreeBlocks.Count;
            for (var i = 0; i < cellLength; i++)
            {
                for (var j = 0; j < centerLength; j++)
                {
                    var dis = Vector3.Distance(cellFruitTreeBlocks[i].Position, centerFruitTreeBlocks[j].Position);
                    // Example: a block 0.5 units from a center is linked to it, while one 1.0 unit
                    // away is not.
                    if (dis >= 0f && dis <= 0.8f)
                    {
                        cellFruitTreeBlocks[i].OnEditorInitFruitTreeBlockGroup(2, centerFruitTreeBlocks[j],
                            FruitTreeBlockGroupType.MultiFruitTrees);
                    }
                }
            }
        }

        /// <summary>
        /// 核心点的果树ID(传递中心点果树块给周围果树)
        /// </summary>
        /// <param name="fruitTreeBlockGroup"></param>
        private void OnEditorIsCenterFruitTreeBlock(FruitTreeBlockGroup fruitTreeBlockGroup)
        {
            // Probes the four horizontal directions for an adjoining fruit tree. Four hits give
            // MultiFruitTrees, radius 2, and the block as its own center, which makes it
            // CenterPoint. No hits give SingleFruitTree, radius 1, and again its own center, so
            // also CenterPoint. A mix gives MultiFruitTrees, radius 2, no center and the Default
            // role.
            Vector3[] directions = new[]
            {
                Vector3.forward, Vector3.back, Vector3.left, Vector3.right
            };

            bool[] hasNearestCenterFruitTreeBlock = new bool[4];

            for (var i = 0; i < 4; i++)
            {
                var hasCenterBlock = OnEditorHasNearestFruitTreeBlock(fruitTreeBlockGroup, directions[i]);
                hasNearestCenterFruitTreeBlock[i] = hasCenterBlock;
            }

            // True when all four results agree, whether all hits or all misses.
            var isCenter = hasNearestCenterFruitTreeBlock[0] == hasNearestCenterFruitTreeBlock[1] &&
                           hasNearestCenterFruitTreeBlock[1] == hasNearestCenterFruitTreeBlock[2] &&
                           hasNearestCenterFruitTreeBlock[2] == hasNearestCenterFruitTreeBlock[3];

            // With mixed results at least one is false, so this yields MultiFruitTrees in every
            // case except all misses.
            var fruitTreeBlockGroupType =
                ((isCenter && hasNearestCenterFruitTreeBlock[0]) || (!isCenter &&
                    (!hasNearestCenterFruitTreeBlock[0] || !hasNearestCenterFruitTreeBlock[1] ||
                     !hasNearestCenterFruitTreeBlock[2] || !hasNearestCenterFruitTreeBlock[3])))
                    ? FruitTreeBlockGroupType.MultiFruitTrees
                    : FruitTreeBlockGroupType.SingleFruitTree;

           
            var radius = fruitTreeBlockGroupType == FruitTreeBlockGroupType.SingleFruitTree ? 1 : 2;
            fruitTreeBlockGroup.OnEditorInitFruitTreeBlockGroup(radius, isCenter ? fruitTreeBlockGroup : null,
                fruitTreeBlockGroupType);
        }

        /// <summary>
        /// Casts from 0.1 above the block's position along the direction, with a 0.5 limit. The
        /// layer mask covers every layer except the UI and targetable-object layers, and trigger
        /// colliders are ignored.
        /// </summary>
        private bool OnEditorHasNearestFruitTreeBlock(FruitTreeBlockGroup fruitTreeBlockGroup, Vector3 direction)
        {
            Vector3 point = fruitTreeBlockGroup.Position;
            point.y += 0.1f;
            if (!LevelGameUtility.GetRaycastHit(point, direction, out var hit, 0.5f,
                    ~(1 << GameMain.Constant.Layer.UILayerId | 1 << GameMain.Constant.Layer.TargetableObjectLayerId),
                    QueryTriggerInteraction.Ignore))
            {
                return false;
            }

            var cell = hit.transform.GetComponent<FruitTreeBlockGroup>();
            // Unity's bool conversion turns a missing or destroyed component into false, so only a
            // hit on a fruit-tree block counts.
            return cell;
        }

        #endregion
    }
}
