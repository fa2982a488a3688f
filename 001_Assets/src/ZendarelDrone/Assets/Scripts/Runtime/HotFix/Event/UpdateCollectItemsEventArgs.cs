/*
 * Carries updated counts for ten kinds of collectible items. Create takes an instance from
 * ReferencePool and writes all ten counts. Clear zeroes some of them before reuse. The event ID is
 * the type's hash code.
 */
using GameFramework;
using GameFramework.Event;

namespace LevelProgramming {
    /// <summary>
    /// 更新收集类型物品事件。
    /// </summary>
    public class UpdateCollectItemsEventArgs : GameEventArgs {
        /// <summary>
        /// 获取更新收集类型物品事件编号。
        /// </summary>
        public static readonly int EventId = typeof(UpdateCollectItemsEventArgs).GetHashCode();
        public override int Id {
            get { return EventId; }
        }

        public int DiamondNumber {
            get; 
            private set;
        }

        public int BackpackNumber {
            get;
            private set;
        }

        public int SaplingNumber {
            get; 
            private set;
        }
        
        public int TreeletNumber {
            get; 
            private set;
        }

        public int BigTreeNumber {
            get; 
            private set;
        }
        
        public int FloreScenceNumber {
            get; 
            private set;
        }
        
        public int FruiterNumber {
            get; 
            private set;
        }

        public int FruitBasketNumber {
            get; 
            private set;
        }

        public int PhotoNumber {
            get; 
            private set;
        }

        public int ElectromagneticNumber {
            get; 
            private set;
        }

        /// <summary>
        /// 创建更新收集类型物品值事件。
        /// </summary>
        public static UpdateCollectItemsEventArgs Create(int diamondNumber = 0, int backpackNumber = 0,
                                                          int saplingNumber = 0, int treeletNumber = 0,int bigTreeNumber = 0,int florescenceNumber = 0,int fruitersNumber = 0,int fruitBasketNumber = 0,int photoNumber = 0,int electromagneticNumber = 0) {
            // Every count defaults to 0, so a caller can pass only the counts it needs, by name or
            // in order, and the rest are zero. For example, Create(photoNumber: 2) sets
            // PhotoNumber to 2 and all other counts to 0.
            var eventArgs = ReferencePool.Acquire<UpdateCollectItemsEventArgs>();
            eventArgs.BackpackNumber = backpackNumber;
            eventArgs.DiamondNumber = diamondNumber;
            eventArgs.SaplingNumber = saplingNumber;
            eventArgs.TreeletNumber = treeletNumber;
            eventArgs.BigTreeNumber = bigTreeNumber;
            eventArgs.FloreScenceNumber = florescenceNumber;
            eventArgs.FruiterNumber = fruitersNumber;
            eventArgs.FruitBasketNumber = fruitBasketNumber;
            eventArgs.PhotoNumber = photoNumber;
            eventArgs.ElectromagneticNumber = electromagneticNumber;
            return eventArgs;
        }

        /// <summary>
        /// 清理更新收集类型物品事件。
        /// </summary>
        public override void Clear() {
            // Only the diamond, backpack, sapling, fruiter and electromagnetic counts are zeroed
            // here. The other five keep their values until the next Create, which overwrites all
            // ten.
            DiamondNumber = BackpackNumber = SaplingNumber = FruiterNumber = ElectromagneticNumber = 0;
        }
    }
}
