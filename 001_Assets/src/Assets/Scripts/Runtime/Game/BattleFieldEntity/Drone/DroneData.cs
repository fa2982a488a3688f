/*
 * Creation data for a simulated drone: Create assigns the id, type and camp, and DanceID stays 0
 * until set.
 */
namespace GameMain
{
    /// <summary>
    /// 模拟无人机实体数据
    /// </summary>
    public class DroneData : EntityData
    {
        /// <summary>
        /// 舞步ID
        /// </summary>
        public int DanceID { get; set; }

        public static DroneData Create(int typeId, CampType camp)
        {
            return new DroneData
            {
                Id = EntityExtension.GenerateSerialId(),
                TypeId = typeId,
                Camp = camp,
            };
        }
    }
}
