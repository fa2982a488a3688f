/*
 * Tip display kinds; None is 0, so an unset field reads as None.
 */
namespace LevelProgramming
{
    public enum TipsType
    {
        None = 0,
        WordTips = 1,
        BlackBackgroundTips = 2,
        WarningTips = 3,
        SpritesTips = 4
    }
}
