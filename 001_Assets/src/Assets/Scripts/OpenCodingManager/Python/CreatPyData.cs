/*
 * Holds the outcome of a run as a record of an erroring drone number, a ScratchResultStatus and,
 * optionally, a largest drone frame count and a frame string. Three constructors fill
 * progressively more of these. Because the setters are private, the values are fixed once
 * constructed.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameMain
{
    public class ResultCondition
    {
        /// <summary>
        /// Leaves MaxDroneFrame at 0 and MaxFrameNum null, so readers of those two need one of the
        /// longer overloads.
        /// </summary>
        public ResultCondition(string errorDroneNum, ScratchResultStatus scratchResultStatus)
        {
            this.ErrorDroneNumber = errorDroneNum;
            this.ScratchResultStatus = scratchResultStatus;
        }

        public string ErrorDroneNumber { get; private set; }

        public ScratchResultStatus ScratchResultStatus { get; private set; }

        public long MaxDroneFrame { get; private set; }

        public string MaxFrameNum { get; private set; }

        /// <summary>
        /// MaxFrameNum stays null with this overload.
        /// </summary>
        public ResultCondition(string errorDroneNum, ScratchResultStatus scratchResultStatus, long maxDroneFrame)
        {
            this.ErrorDroneNumber = errorDroneNum;
            this.ScratchResultStatus = scratchResultStatus;
            this.MaxDroneFrame = maxDroneFrame;
        }

        public ResultCondition(string errorDroneNum, ScratchResultStatus scratchResultStatus, long maxDroneFrame, string maxFrameNum)
        {
            this.ErrorDroneNumber = errorDroneNum;
            this.ScratchResultStatus = scratchResultStatus;
            this.MaxDroneFrame = maxDroneFrame;
            this.MaxFrameNum = maxFrameNum;
        }
    }
}
