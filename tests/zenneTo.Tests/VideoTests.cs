/*
 * Runs the app end to end on the Handset and TestApp helpers and checks what a press of the
 * tracking notification's alert action leaves on the server and in the Movies folder. Press waits
 * for tracking, presses, and returns the location report that the press produced. The first test
 * goes on as "Anna", who has a button/shake alert on "Bob": she gets the video once, then finds it
 * again through her video history and map. The second test revokes the camera permission and
 * expects a plain alert and no video on the server. Both tests end by asserting that
 * Handset.Errors is empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using zenneTo.Dtos;
using zenneTo.Messages;
using zenneTo.Models;

namespace zenneTo.Tests
{
    // Bob's phone presses the alert button; Anna, who has a press alert set for Bob, gets his video
    public class VideoTests
    {
        /// <summary>
        /// Lists the files in storage/Movies under Handset.DataDir; callers wrap it in
        /// Assert.Single, so they require exactly one video.
        /// </summary>
        static string[] Movies() => Directory.GetFiles(Path.Combine(Handset.DataDir, "storage", "Movies"));

        static async Task<LocationDto> Press(SystemInfo info)
        {
            await TestApp.WaitPage<TrackerMainPage>();
            // The press is made only once both a notification and TestApp.Alarm() are present;
            // otherwise action 0 would have nothing to act on.
            Assert.True(await TestApp.WaitFor(() => Handset.Notifications.Count > 0 && TestApp.Alarm() != null), "not tracking");
            // Taken before the press, so the PressTime filter below matches only a report from
            // this press and not an earlier one.
            var before = DateTime.UtcNow;
            Handset.PressNotificationAction(0);
            // A null from WaitReport becomes an exception, so a missing report fails the test with
            // this message.
            return await TestApp.WaitReport(info.GroupCode, info.GroupPassword, "Bob", l => l.PressAlert && l.PressTime > before) ?? throw new Exception("no press reported");
        }

        [Fact]
        public async Task VideoAlertReachesTheOtherPhoneAndItsHistory()
        {
            // Bob's phone: the press records, keeps and uploads a video and goes as a "Video" alert
            var info = await TestApp.StartInGroupAsync(new Location(60.5, 24.5), "Bob", "Anna");
            var press = await Press(info);
            // The tuple checks the alert type and the latitude together, and 60.5 is the start
            // location.
            Assert.Equal(("Video", 60.5), (press.AlertType, press.Latitude));
            var video = File.ReadAllBytes(Assert.Single(Movies()));
            // The server's copy must match the local file byte for byte.
            Assert.Equal(video, await TestApp.Http.GetByteArrayAsync(TestApp.Url + $"GetVideo/{info.GroupCode}/{info.GroupPassword}/Bob"));
            Assert.Empty(Handset.Errors);

            // Anna's phone: reads Bob once, then his next press (as his phone posts it) brings the video
            await TestApp.PostJson("AddAlert", new AlertDto { GroupCode = info.GroupCode, GroupPassword = info.GroupPassword, UserName = "Anna", AlertUser = "Bob",
                AlertMainType = "Button/shake alert", AlertDetailType = "", PlaceName = "", RandomId = Guid.NewGuid().ToString("N") });
            // Starts a second member of the same group, at another location, who both tracks and
            // monitors.
            await TestApp.StartAsync(new SystemInfo { GroupCode = info.GroupCode, GroupPassword = info.GroupPassword, UserName = "Anna", TrackedUser = true, MonitorUser = true, GroupSize = 3 }, new Location(61, 25));
            var main = await TestApp.WaitPage<TrackerMainPage>();
            // Waits until Anna's list shows a location for Bob, so the press that follows counts
            // as new.
            Assert.True(await TestApp.WaitFor(() => TestApp.ListItems<UserView>(main).Any(v => v.UserName == "Bob" && v.GeneralInfo != "No location yet")));
            // two fetch timers tick together (one press's 70 s tick, the next one's 10 s tick): the video comes once
            var ticks = new object();
            // Each start message is answered with two fetch ticks at once, which is the case the
            // single-file check below guards.
            MessagingCenter.Subscribe<VideoFetchTimerStartMessage>(ticks, "VideoFetchTimerStartMessage", m =>
            {
                MessagingCenter.Send(new VideoFetchTimerMessage(), "VideoFetchTimerMessage");
                MessagingCenter.Send(new VideoFetchTimerMessage(), "VideoFetchTimerMessage");
            });
            // The press report is sent again with the current Time, and its alert flag, type and
            // place are kept.
            press.Time = DateTime.UtcNow;
            await TestApp.PostJson("SetLocation", press);
            await TestApp.FireAlarm();
            Assert.True(await TestApp.WaitFor(() => Handset.Notifications.Any(n => n.EndsWith("Bob : VIDEO ALERT RECEIVED!!!"))), "no video alert");
            // Removing the handler keeps the double ticks away from the steps that follow.
            MessagingCenter.Unsubscribe<VideoFetchTimerStartMessage>(ticks, "VideoFetchTimerStartMessage");
            // One file that equals Bob's bytes shows that both ticks together fetched the video
            // just once.
            Assert.Equal(video, File.ReadAllBytes(Assert.Single(Movies())));

            // Bob moves on; Videos of Bob: SHOW VIDEO opens the file, SHOW LOCATION shows where it was taken
            await TestApp.PostJson("SetLocation", new LocationDto { GroupCode = info.GroupCode, GroupPassword = info.GroupPassword, UserName = "Bob", Latitude = 60.7, Longitude = 24.5, AlertType = "", GpsOk = true, Time = DateTime.UtcNow });
            await TestApp.FireAlarm();
            // Latitude 60.7 confirms that Anna has read the move.
            Assert.True(await TestApp.WaitFor(() => TestApp.ListItems<UserView>(main).Any(v => v.UserName == "Bob" && v.Latitude == 60.7)));
            await TestApp.SelectUser(main, "Bob");
            var videos = await TestApp.Open<VideoHistoryList>(main, "VideosButton");
            var rows = TestApp.Get<ListView>(videos, "listView");
            // The history holds exactly one row, the video from the press.
            var row = await TestApp.Run(() => Assert.Single(TestApp.ListItems<UserView>(videos)));
            // The alert notification appears once, not once per tick.
            Assert.Single(Handset.Notifications, n => n.EndsWith("Bob : VIDEO ALERT RECEIVED!!!"));
            await TestApp.Run(() => rows.SelectedItem = row);
            await TestApp.Answer("SHOW VIDEO");
            Assert.True(await TestApp.WaitFor(() => Launcher.Opened.Contains(Movies()[0])));
            // The row is selected again to bring up the choice a second time.
            await TestApp.Run(() => rows.SelectedItem = row);
            await TestApp.Answer("SHOW LOCATION");
            var map = await TestApp.WaitPage<MapPage>();
            // The map pin stays at 60.5, where the video was taken, not at Bob's later 60.7.
            Assert.Equal(60.5, (await TestApp.Run(() => TestApp.Get<CustomMap>(map, "customMap").Latitudes)).Single());
            Assert.Empty(Handset.Errors);
        }

        [Fact]
        public async Task WithoutCameraThePressGoesAsAPlainAlert()
        {
            // Starts with no location, and nothing here depends on a position.
            var info = await TestApp.StartInGroupAsync(null, "Bob", "Anna");
            // Revoked after start but before the press, so only the recording step lacks the
            // camera.
            Handset.Revoke(Android.Manifest.Permission.Camera);
            // An empty AlertType means the press went as a plain alert.
            Assert.Equal("", (await Press(info)).AlertType);
            // A 404 shows that no video was stored for Bob.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await TestApp.Http.GetAsync(TestApp.Url + $"GetVideo/{info.GroupCode}/{info.GroupPassword}/Bob")).StatusCode);
            Assert.Empty(Handset.Errors);
        }
    }
}
