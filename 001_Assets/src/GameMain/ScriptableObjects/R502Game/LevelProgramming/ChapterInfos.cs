/*
 * Serializable wrapper around a ChapterInfo list; a default instance holds a null list.
 */
using System;
using System.Collections.Generic;

namespace LevelProgramming
{
    [Serializable]
    public struct ChapterInfos
    {
        public List<ChapterInfo> ChapterInfoList;
    }
}
