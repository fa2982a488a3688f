namespace GameMain
{
    /// <summary>
    /// 回到菜单流程时按房间界面留下的设置打开界面：房间信息界面、对战模式界面、对战服务器房间，否则菜单界面。
    /// </summary>
    public static class RoomReturn
    {
        public static void OpenForm(ProcedureMenu procedureMenu)
        {
            bool openRoomInfoForm = Take("OpenRoomInfoForm");
            bool openBattleModeForm = Take("OpenBattleModeForm");
            var procedureRoom = (ProcedureRoom)GameEntry.Procedure.GetProcedure<ProcedureRoom>();
            if (GameEntry.Setting.GetBool("OpenRaceModeForm", false) || (openRoomInfoForm && procedureRoom.isRoomOwner != 0))
            {
                // 对战服务器的房间：回到房间流程（竞速模式界面或房间界面）
                procedureMenu.OnRaceModeEvent();
                return;
            }

            GameEntry.UI.OpenUIForm(openRoomInfoForm ? UIFormId.ScuffleForm : openBattleModeForm ? UIFormId.RaceSelectForm : UIFormId.MenuForm, procedureMenu);
        }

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
