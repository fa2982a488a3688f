/*
 * Decides from three saved flags what the menu procedure does on entry, and clears them through
 * Take so that each one is acted on once.
 */
namespace GameMain
{
    /// <summary>
    /// 回到菜单流程时按房间界面留下的设置打开界面：房间信息界面、对战模式界面、对战服务器房间，否则菜单界面。
    /// </summary>
    public static class RoomReturn
    {
        public static void OpenForm(ProcedureMenu procedureMenu)
        {
            var procedureRoom = (ProcedureRoom)GameEntry.Procedure.GetProcedure<ProcedureRoom>();
            bool openRoomInfoForm = GameEntry.Setting.GetBool("OpenRoomInfoForm", false);
            // Taken before the branch, so this flag is cleared even when the room branch returns
            // early.
            bool openBattleModeForm = Take("OpenBattleModeForm");
            // Example: OpenRoomInfoForm is true and isRoomOwner is nonzero, so control goes to the
            // room procedure and the flag stays set; if isRoomOwner is 0, the code falls through,
            // clears the flag and opens ScuffleForm. With OpenRoomInfoForm false and
            // OpenRaceModeForm true, control also goes to the room procedure unless the
            // battle-mode flag was set.
            if (openRoomInfoForm ? procedureRoom.isRoomOwner != 0 : !openBattleModeForm && GameEntry.Setting.GetBool("OpenRaceModeForm", false))
            {
                // 对战服务器的房间：回到房间流程，由它打开房间界面或竞速模式界面
                procedureMenu.OnRaceModeEvent();
                return;
            }

            Take("OpenRoomInfoForm");
            if (openBattleModeForm)
            {
                // 离开对战服务器
                Take("OpenRaceModeForm");
                procedureRoom.isRoomOwner = 0;
            }

            GameEntry.UI.OpenUIForm(openRoomInfoForm ? UIFormId.ScuffleForm : openBattleModeForm ? UIFormId.RaceSelectForm : UIFormId.MenuForm, procedureMenu);
        }

        /// <summary>
        /// Reads a flag and, if it is true, clears it and saves settings, then returns the value it
        /// read.
        /// </summary>
        private static bool Take(string key)
        {
            bool value = GameEntry.Setting.GetBool(key, false);
            if (value)
            {
                GameEntry.Setting.SetBool(key, false);
                GameEntry.Setting.Save();
            }

            return value;
        }
    }
}
