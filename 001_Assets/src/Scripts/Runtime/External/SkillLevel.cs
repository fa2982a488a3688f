/*
 * Two skill enums; in each, None is 0 and so is the default value, and the other members count up
 * from 1 in order.
 */
namespace GameMain
{
    /// <summary>
    /// 程序技能等级
    /// </summary>
    public enum ProgramSkillLevel
    {
        None = 0,
        BlackIronSkill,
        BronzeSkill,
        SilverSkill,
        GoldenSkill,
        PassiveSkill,
    }

    /// <summary>
    /// 特技技能
    /// </summary>
    public enum SpecialSkillLevel
    {
        None = 0,
        Rocket,
        Shield,
        Shoot,
        Scan,
    }
}
