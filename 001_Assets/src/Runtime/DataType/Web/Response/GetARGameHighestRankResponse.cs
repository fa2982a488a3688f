/*
 * Declares GetARGameHighScoreResponse, packet 10068, whose data is a nested serializable struct of
 * three strings, rank1 to rank3. Clear resets the base fields and returns data to its default,
 * leaving all three strings null.
 */
using System;

namespace GameMain
{
    [Web(10068)]
    public class GetARGameHighScoreResponse : WebResponsePacketBase
    {
        public new static readonly int EventId = 10068;
        public override int Id => EventId;

        public UserARScoreRank data;

        [Serializable]
        public struct UserARScoreRank
        {
            /// <summary>/// 第一名/// </summary>
            public string rank1;
            /// <summary>/// 第二名/// </summary>            
            public string rank2;
            /// <summary>/// 第三名/// </summary>            
            public string rank3;
        }

        public override void Clear()
        {
            base.Clear();
            data = default;
        }
    }
}
