/*
 * Creation data for an effect; Create sets only the id and type, leaving KeepTime at 3 seconds and
 * no camp.
 */
namespace GameMain
{
    /// <summary>
    /// 特效实体数据
    /// </summary>
    public class EffectData : EntityData
    {
        /// <summary>
        /// 特效保持时间（秒）
        /// </summary>
        public float KeepTime { get; set; } = 3f;

        public static EffectData Create(int typeId)
        {
            return new EffectData
            {
                Id = EntityExtension.GenerateSerialId(),
                TypeId = typeId,
            };
        }
    }
}
