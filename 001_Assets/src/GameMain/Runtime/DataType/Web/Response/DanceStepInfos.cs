/*
 * Wraps a DanceStepInfo array in the serializable dancestep field.
 */
using System;

namespace GameMain
{
    [Serializable]
    public struct DanceStepInfos
    {
        public DanceStepInfo[] dancestep;
    }
}
