using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using zenneTo.Dtos;
using zenneTo.Models;

namespace zenneTo.Tests
{
    // [video]: Bob's phone presses the alert button; Anna, who has a press alert set for Bob, gets his video
    public class VideoTests
    {
        static readonly HttpClient http = new HttpClient();

        static async Task<LocationDto> Pressed(SystemInfo info, DateTime after)
        {
            for (var i = 0; i < 100; i++, await Task.Delay(100))
                if ((await TestApp.GetJson<List<LocationDto>>($"GetLocations/{info.GroupCode}/{info.GroupPassword}/Bob")).FirstOrDefault(l => l.UserName == "Bob") is LocationDto l && l.PressAlert && l.PressTime > after)
                    return l;
            throw new Exception("no press reported");
        }

        static Android.App.PendingIntent Alarm()
            => ((Android.App.AlarmManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AlarmService)).Alarms.FirstOrDefault();

        static string[] Movies() => Directory.GetFiles(Path.Combine(Handset.DataDir, "storage", "Movies"));

        static async Task<LocationDto> Press(SystemInfo info)
        {
            await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await TestApp.WaitFor(() => Handset.Notifications.Count > 0 && Alarm() != null), "not tracking");
            var before = DateTime.UtcNow;
            Handset.PressNotificationAction(0);
            return await Pressed(info, before);
        }

        [Fact]
        public async Task VideoAlertReachesTheOtherPhoneAndItsHistory()
        {
            // Bob's phone: the press records, keeps and uploads a video and goes as a "Video" alert
            Geolocation.Location = new Location(60.5, 24.5);
            var info = await TestApp.StartInGroupAsync("Bob", "Anna");
            var press = await Press(info);
            Assert.Equal(("Video", 60.5), (press.AlertType, press.Latitude));
            var video = File.ReadAllBytes(Assert.Single(Movies()));
            Assert.Equal(video, await http.GetByteArrayAsync(TestApp.Url + $"GetVideo/{info.GroupCode}/{info.GroupPassword}/Bob"));
            Assert.Empty(Handset.Errors);

            // Anna's phone: reads Bob once, then his next press (as his phone posts it) brings the video
            await TestApp.PostJson("AddAlert", new AlertDto { GroupCode = info.GroupCode, GroupPassword = info.GroupPassword, UserName = "Anna", AlertUser = "Bob",
                AlertMainType = "Button/shake alert", AlertDetailType = "", PlaceName = "", RandomId = Guid.NewGuid().ToString("N") });
            Geolocation.Location = new Location(61, 25);
            await TestApp.StartAsync(new SystemInfo { GroupCode = info.GroupCode, GroupPassword = info.GroupPassword, UserName = "Anna", TrackedUser = true, MonitorUser = true, GroupSize = 3 });
            var main = await TestApp.WaitPage<TrackerMainPage>();
            var list = TestApp.Get<ListView>(main, "listView");
            Assert.True(await TestApp.WaitFor(() => ((IEnumerable<UserView>)list.ItemsSource).Any(v => v.UserName == "Bob" && v.GeneralInfo != "No location yet")));
            press.Time = DateTime.UtcNow;
            await TestApp.PostJson("SetLocation", press);
            await TestApp.Run(() => Alarm().Send());
            Assert.True(await TestApp.WaitFor(() => Handset.Notifications.Any(n => n.EndsWith("Bob : VIDEO ALERT RECEIVED!!!")), 25000), "no video alert");
            Assert.Equal(video, File.ReadAllBytes(Assert.Single(Movies())));

            // Bob moves on; Videos of Bob: SHOW VIDEO opens the file, SHOW LOCATION shows where it was taken
            await TestApp.PostJson("SetLocation", new LocationDto { GroupCode = info.GroupCode, GroupPassword = info.GroupPassword, UserName = "Bob", Latitude = 60.7, Longitude = 24.5, AlertType = "", GpsOk = true, Time = DateTime.UtcNow });
            await TestApp.Run(() => Alarm().Send());
            Assert.True(await TestApp.WaitFor(() => ((IEnumerable<UserView>)list.ItemsSource).Any(v => v.UserName == "Bob" && v.Latitude == 60.7)));
            await TestApp.Run(() => list.SelectedItem = ((IEnumerable<UserView>)list.ItemsSource).First(v => v.UserName == "Bob"));
            await TestApp.Click(main, "VideosButton");
            var videos = await TestApp.WaitPage<VideoHistoryList>();
            var rows = TestApp.Get<ListView>(videos, "listView");
            var row = await TestApp.Run(() => Assert.Single((IEnumerable<UserView>)rows.ItemsSource));
            var console = Console.Out;
            var shown = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(shown));
            try
            {
                await TestApp.Run(() => rows.SelectedItem = row);
                await TestApp.Answer("SHOW VIDEO");
                Assert.True(await TestApp.WaitFor(() => shown.ToString().Contains("launcher opens file: " + Movies()[0])));
            }
            finally { Console.SetOut(console); Console.Write(shown); }
            await TestApp.Run(() => rows.SelectedItem = row);
            await TestApp.Answer("SHOW LOCATION");
            var map = await TestApp.WaitPage<MapPage>();
            Assert.Equal(60.5, (await TestApp.Run(() => TestApp.Get<CustomMap>(map, "customMap").Latitudes)).Single());
            Assert.Empty(Handset.Errors);
        }

        [Fact]
        public async Task WithoutCameraThePressGoesAsAPlainAlert()
        {
            var info = await TestApp.StartInGroupAsync("Bob", "Anna");
            Handset.Revoke(Android.Manifest.Permission.Camera);
            Assert.Equal("", (await Press(info)).AlertType);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await http.GetAsync(TestApp.Url + $"GetVideo/{info.GroupCode}/{info.GroupPassword}/Bob")).StatusCode);
            Assert.Empty(Handset.Errors);
        }
    }
}
