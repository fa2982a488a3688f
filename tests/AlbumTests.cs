using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using GameMain;
using UnityEngine;
using UnityGameFramework.Runtime;
using Xunit;
using static Tests.AppDriver;

namespace Tests
{
    /// <summary>One activated drone stand-in with a camera for the album tests, on 127.0.0.19.</summary>
    public sealed class AlbumDrone : ActivatedDrone
    {
        public const string Ip = "127.0.0.19";
        /// <summary>
        /// Last address part and drone id in one: the base class builds the state file name, SN and
        /// name from it, and the live-video test derives the RTP port from it.
        /// </summary>
        public const int Id = 19;

        /// <summary>
        /// xUnit builds this fixture once for the class, so the state folder and drone process
        /// exist before the first test and are disposed after the last.
        /// </summary>
        public AlbumDrone() : base(Id, "album")
        {
        }

        /// <summary>
        /// Folder of one media kind (picture, video or .thumb) on the drone's side; tests read it
        /// to see what the drone holds and write into it to plant files.
        /// </summary>
        public string Media(string kind) => Path.Combine(Dir, "drone19-media", kind);
    }

    /// <summary>
    /// The app collection keeps these tests from running at the same time as the other tests that
    /// drive the same running app.
    /// </summary>
    [Collection("app")]
    public class AlbumTests : IClassFixture<AlbumDrone>
    {
        private readonly AlbumDrone m_Drone;

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test,
        /// whatever screen an earlier failure left open.
        /// </summary>
        public AlbumTests(RunningApp app, AlbumDrone drone)
        {
            m_Drone = drone;
            LeaveDrivingToLogin();
        }

        private static void Login() => VisitorLogin(AlbumDrone.Ip);

        private static void OpenDrivingScreen() => AppDriver.OpenDrivingScreen(AlbumDrone.Ip);

        /// <summary>
        /// Leaves the driving screen by its own return button rather than by a procedure call, then
        /// logs out.
        /// </summary>
        private static void BackToLogin()
        {
            // AerialForm is kept in this first pass because its return button is the way out of
            // the driving procedure.
            CloseForms(true);
            if (GameMain.GameEntry.Procedure.CurrentProcedure is ProcedureDriving)
            {
                Do("click AerialForm/m_ReturnButton");
                // Logout clicks MenuForm's user button, so the menu has to be open before the
                // remaining forms are closed.
                Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));
            }
            CloseForms();
            Logout();
        }

        /// <summary>
        /// The tip text doubles as the assertion message, so a timeout names the shot that got no
        /// tip within eight seconds.
        /// </summary>
        private void Shoot(string button, string tip)
        {
            Do("click AerialForm/" + button);
            Assert.True(RunSeconds(8, () => Show("TipsForm").Contains(tip)), tip);
        }

        /// <summary>
        /// Prefix of the album's item paths; commands quote it because item names such as PhotoItem
        /// 0 contain a space.
        /// </summary>
        private const string Items = "PhotographsForm/m_PhotoScrollView/Content/";

        [Fact]
        public void PhotosAndClipsShotOnTheDriveAreListedDownloadedPreviewedAndDeletedInTheAlbum()
        {
            OpenDrivingScreen();
            // a photo, then a recording started and stopped: each acked with plane_ack_extend_t, each a file on the drone
            Shoot("m_PhotoOrVideoButton", "Photo taken.");
            // Two photos in photo mode, which the later check expects as exactly two jpg files.
            Shoot("m_PhotoOrVideoButton", "Photo taken.");
            // After switching to video mode the same button starts and then stops a recording.
            Do("click AerialForm/m_PhotoOrVideoModeButton");
            Shoot("m_PhotoOrVideoButton", "Recording started.");
            // The 1.5 s between start and stop gives the clip a length; the preview later expects
            // a total of one to nine seconds.
            RunSeconds(1.5f);
            Shoot("m_PhotoOrVideoButton", "Recording stopped.");
            Assert.Equal(2, Directory.GetFiles(m_Drone.Media("picture"), "*.jpg").Length);
            // Single() fails unless exactly one clip exists; its file name is reused to find the
            // downloaded copy.
            string clip = Path.GetFileName(Directory.GetFiles(m_Drone.Media("video"), "*.mp4").Single());
            Do("click AerialForm/m_ReturnButton");
            Assert.True(RunSeconds(5, () => GameMain.GameEntry.UI.HasUIForm(UIFormId.MenuForm)));

            // the menu's album lists the drone's clips; one downloaded to the app's folder and previewed
            Do("click MenuForm/m_PhotographsButton");
            // The first item's size text appearing marks the list as loaded from the drone.
            Assert.True(RunSeconds(8, () => Show("PhotographsForm").Contains("PhotoItem 0/m_SizeText: 0.")));
            Do($"click \"{Items}PhotoItem 0/m_DownloadButton\"");
            // Downloads are expected in the app's persistent data folder, under NullValue and the
            // media kind, with the drone's file name.
            string local = Path.Combine(Application.persistentDataPath, "NullValue", "video", clip);
            // The downloaded sprite on the item marks the download as finished.
            Assert.True(RunSeconds(5, () => Show($"\"{Items}PhotoItem 0\"").Contains("<m_DownloadedSprite>")));
            // Equal lengths on both sides show the whole clip was copied.
            Assert.Equal(new FileInfo(Path.Combine(m_Drone.Media("video"), clip)).Length, new FileInfo(local).Length);
            Do($"click \"{Items}PhotoItem 0/m_ThumbButton\"");
            // The preview starts at 00:00 against a total of 00:01 to 00:09, matching the 1.5 s
            // recording.
            Assert.Matches(@"m_VideoTimeText: 00:00/00:0[1-9]", Show("PhotographsForm/m_PreviewPanel"));
            Do("click PhotographsForm/m_PreviewPanel/m_ReturnButton");

            // the pictures: a long press opens the editor, batch delete selects all, the garbage button deletes on the drone
            Do("click PhotographsForm/m_PictureButton");
            // Item 1 is waited for because two pictures were taken; its size text means both are
            // listed.
            Assert.True(RunSeconds(8, () => Show("PhotographsForm").Contains("PhotoItem 1/m_SizeText: 0.")));
            // Down and up are separate commands, so the press lasts across engine frames until the
            // editor is active, which is the long press.
            Do($"down \"{Items}PhotoItem 1/m_ThumbButton\"");
            Assert.True(RunSeconds(3, () => Start.Commands.Find("PhotographsForm/m_EditorPanel").activeSelf));
            Do($"up \"{Items}PhotoItem 1/m_ThumbButton\"");
            Do("click PhotographsForm/m_EditorPanel/m_BatchDeleteButton");
            // Select marks every item; the second item's toggle sprite shows it reached past the
            // first.
            Do("click PhotographsForm/m_GarbagePanel/m_SelectButton");
            Assert.Contains("PhotoItem 1/m_ToggleImage <m_ToggleOnSprite>", Show("PhotographsForm"));
            Do("click PhotographsForm/m_GarbagePanel/m_GarbageButton");
            // Passes only when the drone's picture folder is empty and the list has no item left,
            // within twelve seconds.
            Assert.True(RunSeconds(12, () => Directory.GetFiles(m_Drone.Media("picture")).Length == 0 && !Show("PhotographsForm").Contains("PhotoItem 0/m_SizeText")));
            // An empty page 0 line in the drone's log shows the app asked for the list again after
            // the deletion and got nothing; the log is the failure message.
            Assert.True(RunSeconds(5, () => System.Text.RegularExpressions.Regex.IsMatch(m_Drone.Drone.Output, "(?m)picture list page 0: $")), m_Drone.Drone.Output);
            BackToLogin();
        }

        [Fact]
        public void ADownloadOfAFileTheDroneNoLongerHasFails()
        {
            Login();
            // a picture the drone has (with its thumbnail)
            File.WriteAllBytes(Path.Combine(m_Drone.Media("picture"), "20260101_000000_0.jpg"), new byte[2048]);
            File.WriteAllBytes(Path.Combine(m_Drone.Media(".thumb"), "picture", "20260101_000000_0.jpg"), new byte[256]);
            string failed = null;
            // Download failures only reach the engine log, so a hook keeps the warning for this
            // drone's picture URL.
            Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("[Warning] Download failure") && text.Contains("12346/picture/")) failed = text; };
            Application.logMessageReceived += log;
            // The hook is removed in finally, so a failed assertion does not leave it on the
            // shared app's log.
            try
            {
                Do("click MenuForm/m_PhotographsButton");
                Do("click PhotographsForm/m_PictureButton");
                Assert.True(RunSeconds(8, () => Show("PhotographsForm").Contains("PhotoItem 0/m_SizeText: 0.")));
                // another phone deletes it first
                using (var http = new HttpClient())
                    Assert.Contains("\"result\":0", http.GetStringAsync($"http://{AlbumDrone.Ip}:12346/http.cgi?del_type=0&filename=20260101_000000_0.jpg").Result);
                // The list still shows the picture the drone has just deleted, so this download
                // must fail.
                Do($"click \"{Items}PhotoItem 0/m_DownloadButton\"");
                Assert.True(RunSeconds(5, () => failed != null));
                // The warning carries the HTTP status, and 404 is not found.
                Assert.Contains("404", failed);
                // The failed download leaves no file in the app's folder.
                Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "NullValue", "picture", "20260101_000000_0.jpg")));
            }
            finally { Application.logMessageReceived -= log; }
            BackToLogin();
        }

        [Fact]
        public void AlbumPageParsingGivesTheLinkedDronesUrls()
        {
            // One album page as the drone's JSON gives it, with storage paths for the file and its
            // thumbnail.
            const string page = "{\"snaplist\":[{\"path\":\"/sdcard/picture/a.jpg\",\"thumb_path\":\"/sdcard/.thumb/picture/a.jpg\",\"date\":\"2026-01-01 00:00:00\",\"size\":\"0.03MB\",\"name\":\"a.jpg\"}]}";
            SnapInfo info = LitJson.JsonMapper.ToObject<SnapInfoList>(page).snaplist.Single();
            // Plain parsing keeps name, size and date exactly as the page gives them.
            Assert.Equal(("a.jpg", "0.03MB", "2026-01-01 00:00:00"), (info.name, info.size, info.date));
            // The conversion builds URLs from the linked drone's address, so a login has to link
            // the drone first.
            Login();
            SnapInfo linked = info.ConvertSnapInfo();
            // The path loses its storage prefix (/sdcard/picture/a.jpg becomes /picture/a.jpg),
            // and both URLs are built from that path on the linked drone's address and port, the
            // thumbnail's keeping its .thumb folder.
            Assert.Equal(("/picture/a.jpg", $"http://{AlbumDrone.Ip}:12346/picture/a.jpg", $"http://{AlbumDrone.Ip}:12346/.thumb/picture/a.jpg"),
                (linked.path, linked.PathUrl, linked.ThumbPathUrl));
            CloseForms();
            Logout();
        }

        [Fact]
        public void LiveVideoWritesTheSdpAndTheAppDecodesTheDronesH264RtpFromPort9000PlusTwiceItsId()
        {
            // With id 19 the port is 9000 + 2 × 19 = 9038.
            int port = 9000 + 2 * AlbumDrone.Id;
            OpenDrivingScreen();
            // The app writes this SDP file to its persistent data folder once the driving screen
            // starts the video.
            string file = Path.Combine(Application.persistentDataPath, "1210.sdp");
            Assert.True(RunSeconds(5, () => File.Exists(file)));
            string sdp = File.ReadAllText(file);
            // Payload type 98 on the drone's port, mapped to H264 with a 90000 Hz clock by the
            // next line.
            Assert.Contains($"m=video {port} RTP/AVP 98", sdp);
            Assert.Contains("a=rtpmap:98 H264/90000", sdp);
            // The connection line must carry the phone's own local address, the one the stream is
            // sent to.
            Assert.Contains("c=IN IP4 " + global::CommunicationMgr.NetCommunication.GetLocalIP_Str(), sdp);
            // The drone's log confirms it streams 640x360 H.264 to that same port.
            Assert.Matches($@"live video on: H.264 640x360 RTP to [\d.]+:{port}", m_Drone.Drone.Output);
            // the app's own decoder fills the screen's texture with the drone's picture: its grey floor
            var player = UnityEngine.Object.FindObjectOfType<com.zalbevia.f09.videocode.VideoPlayer>();
            // Waits for a texture of the stream's size whose centre pixel (320, 180) has a green
            // value within 12 of 200 on the 0–255 scale.
            Assert.True(RunSeconds(10, () => player.Texture2D != null && player.Texture2D.width == 640 && player.Texture2D.height == 360
                && Math.Abs(player.Texture2D.GetPixel(320, 180).g * 255 - 200) < 12));
            BackToLogin();
        }

        [Fact]
        public void HelpListsTheLanguagesVideosAndHandsTheChosenOneToThePlayer()
        {
            Login();
            string opened = null;
            // The player's opening is only seen in its log line, so the hook keeps the last such
            // line.
            Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("[AVProVideo] Opening")) opened = text; };
            Application.logMessageReceived += log;
            try
            {
                Do("click MenuForm/m_HelpButton");
                string help = Show("HelpForm");
                Assert.Contains("m_VideoNameText: 01-Connecting.mp4", help);
                Assert.Contains("m_VideoNameText: 03-PhotosAndVideos.mp4", help);
                // Cleared so that only the opening caused by the click counts.
                opened = null;
                // Index 1 is the second help item, whose video is the English
                // 02-TakeOffAndLanding.mp4 checked below.
                Do("click \"HelpForm/m_Parent/HelpItem(Clone)[1]/m_Background\"");
                // Checked right after the click's own short run, without a further wait.
                Assert.True(Start.Commands.Find("HelpForm/m_PreviewPanel").activeSelf);
                Assert.EndsWith("/help/en/02-TakeOffAndLanding.mp4", opened);
            }
            finally { Application.logMessageReceived -= log; }
            CloseForms();
            Logout();
        }
    }
}
