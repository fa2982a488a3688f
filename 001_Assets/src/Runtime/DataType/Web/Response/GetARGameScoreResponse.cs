using System;

namespace GameMain
{
    [Web(10070)]
    public class GetARGameScoreResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10070;
        public override int Id => EventId;

        public UserARScore data;

        /// <summary>
        /// Fifteen scores, five levels with three attempts each, named score{level}_{attempt}. For
        /// example, score3_2 is level three, second attempt.
        /// </summary>
        [Serializable]
        public struct UserARScore
        {
            /// <summary>/// 用户唯一识别码/// </summary>
            public string registrantId;
            /// <summary>/// 第一关第一次成绩/// </summary>
            public int score1_1;
            /// <summary>/// 第一关第二次成绩/// </summary>
            public int score1_2;
            /// <summary>/// 第一关第三次成绩/// </summary>
            public int score1_3;
            /// <summary>/// 第二关第一次成绩/// </summary>
            public int score2_1;
            /// <summary>/// 第二关第二次成绩/// </summary>
            public int score2_2;
            /// <summary>/// 第二关第三次成绩/// </summary>
            public int score2_3;
            /// <summary>/// 第三关第一次成绩/// </summary>
            public int score3_1;
            /// <summary>/// 第三关第二次成绩/// </summary>
            public int score3_2;
            /// <summary>/// 第三关第三次成绩/// </summary>
            public int score3_3;
            /// <summary>/// 第四关第一次成绩/// </summary>
            public int score4_1;
            /// <summary>第四关第二次成绩/// </summary>
            public int score4_2;
            /// <summary>第四关第三次成绩/// </summary>
            public int score4_3;
            /// <summary>第五关第一次成绩/// </summary>
            public int score5_1;
            /// <summary>第五关第二次成绩/// </summary>
            public int score5_2;
            /// <summary>第五关第三次成绩/// </summary>
            public int score5_3;
        }

        public override void Clear()
        {
            base.Clear();
            // Resetting to default zeroes all fifteen scores and sets registrantId to null.
            data = default;
        }
    }
}
