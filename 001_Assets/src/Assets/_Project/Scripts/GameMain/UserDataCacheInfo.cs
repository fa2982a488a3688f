/*
 * Plain value structs holding a user's cached results: per-difficulty scores, pass flags and
 * ranks, three round scores for each of two games, and three rank strings. Each Initialize method
 * sets every field on the instance it is called on and returns a copy. The usual form assigns the
 * result, as in var info = new UserScoreInfo().Initialize(...). Because these are structs, the
 * returned copy and the original change independently afterwards.
 */
namespace GameMain
{
    /// <summary>
    /// Scores are kept as strings with no parsing or validation here, while ranks are ints that
    /// default to 0.
    /// </summary>
    public struct UserScoreInfo
    {
        /// <summary>
        /// Easy关卡记录
        /// </summary>
        public string lastFinal_Score_easy { get; set; }

        /// <summary>
        /// Hard关卡记录
        /// </summary>
        public string lastFinal_Score_hard { get; set; }

        /// <summary>
        /// Hardest关卡记录
        /// </summary>
        public string lastFinal_Score_hardest { get; set; }

        /// <summary>
        /// Easy 已通关
        /// </summary>
        public bool PassLevel_easy { get; set; }

        /// <summary>
        /// Hard 已通过
        /// </summary>
        public bool PassLevel_hard { get; set; }

        /// <summary>
        /// Hardest 已通过
        /// </summary>
        public bool PassLevel_hardest { get; set; }

        /// <summary>
        /// Easy 排名
        /// </summary>
        public int rank_easy { get; set; }

        /// <summary>
        /// Hard 排名
        /// </summary>
        public int rank_hard { get; set; }

        /// <summary>
        /// Hardest 排名
        /// </summary>
        public int rank_hardest { get; set; }


        /// <summary>
        /// The three rank parameters are optional and default to 0, so callers that only have
        /// scores and pass flags can leave them out.
        /// </summary>
        public UserScoreInfo Initialize(string m_lastFinal_Score_easy, string m_lastFinal_Score_hard, string m_lastFinal_Score_hardest,
            bool m_PassLevel_easy, bool m_PassLevel_hard, bool m_PassLevel_hardest,
            int m_rank_easy = 0, int m_rank_hard = 0, int m_rank_hardest = 0)
        {
            lastFinal_Score_easy = m_lastFinal_Score_easy;
            lastFinal_Score_hard = m_lastFinal_Score_hard;
            lastFinal_Score_hardest = m_lastFinal_Score_hardest;
            PassLevel_easy = m_PassLevel_easy;
            PassLevel_hard = m_PassLevel_hard;
            PassLevel_hardest = m_PassLevel_hardest;
            rank_easy = m_rank_easy;
            rank_hard = m_rank_hard;
            rank_hardest = m_rank_hardest;
            return this;
        }
    }

    /// <summary>
    /// Three round scores for the first game; the fields are public, so they can be set directly
    /// without Initialize.
    /// </summary>
    public struct UserARBalloonScoreInfo
    {
        /// <summary>
        /// 第一局游戏1得分
        /// </summary>
        public int score1_1;

        /// <summary>
        /// 第二局游戏1得分
        /// </summary>
        public int score1_2;

        /// <summary>
        /// 第三局游戏1得分
        /// </summary>
        public int score1_3;


        public UserARBalloonScoreInfo Initialize(int m_score1_1, int m_score1_2, int m_score1_3)
        {
            score1_1 = m_score1_1;
            score1_2 = m_score1_2;
            score1_3 = m_score1_3;
            return this;
        }
    }

    /// <summary>
    /// Same layout as UserARBalloonScoreInfo, for the second game.
    /// </summary>
    public struct UserARVodingScoreInfo
    {
        /// <summary>
        /// 第一局游戏2得分
        /// </summary>
        public int score2_1;

        /// <summary>
        /// 第二局游戏2得分
        /// </summary>
        public int score2_2;

        /// <summary>
        /// 第三局游戏2得分
        /// </summary>
        public int score2_3;


        public UserARVodingScoreInfo Initialize(int m_score2_1, int m_score2_2, int m_score2_3)
        {
            score2_1 = m_score2_1;
            score2_2 = m_score2_2;
            score2_3 = m_score2_3;
            return this;
        }
    }

    /// <summary>
    /// 得分 排名信息，，  带空格字符串
    /// </summary>
    public struct UserScoreRankInfo
    {
        /// <summary>
        /// Stored exactly as given; nothing in this struct formats or trims them.
        /// </summary>
        public string rank1;
        public string rank2;
        public string rank3;

        /// <summary>
        /// Sets all three rank strings and returns a copy, as the other structs' initializers do.
        /// </summary>
        public UserScoreRankInfo Initalize(string m_rank1, string m_rank2, string m_rank3)
        {
            rank1 = m_rank1;
            rank2 = m_rank2;
            rank3 = m_rank3;
            return this;
        }
    }
}
