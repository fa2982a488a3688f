namespace GameMain
{
    /// <summary>
    /// 技能界面
    /// </summary>
    public partial class SkillForm : UGuiForm
    {
        /// <summary>
        /// 技能界面模式
        /// </summary>
        public enum SkillFormMode : byte
        {
            /// <summary>
            /// 普通(查看/设置技能)
            /// </summary>
            Normal,

            /// <summary>
            /// 选择技能
            /// </summary>
            SelectSkill,
        }

        /// <summary>
        /// 技能来源的编程模式
        /// </summary>
        public enum SkillFormProgramMode : byte
        {
            /// <summary>
            /// 单机编程
            /// </summary>
            SingleProgram,

            /// <summary>
            /// 编队编程
            /// </summary>
            TeamProgram,

            /// <summary>
            /// 拖拽编程
            /// </summary>
            DragProgram,
        }

        /// <summary>
        /// 技能文件状态
        /// </summary>
        public enum SkillFileStatus : byte
        {
            /// <summary>
            /// 空闲
            /// </summary>
            None,

            /// <summary>
            /// 正在导出
            /// </summary>
            Exporting,
        }
    }
}
