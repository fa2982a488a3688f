/*
 * Coroutine yield instructions, built on Unity's CustomYieldInstruction, that hold a coroutine
 * until a DOTween tween reaches a stage: completion, rewind to the start, kill, a number of
 * completed loops, a position, or its first play. Each instruction stores the tween, and Unity
 * polls keepWaiting every frame, resuming the coroutine once it returns false. Every check begins
 * with t.active, so killing the tween ends any of these waits. The tween passed in must not be
 * null, because each check reads its members.
 */
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenCYInstruction
    {
        public class WaitForCompletion : CustomYieldInstruction
        {
            private readonly Tween t;

            public override bool keepWaiting
            {
                get
                {
                    return t.active && !t.IsComplete();
                }
            }

            public WaitForCompletion(Tween tween)
            {
                t = tween;
            }
        }

        public class WaitForRewind : CustomYieldInstruction
        {
            private readonly Tween t;

            public override bool keepWaiting
            {
                get
                {
                    // Waits until the tween has played once and position times (CompletedLoops +
                    // 1) reaches 0. For example, position 0.4 with one completed loop gives 0.8,
                    // which still waits.
                    return t.active && (!t.playedOnce || t.position * (t.CompletedLoops() + 1) > 0f);
                }
            }

            public WaitForRewind(Tween tween)
            {
                t = tween;
            }
        }

        public class WaitForKill : CustomYieldInstruction
        {
            private readonly Tween t;

            public override bool keepWaiting
            {
                get
                {
                    return t.active;
                }
            }

            public WaitForKill(Tween tween)
            {
                t = tween;
            }
        }

        public class WaitForElapsedLoops : CustomYieldInstruction
        {
            private readonly Tween t;
            private readonly int elapsedLoops;

            public override bool keepWaiting
            {
                get
                {
                    return t.active && t.CompletedLoops() < elapsedLoops;
                }
            }

            public WaitForElapsedLoops(Tween tween, int elapsedLoops)
            {
                t = tween;
                this.elapsedLoops = elapsedLoops;
            }
        }

        public class WaitForPosition : CustomYieldInstruction
        {
            private readonly Tween t;
            private readonly float position;

            public override bool keepWaiting
            {
                get
                {
                    // Compares position times (CompletedLoops + 1) with the target. With a target
                    // of 3, position 1.5 and no completed loop give 1.5, which keeps waiting;
                    // after one loop, 1.5 × 2 = 3 ends the wait.
                    return t.active && t.position * (t.CompletedLoops() + 1) < position;
                }
            }

            public WaitForPosition(Tween tween, float position)
            {
                t = tween;
                this.position = position;
            }
        }

        public class WaitForStart : CustomYieldInstruction
        {
            private readonly Tween t;

            public override bool keepWaiting
            {
                get
                {
                    return t.active && !t.playedOnce;
                }
            }

            public WaitForStart(Tween tween)
            {
                t = tween;
            }
        }
    }
}
