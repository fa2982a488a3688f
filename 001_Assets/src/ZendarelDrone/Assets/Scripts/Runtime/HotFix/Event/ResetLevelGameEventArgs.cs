/*
 * Asks for the level game to reset, optionally loading a given chapter and level. Pooled through
 * ReferencePool, with the ID taken from the type's hash code.
 */
using GameFramework;
using GameFramework.Event;

namespace LevelProgramming {
    public class ResetLevelGameEventArgs : GameEventArgs {
        public static readonly int EventId = typeof(ResetLevelGameEventArgs).GetHashCode();

        public override int Id {
            get { return EventId; }
        }

        public bool LoadNextLevel {
            get;
            private set;
        }

        public int ChapterId {
            get;
            private set;
        }

        public int LevelId {
            get;
            private set;
        }

        public static ResetLevelGameEventArgs Create(bool loadNextLevel, int chapterId, int levelId) {
            var eventArgs = ReferencePool.Acquire<ResetLevelGameEventArgs>();
            eventArgs.LoadNextLevel = loadNextLevel;
            // The chapter and level IDs are kept only when loadNextLevel is true. For example,
            // Create(false, 2, 5) stores 0 and 0, which is the same as a cleared instance.
            eventArgs.ChapterId = loadNextLevel ? chapterId : 0;
            eventArgs.LevelId = loadNextLevel ? levelId : 0;
            return eventArgs;
        }

        public override void Clear() {
            LoadNextLevel = false;
            ChapterId = LevelId = 0;
        }
    }
}
