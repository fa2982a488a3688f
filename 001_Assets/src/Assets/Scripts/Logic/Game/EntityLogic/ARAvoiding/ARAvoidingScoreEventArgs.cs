/*
 * Event args for an AR avoiding hit, carrying counts of stars, blood, shields, bombs and
 * obstacles. Create takes an instance from ReferencePool and fills it. Clear sets every count back
 * to 0 so a reused instance starts empty.
 */
using GameFramework;
using GameFramework.Event;

/// <summary>
/// AR避障得分事件（碰到星星、血包、护盾、炸弹或障碍物）
/// </summary>
public class ARAvoidingScoreEventArgs : GameEventArgs
{
    /// <summary>
    /// The type's hash code serves as the id, so it is the same for every instance during a run.
    /// </summary>
    public static readonly int EventId = typeof(ARAvoidingScoreEventArgs).GetHashCode();

    public override int Id
    {
        get { return EventId; }
    }

    public int StarNumber { get; private set; }

    public int BloodNumber { get; private set; }

    public int ShieldNumber { get; private set; }

    public int BombNumber { get; private set; }

    public int Obstacle { get; private set; }

    public static ARAvoidingScoreEventArgs Create(int starNumber, int bloodNumber, int shieldNumber, int bombNumber, int obstacle)
    {
        ARAvoidingScoreEventArgs e = ReferencePool.Acquire<ARAvoidingScoreEventArgs>();
        e.StarNumber = starNumber;
        e.BloodNumber = bloodNumber;
        e.ShieldNumber = shieldNumber;
        e.BombNumber = bombNumber;
        e.Obstacle = obstacle;
        return e;
    }

    public override void Clear()
    {
        StarNumber = 0;
        BloodNumber = 0;
        ShieldNumber = 0;
        BombNumber = 0;
        Obstacle = 0;
    }
}
