/*
 * Creation data for a balloon; Create leaves Speed at 0, so a balloon does not rise until the
 * caller sets it.
 */
namespace GameMain
{
    /// <summary>
    /// 气球实体数据
    /// </summary>
    public class BalloonData : EntityData
    {
        /// <summary>
        /// 上升速度
        /// </summary>
        public float Speed { get; set; }

        public static BalloonData Create(int typeId, CampType camp)
        {
            return new BalloonData
            {
                Id = EntityExtension.GenerateSerialId(),
                TypeId = typeId,
                Camp = camp,
            };
        }
    }
}
