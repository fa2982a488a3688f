/*
 * Serializable chapter and level records: a ChapterInfo holds its LevelInfo entries, and each
 * struct has an Exist check that tells a filled record from a default one.
 */
using System.Collections.Generic;

namespace LevelProgramming {
    [System.Serializable]
    public struct ChapterInfo {
        public int ChapterID;
        public string ChapterName;
        public int ChapterState;
        public int ChapterFullNumber;
        public int ChapterStarNumber;
        public List<LevelInfo> LevelInfoList;
        
        /// <summary>
        /// A chapter counts as missing only when its ID, full number and star number are all zero,
        /// as in a default struct. A name or a level list alone does not make it exist.
        /// </summary>
        public bool Exist() {
            return !(ChapterID == ChapterFullNumber && ChapterFullNumber == ChapterStarNumber && ChapterStarNumber == 0);
        }
    }

    [System.Serializable]
    public struct LevelInfo {
        public int LevelID;
        public string LevelAssetName;
        public int LevelStarNumber;
        public string ActiveBlocksId;
        public int MinBlocks;
        public int DiamondNumber;
        public int BackpackNumber;
        public int SaplingNumber;
        public int TreeletNumber;
        public int BigTreeNumber;
        public int FloreScenceNumber;
        public int FruiterNumber;
        public int FruitBasketNumber;
        public int PhotoNumber;
        public int ElectroGunNumber;
        public string BlockJsonData;
        public bool Success;

        /// <summary>
        /// A level exists when its asset name is non-empty; the IDs and counts are not checked.
        /// </summary>
        public bool Exist() {
            return !string.IsNullOrEmpty(LevelAssetName);
        }
    }
}
