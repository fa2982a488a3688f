/*
 * Combinable border flags; Left, Right and Down together give 1 + 2 + 4 = 7.
 */
using System;

namespace LevelProgramming
{
    [Flags]
    public enum TriangleBorder : byte
    {
        None = 0,
        LeftBorder = 1,
        RightBorder = 2,
        DownBorder = 4
    }
}
