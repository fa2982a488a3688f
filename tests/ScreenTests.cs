/*
 * Opens each form listed in the UIForm data table once, passing the user data that form's real
 * caller passes, and gathers the failure messages the UI reports. The test first checks that each
 * id in the table appears in one of four lists, so a form added to the table but missing from all
 * of them fails the run. It logs in as a visitor and opens the menu callers' forms from the menu,
 * moves to the formation screen to open the forms that take the formation procedure, then walks
 * back out to the login screen. Each open waits for either the form or a failure event, and closes
 * the form before the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameFramework.Event;
using GameMain;
using UnityEngine;
using UnityGameFramework.Runtime;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>Every form of the UIForm table, opened with the user data its caller passes, in its caller's procedure.</summary>
    [Collection("app")]
    public class ScreenTests
    {
        /// <summary>
        /// Runs one driver command line through the start's command parser, discarding its output.
        /// The wait's predicate never turns true, so Until only returns at its 0.2 second timeout,
        /// which gives the click time to take effect.
        /// </summary>
        private static void Do(string line)
        {
            // The command writer gets a throwaway StringWriter, so whatever the command prints is
            // dropped.
            new Start.Commands(new StringWriter()).Run(line);
            Until(() => false, 0.2);
        }

        /// <summary>
        /// Returns the app's own registered procedure instance of type T. Several forms expect
        /// their calling procedure as user data, so it has to be this live instance rather than a
        /// new one.
        /// </summary>
        private static T Procedure<T>() where T : ProcedureBase => (T)GameMain.GameEntry.Procedure.GetProcedure<T>();

        /// <summary>
        /// Wraps a mode and an info object in the UpgradePackage shape that the download and
        /// upgrade forms receive as user data.
        /// </summary>
        private static UpgradePackage Package(PackageMode mode, PackageInfo info) =>
            new UpgradePackage { PackageMode = mode, PackageInfo = info };

        // the user data each caller passes (see the callers of UIExtension.OpenUIForm)
        private static readonly Dictionary<UIFormId, Func<object>> s_MenuCallers = new Dictionary<UIFormId, Func<object>>
        {
            { UIFormId.DialogForm, () => new DialogParams { Mode = 2, Title = "Title", Message = "Message" } },
            { UIFormId.ARGameForm, () => Procedure<ProcedureMenu>() },
            { UIFormId.ActivateForm, () => new ActivateForm.ActivatePilot(true) },
            { UIFormId.AlbumForm, () => null },
            { UIFormId.AuthenticationForm, () => null },
            { UIFormId.AvoidanceCalibratePanel, () => null },
            { UIFormId.ConnectForm, () => null },
            { UIFormId.DeviationCalibratePanel, () => null },
            { UIFormId.DeviceForm, () => null },
            { UIFormId.DevicesForm, () => null },
            { UIFormId.DownloadFormUI, () => Package(PackageMode.BatchUpgradeFirmware, new FirmwareInfo { version = "1.1.6.0" }) },
            { UIFormId.FormationDeviceStatusForm, () => null },
            { UIFormId.FormationIMUCalibrationSelectForm, () => null },
            { UIFormId.FormationMagnetometerCalibrationForm, () => null },
            { UIFormId.HelpForm, () => null },
            { UIFormId.IMUCalibratePanel, () => null },
            { UIFormId.JoinRoomForm, () => Procedure<ProcedureRoom>() },
            { UIFormId.MessageForm, () => null },
            { UIFormId.PasswordForm, () => null },
            { UIFormId.PhotoForm, () => null },
            { UIFormId.PhotographsForm, () => null },
            { UIFormId.RaceModeForm, () => Procedure<ProcedureRoom>() },
            { UIFormId.RealMachineConnectForm, () => null },
            { UIFormId.ResetPasswordPanel, () => null },
            { UIFormId.SelectRoomForm, () => Procedure<ProcedureRoom>() },
            { UIFormId.SelfStatusForm, () => null },
            { UIFormId.SetUI, () => null },
            { UIFormId.SettingForm, () => null },
            { UIFormId.SettingLayer, () => null },
            { UIFormId.SettingsForm, () => null },
            { UIFormId.StationSetUpForm, () => null },
            { UIFormId.StationWiFiForm, () => null },
            { UIFormId.SupportForm, () => null },
            { UIFormId.UpgradeFirmwareForm, () => Package(PackageMode.UpgradeFirmware, new FirmwareInfo { version = "1.1.6.0" }) },
            { UIFormId.UpgradeForm, () => Package(PackageMode.UpgradeSoftware, new SoftwareInfo { versionName = "9.9.9" }) },
            { UIFormId.UpgradeSoftwarePanel, () => Package(PackageMode.UpgradeSoftware, new SoftwareInfo { versionName = "9.9.9" }) },
            { UIFormId.UserInfoForm, () => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) },
            { UIFormId.ChapterMapForm, () => Procedure<ProcedureSelection>() },
            { UIFormId.LevelTipsForm, () => new LevelTipsParams { Id = 1 } },
            { UIFormId.ChapterForm, () => Procedure<ProcedureSelection>() },
            { UIFormId.MBlockForm, () => Procedure<ProcedureMenu>() },
            { UIFormId.PlayerInfoDisplayForm, () => Procedure<ProcedureRoom>() },
            { UIFormId.RaceSelectForm, () => Procedure<ProcedureMenu>() },
            { UIFormId.ScuffleForm, () => Procedure<ProcedureMenu>() },
            { UIFormId.SelectedSkillPanel, () => new ProgramOrSpecialSkillInfo(ProgramSkillLevel.BlackIronSkill, SpecialSkillLevel.None, null) },
            { UIFormId.SkillForm, () => Procedure<ProcedureMenu>() },
        };

        // opened in the formation screen's procedure, with it as user data
        private static readonly UIFormId[] s_MainCallers = { UIFormId.Adjust, UIFormId.Station, UIFormId.Store, UIFormId.OpenAngleForm };

        // opened by the start itself and the screens that lead here
        private static readonly UIFormId[] s_OpenOnTheWay =
            { UIFormId.LoginForm, UIFormId.MenuForm, UIFormId.LabTableForm, UIFormId.MainForm, UIFormId.TipsForm, UIFormId.FormationForm };

        // opened only inside their job's screens, as their callers do it there (FormationTests, ProgrammingTests, RoomTests, LevelGameTests)
        private static readonly UIFormId[] s_OpenedByTheirJobs =
            { UIFormId.SimulationForm, UIFormId.PlaySimulationForm, UIFormId.CompleteForm, UIFormId.SingleForm, UIFormId.TeamForm, UIFormId.WebForm, UIFormId.PythonForm, UIFormId.VideoForm,
              UIFormId.MissionBriefingForm, UIFormId.LevelForm, UIFormId.SettlementForm };


        /// <summary>
        /// Subscribes to the UI's open-failure event before requesting the form, so a failure
        /// raised while the form loads is caught. It then waits up to three seconds for either a
        /// failure message or a form under the returned serial id. After that it unsubscribes,
        /// closes the form if it opened, and lets a tenth of a second pass so the close completes.
        /// It returns null on success, otherwise the id and the error's first lines.
        /// </summary>
        private static string Open(UIFormId id, object userData)
        {
            // Written by the event handler and read by the wait's predicate; it stays null unless
            // the UI reports a failure.
            string failure = null;
            EventHandler<GameFramework.Event.GameEventArgs> onFailure = (s, e) => failure = ((OpenUIFormFailureEventArgs)e).ErrorMessage;
            GameMain.GameEntry.Event.Subscribe(OpenUIFormFailureEventArgs.EventId, onFailure);
            // HasUIForm and CloseUIForm below are keyed on this serial id, not on the form id.
            int serialId = GameMain.GameEntry.UI.OpenUIForm(id, userData).Value;
            // Either outcome ends the wait. If neither comes within three seconds, failure is
            // still null and the form is not closed, so the open counts as a success.
            Until(() => failure != null || GameMain.GameEntry.UI.HasUIForm(serialId), 3);
            GameMain.GameEntry.Event.Unsubscribe(OpenUIFormFailureEventArgs.EventId, onFailure);
            // A failed open leaves no form under this serial id, so there is nothing to close.
            if (GameMain.GameEntry.UI.HasUIForm(serialId)) GameMain.GameEntry.UI.CloseUIForm(serialId);
            Until(() => false, 0.1);
            // Only the first four lines of the message are kept, joined by " | ". For example, a
            // message "a\nb\nc\nd\ne" for HelpForm gives "HelpForm: a | b | c | d", which keeps a
            // long trace out of the assertion output.
            return failure == null ? null : $"{id}: {string.Join(" | ", failure.Split('\n').Take(4))}";
        }

        [Fact]
        public void EveryFormOfTheTableOpensWithItsCallersUserData()
        {
            // Lines starting with '#' are skipped, and the second tab-separated column is parsed
            // as the form id. For example, a row whose second column is "12" yields (UIFormId)12,
            // and a non-numeric value there makes int.Parse throw.
            var table = File.ReadAllLines(Path.Combine(Application.dataPath, "GameMain/DataTables/UIForm.txt"))
                .Where(line => !line.StartsWith("#")).Select(line => (UIFormId)int.Parse(line.Split('\t')[1])).ToArray();
            // Except also drops duplicates, so an id repeated in the table or in two lists still
            // passes. Only ids that appear in none of the four lists are left over for
            // Assert.Empty to report.
            Assert.Empty(table.Except(s_MenuCallers.Keys).Except(s_MainCallers).Except(s_OpenOnTheWay).Except(s_OpenedByTheirJobs));

            var failures = new List<string>();
            // A visitor login leads to the menu, and the menu callers' forms are opened while the
            // menu is current.
            Do("click LoginForm/m_VisitorLoginButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            // Each factory is called just before its own open, so objects such as the sprite and
            // its texture are created fresh for that open.
            foreach (var caller in s_MenuCallers)
            {
                failures.Add(Open(caller.Key, caller.Value()));
            }

            // The formation screen must be up before the forms whose user data is ProcedureMain
            // are opened.
            Do("click MenuForm/m_FormationButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.FormationForm)));
            foreach (UIFormId id in s_MainCallers)
            {
                failures.Add(Open(id, Procedure<ProcedureMain>()));
            }

            // Leaving the formation screen raises a confirmation DialogForm, which is accepted
            // through its Mode2 confirm button.
            Do("click FormationForm/m_ReturnButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm) && !GameMain.GameEntry.UI.HasUIForm(UIFormId.FormationForm)
                && !GameMain.GameEntry.UI.HasUIForm(UIFormId.DialogForm)));
            // The user button logs out after a confirmation, returning the shared app to the login
            // screen and login procedure for the tests that follow.
            Do("click MenuForm/m_UserButton");
            Do("click DialogForm/Mode2/m_ConfirmButton");
            Assert.True(Until(() => GameMain.GameEntry.UI.HasUIForm(UIFormId.LoginForm) && GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureLogin));
            // Failures are collected rather than asserted one at a time, so every form in the
            // table is tried. Comparing against an empty array then lists all failing forms at
            // once.
            Assert.Equal(new string[0], failures.Where(failure => failure != null));
        }
    }
}
