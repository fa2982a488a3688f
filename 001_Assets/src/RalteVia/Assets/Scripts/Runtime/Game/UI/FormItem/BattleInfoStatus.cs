/*
 * Battle feed states: None is 0, then Red and Blue alternate, so Red values are odd and each Blue
 * is one higher.
 */
namespace GameMain
{
    /// <summary>
    /// 对战信息状态
    /// </summary>
    public enum BattleInfoStatus : byte
    {
        None = 0,
        RedKilled,
        BlueKilled,
        RedInvincible,
        BlueInvincible,
        RedKilllingSpree,
        BlueKilllingSpree,
        RedUnstoppable,
        BlueUnstoppable,
        RedGodlike,
        BlueGodlike,
        RedLegendary,
        BlueLegendary,
    }
}
