/*
 * Serializable records of a user's chapter progress. ChapterStars carries a chapter's state, its
 * star counts, two ulong timestamps and a list of LevelStars. Each LevelStars holds one level's
 * stars, collected item counts, block JSON text and a success byte.
 */
using System;
using System.Collections.Generic;

namespace GameMain
{
    /// <summary>
    /// 用户章节通过信息
    /// </summary>
    [Serializable]
    public struct ChapterStars
    {
        public int chapterId;
        public string chapterName;
        public int chapterState;
        public int chapterFullNumber;
        public int chapterStarNumber;
        public ulong updateTime;
        public ulong modifiedTime;
        /// <summary>
        /// Null in a default-constructed ChapterStars, so check it before iterating.
        /// </summary>
        public List<LevelStars> levelStarList;
    }

    /// <summary>
    /// 用户关卡通过信息
    /// </summary>
    [Serializable]
    public struct LevelStars
    {
        public int levelId;
        public string levelAssetName;
        public int levelStarNumber;
        public string hiddingBlocksId;
        public int minBlocks;
        public int diamondsNumber;
        public int backpacksNumber;
        public int saplingNumber;
        public int treeletNumber;
        public int bigTreeNumber;
        public int floreScenceNumber;
        public int fruitersNumber;
        public int fruitBasketNumber;
        public int photoNumber;
        public int electroGunNumber;
        public string blockJsonData;
        public byte success;
        public ulong updateTime;
        public ulong modifiedTime;
    }
}
