/*
 * Lists the UI forms by the integer row ids of the UIForm data table. UIExtension casts a value to
 * int and reads that row, so a value with no matching row makes OpenUIForm log a warning and
 * return null. DialogForm uses 1, and the rest fill 100 to 173 without gaps.
 */
namespace GameMain
{
    /// <summary>
    /// 界面编号（界面配置表 UIForm 的行编号）。
    /// </summary>
    public enum UIFormId
    {
        /// <summary>
        /// 弹出框。
        /// </summary>
        DialogForm = 1,

        /// <summary>
        /// 登录界面。
        /// </summary>
        LoginForm = 100,

        /// <summary>
        /// Values 101 to 166 carry no documentation; changing any number makes it open a different
        /// table row.
        /// </summary>
        ARGameForm = 101,
        ActivateForm = 102,
        Adjust = 103,
        AerialSelectForm = 104,
        AlbumForm = 105,
        AuthenticationForm = 106,
        AvoidanceCalibratePanel = 107,
        ChapterMapForm = 108,
        CompleteForm = 109,
        ConnectForm = 110,
        DebutForm = 111,
        DeviationCalibratePanel = 112,
        DeviceForm = 113,
        DevicesForm = 114,
        DownloadFormUI = 115,
        Draw = 116,
        FormationDeviceStatusForm = 117,
        FormationForm = 118,
        FormationIMUCalibrationSelectForm = 119,
        FormationMagnetometerCalibrationForm = 120,
        GeneralDialog = 121,
        HelpForm = 122,
        IMUCalibratePanel = 123,
        JoinRoomForm = 124,
        LabTableForm = 125,
        LevelTipsForm = 126,
        MBlockForm = 127,
        MainForm = 128,
        MenuForm = 129,
        MessageForm = 130,
        MissionBriefingForm = 131,
        OpenAngleForm = 132,
        PasswordForm = 133,
        PhotoForm = 134,
        PhotographsForm = 135,
        PlaneListForm = 136,
        PlaySimulationForm = 137,
        PlayerInfoDisplayForm = 138,
        RaceModeForm = 139,
        RaceSelectForm = 140,
        RealMachineConnectForm = 141,
        ResetPasswordPanel = 142,
        SandTableForm = 143,
        ScuffleForm = 144,
        SelectRoomForm = 145,
        SelectedSkillPanel = 146,
        SelfStatusForm = 147,
        SetUI = 148,
        SettingForm = 149,
        SettingLayer = 150,
        SettingsForm = 151,
        SignalStrengthForm = 152,
        SimulationForm = 153,
        SkillForm = 154,
        Station = 155,
        StationSetUpForm = 156,
        StationWiFiForm = 157,
        Store = 158,
        SupportForm = 159,
        TipsForm = 160,
        UpgradeFirmwareForm = 161,
        UpgradeForm = 162,
        UpgradeSoftwarePanel = 163,
        UserInfoForm = 164,
        VideoForm = 165,
        WorksForm = 166,

        /// <summary>
        /// 章节界面（故事闯关）。
        /// </summary>
        ChapterForm = 167,

        /// <summary>
        /// 单机编程界面、多机编程界面、编程网页界面、Python界面。
        /// </summary>
        SingleForm = 168,
        /// <summary>
        /// These three continue the programming-form group described on SingleForm, taking values
        /// 169 to 171.
        /// </summary>
        TeamForm = 169,
        WebForm = 170,
        PythonForm = 171,

        /// <summary>
        /// 关卡界面（故事闯关）。
        /// </summary>
        LevelForm = 172,

        /// <summary>
        /// 关卡结算界面（故事闯关）。
        /// </summary>
        SettlementForm = 173,
    }
}
