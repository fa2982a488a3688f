/*
 * Declares SkillInfo, a value-type record for one stored program, covering its identity, block
 * count and file name, skill levels, language, timestamps, block mode, sync state and location
 * mode. It is built in a single constructor call, and its block JSON content is filled in
 * afterwards.
 */
using GameFramework.Resource;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using static GameMain.MenuForm;

namespace GameMain
{
    public struct SkillInfo
    {
        #region 属性

        public string SNCode;                   //飞机SN码
        public int BlockNumber;                 //积木数量
        public string BlockJsonFileName;        //Json文件名称
        public int ProgramSkillLevel;           //编程技能等级
        public int SpecialSkillLevel;           //特色技能等级
        public string ProgramName;              //编写时使用的语言
        public long UploadTime;                 //上传时间时间戳
        public long CreateTime;                 //创建时间时间戳
        public int MachineType;                 //编写使用时的积木模式：图形,下面是新增属性
        public string BlockJsonData;            //积木Json数据
        public bool Synchronized;               //是否已经被同步
        public byte LocationMode;
        #endregion

        #region 构造

        /// <summary>
        /// Because SkillInfo is a struct, it is copied on assignment, so changing a copy's
        /// BlockJsonData or Synchronized leaves the original in a collection untouched.
        /// </summary>
        public SkillInfo(string snCode, int blockNumber, string blockJsonFileName, int programSkillLevel, int specialSkillLevel, string programName, long uploadTime, long createTime, int machineType, bool synchronized, byte locationMode)
        {
            this.SNCode = snCode;
            this.BlockNumber = blockNumber;
            this.BlockJsonFileName = blockJsonFileName;
            this.ProgramSkillLevel = programSkillLevel;
            this.SpecialSkillLevel = specialSkillLevel;
            this.ProgramName = programName;
            this.UploadTime = uploadTime;
            this.CreateTime = createTime;
            this.MachineType = machineType;
            // BlockJsonData is the only field not taken as a parameter; it starts null and must be
            // assigned separately.
            this.BlockJsonData = null;
            this.Synchronized = synchronized;
            this.LocationMode = locationMode;
        }

        #endregion
    }
}
