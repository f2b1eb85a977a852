/*
 * Runs the app as Anna, a member whose phone follows Bob, the group's admin. The test posts Bob's
 * reports to the service and fires Anna's tracking alarm so that her phone reads them. Start
 * builds the group, Anna's two places and any alerts on the service before booting the phone.
 * Started then hooks the location receiver's UsersUpdated event to record Bob's LastSeen, and
 * Report waits on that value. Started therefore has to run after every boot and before any Report.
 * The receiver and its Users field are reached through reflection by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using zenneTo.Dtos;
using zenneTo.Models;

namespace zenneTo.Tests
{
    // This phone's user Anna tracks Bob, the group's admin, whose reports the test posts through SetLocation
    public class TrackingTests
    {
        /// <summary>
        /// Bob's password; CreateGroupAsync copies it to Anna, so both use it.
        /// </summary>
        const string Pw = "pw";
        /// <summary>
        /// The group code the service gave in Start; every request in these tests uses it.
        /// </summary>
        string code;
        TrackerMainPage main;
        /// <summary>
        /// Held as object and used through reflection only; Started fills it.
        /// </summary>
        object receiver;
        DateTime bobAtUpdate; // Bob's LastSeen when the receiver last announced its users

        // Bob made the group in the cloud and Anna (premium unless told) joined it; her phone holds what the join flow stores
        async Task Start(int subscription = 1, params AlertDto[] alerts)
        {
            // SubscriptionType 1 is the premium case and 0 the free case, as the alerts test
            // shows; CreateGroupAsync also gives Bob a new mail address and gives Anna the group
            // code.
            code = await TestApp.CreateGroupAsync(new UserDto { GroupPassword = Pw, UserName = "Bob", AdminUser = true, MySymbol = "blue_MarkerB.png" },
                new UserDto { UserName = "Anna", MySymbol = "red_MarkerA.png", SubscriptionType = subscription });
            // Home at 60, 24 with a 100 m range; Report(60, 24) falls inside it.
            await TestApp.PostJson("SetPlace", new PlaceDto { GroupCode = code, GroupPassword = Pw, UserName = "Anna", PlaceName = "Home", Latitude = 60, Longitude = 24, Range = 100, RandomId = "1" });
            // No coordinates are posted for Around Me; the tests find Bob there when he reports
            // close to Anna's own position.
            await TestApp.PostJson("SetPlace", new PlaceDto { GroupCode = code, GroupPassword = Pw, UserName = "Anna", PlaceName = "Around Me", Range = 500, RandomId = "2" });
            foreach (var a in alerts)
            {
                (a.GroupCode, a.GroupPassword, a.UserName, a.AlertUser, a.RandomId) = (code, Pw, "Anna", "Bob", Guid.NewGuid().ToString("N"));
                await TestApp.PostJson("AddAlert", a);
            }
            // A battery level of 0.5 makes Anna's own reports carry 50.
            await TestApp.StartAsync(TestApp.JoinedSystemInfo(code, Pw, "Anna"), new Location(61, 25), 0.5);
            await Started();
        }

        // the app on Anna's phone is tracking
        async Task Started()
        {
            // Cleared, so a value recorded before a restart cannot satisfy a wait that comes after
            // it.
            bobAtUpdate = default;
            main = await TestApp.WaitPage<TrackerMainPage>();
            // Waits for both the alarm and the receiver; the assignment inside the condition keeps
            // the receiver.
            Assert.True(await TestApp.WaitFor(() => TestApp.Alarm() != null && (receiver = TestApp.Get<object>(main, "myLocationReceiver")) != null));
            // The handler takes no arguments and records Bob's LastSeen each time the receiver
            // announces its users.
            receiver.GetType().GetEvent("UsersUpdated").AddEventHandler(receiver, new Action(() => bobAtUpdate = Bob().LastSeen));
        }

        /// <summary>
        /// The receiver's public Users field, read through reflection and cast to a list.
        /// </summary>
        List<UserInfo> Users() => (List<UserInfo>)receiver.GetType().GetField("Users").GetValue(receiver);
        /// <summary>
        /// A blank UserInfo while Bob is not yet known, so LastSeen stays at its default and no
        /// wait is met by mistake.
        /// </summary>
        UserInfo Bob() => Users().FirstOrDefault(u => u.UserName == "Bob") ?? new UserInfo();

        // Bob's phone reports, then Anna's alarm fires; returns when Anna's phone has read and processed that report
        async Task Report(double lat, double lon, int battery = 80, bool moving = false, bool inUse = false, bool press = false, double minutesAgo = 0)
        {
            // minutesAgo moves the report's time into the past; 60 gives a report an hour old.
            var time = DateTime.UtcNow.AddMinutes(-minutesAgo);
            await TestApp.PostJson("SetLocation", new LocationDto { GroupCode = code, GroupPassword = Pw, UserName = "Bob", Latitude = lat, Longitude = lon, Altitude = 12,
                Battery = battery, Moving = moving, InUse = inUse, PressAlert = press, AlertType = "", GpsOk = true, Time = time });
            await TestApp.FireAlarm();
            // The recorded LastSeen has to match this report's time, taken as local time, to
            // within 1 ms; only reading this report satisfies that.
            Assert.True(await TestApp.WaitFor(() => Math.Abs((bobAtUpdate - time.ToLocalTime()).TotalMilliseconds) < 1), "report not read");
            Assert.Empty(Handset.Errors);
        }

        async Task<T> OpenForBob<T>(string button) where T : Page
        {
            // The pages about one user act on the user selected in the main list, so Bob is picked
            // first.
            await TestApp.SelectUser(main, "Bob");
            return await TestApp.Open<T>(main, button);
        }

        // Anna's latest report in the cloud, once cond holds (null if it does not)
        Task<LocationDto> AnnaReport(Func<LocationDto, bool> cond) => TestApp.WaitReport(code, Pw, "Anna", cond);

        /// <summary>
        /// Takes the same lock as the Handset.Log handlers, which add to the list from the phone's
        /// threads.
        /// </summary>
        static bool Logged(List<string> log, Func<List<string>, bool> cond) { lock (log) return cond(log); }

        [Fact]
        public async Task MinuteTickPostsPositionAndUpdatesTheList()
        {
            var log = new List<string>();
            // Every phone log line is captured; the finally block puts Console.WriteLine back for
            // the other tests.
            Handset.Log = s => { lock (log) log.Add(s); Console.WriteLine(s); };
            try
            {
                await Start();
                await Report(60.1, 24);
                // Bob's line in the list shows the battery of 80 % that he reported.
                Assert.True(await TestApp.WaitFor(() => TestApp.ListItems<UserView>(main).Any(v => v.UserName == "Bob" && v.GeneralInfo.Contains("80 %"))));
                // Anna's own report carries her position and the 50 that comes from the 0.5
                // battery level.
                Assert.NotNull(await AnnaReport(l => (l.Latitude, l.Longitude, l.Battery) == (61.0, 25.0, 50)));
                Assert.True(Logged(log, g => g.Any(l => l.Contains("wake lock released"))));

                // Settings' tracking off: the report carries no position; the screen turned on before the tick holds the
                // wake lock no longer than the tick
                await TestApp.PostJson("SetOperationalMode", new UserDto { GroupCode = code, GroupPassword = Pw, UserName = "Anna", Reserved1 = "000" });
                Handset.ScreenOn();
                await Report(60.1, 24);
                Assert.NotNull(await AnnaReport(l => l.Latitude == 0));
                // The latest wake lock line has to say released.
                Assert.True(await TestApp.WaitFor(() => Logged(log, g => g.Last(l => l.Contains("wake lock")).Contains("released"))));
            }
            finally { Handset.Log = Console.WriteLine; }
        }

        [Fact]
        public async Task AlertSettingsAreSavedForPremiumAndRefusedForFree()
        {
            using var net = new FlakyNetwork();
            await Start();
            // alerts that do not load are told, and Back leaves the page
            net.Failing = "GetAlerts/";
            var page = await OpenForBob<AlertList2>("AlertsButton");
            await TestApp.Answer("OK", "Network error");
            await TestApp.Tap(page, "Back");
            await TestApp.WaitPage<TrackerMainPage>();
            net.Failing = null;

            page = await OpenForBob<AlertList2>("AlertsButton");
            // Waits until the alerts and the place list have loaded, before any switch is touched.
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<Label>(page, "batterytext1").Text == "Battery alert" && TestApp.Get<ListView>(page, "placeAlertView").ItemsSource != null));
            // Turning the battery switch on opens the SetName popup, and the limit is typed into
            // Num1.
            async Task Limit(string text)
            {
                await TestApp.Run(() => TestApp.Get<Switch>(page, "battery1").IsToggled = true);
                var popup = await TestApp.WaitPopup<SetName>();
                await TestApp.Type(popup, "Num1", text);
                await TestApp.Tap(popup, "OK");
            }
            // 20.5 is refused with the range message, and 20 is then accepted.
            await Limit("20.5");
            await TestApp.Answer("OK", "between 1....90%");
            await Limit("20");
            await TestApp.Run(() =>
            {
                foreach (var name in new[] { "alert1", "movestarted", "usestarted", "useended" }) TestApp.Get<Switch>(page, name).IsToggled = true;
                // The place alert is chosen by selecting the "Home: Arrive" row.
                TestApp.ListItems<PlaceView>(page, "placeAlertView").First(p => p.Description == "Home: Arrive").IsSelected = true;
            });
            // The alerts are saved when the page is left with Back.
            await TestApp.Tap(page, "Back");
            await TestApp.WaitPage<TrackerMainPage>();
            var saved = await TestApp.GetJson<List<AlertDto>>($"GetAlerts/{code}/{Pw}/Anna/Bob");
            // Each alert as type:detail:limit:place, sorted ordinally; the two use switches give
            // the single "Start/end use" alert, movestarted alone gives "Start moving", the limit
            // 20 gives "Battery alert::20:", and the Home row gives "Enter notification" for Home.
            Assert.Equal(new[] { "Activity notification:Start/end use:0:", "Battery alert::20:", "Button/shake alert::0:", "Move notification:Start moving:0:", "Place notification:Enter notification:0:Home" },
                saved.Select(a => $"{a.AlertMainType}:{a.AlertDetailType}:{a.AlertBatteryLimit}:{a.PlaceName}").OrderBy(s => s, StringComparer.Ordinal));

            // read back, and the battery alert taken off
            page = await OpenForBob<AlertList2>("AlertsButton");
            // The label shows the saved limit, and the switches are set again from what was
            // stored.
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<Label>(page, "batterytext1").Text == "Battery alert (20%)" && TestApp.Get<Switch>(page, "alert1").IsToggled));
            await TestApp.Run(() => TestApp.Get<Switch>(page, "battery1").IsToggled = false);
            await TestApp.Tap(page, "Back");
            await TestApp.WaitPage<TrackerMainPage>();
            Assert.DoesNotContain(await TestApp.GetJson<List<AlertDto>>($"GetAlerts/{code}/{Pw}/Anna/Bob"), a => a.AlertMainType == "Battery alert");

            // FREE: refused, asked once for all the changes; with Yes the Subscription page comes, and back from it the list closes too
            await Start(subscription: 0);
            // "No" first, then "Yes", each on a fresh visit to the page.
            foreach (var answer in new[] { "No", "Yes" })
            {
                page = await OpenForBob<AlertList2>("AlertsButton");
                Assert.True(await TestApp.WaitFor(() => TestApp.Get<ListView>(page, "placeAlertView").ItemsSource != null));
                await TestApp.Run(() => { TestApp.Get<Switch>(page, "alert1").IsToggled = true; TestApp.Get<Switch>(page, "movestarted").IsToggled = true; });
                await TestApp.Tap(page, "Back");
                await TestApp.Answer(answer, "FREE version");
                // One question covers both changes: no second dialog comes within 1 s, and the
                // answer names the failing round.
                Assert.False(await TestApp.WaitFor(() => Handset.PendingDialog != null, 1000), answer);
                if (answer == "Yes")
                {
                    await TestApp.WaitPage<Subscription>();
                    await TestApp.Back();
                }
                await TestApp.WaitPage<TrackerMainPage>();
            }
            // Neither answer saved any alert.
            Assert.Empty(await TestApp.GetJson<List<AlertDto>>($"GetAlerts/{code}/{Pw}/Anna/Bob"));
        }

        [Fact]
        public async Task EachAlertIsRaisedOnceLoggedAndNotified()
        {
            // Six alerts for Bob: battery under 20, button or shake, start and end of moving,
            // start and end of use, entering and leaving Home, and entering Around Me.
            await Start(1,
                new AlertDto { AlertMainType = "Battery alert", AlertDetailType = "", PlaceName = "", AlertBatteryLimit = 20 },
                new AlertDto { AlertMainType = "Button/shake alert", AlertDetailType = "", PlaceName = "" },
                new AlertDto { AlertMainType = "Move notification", AlertDetailType = "Start/end moving", PlaceName = "" },
                new AlertDto { AlertMainType = "Activity notification", AlertDetailType = "Start/end use", PlaceName = "" },
                new AlertDto { AlertMainType = "Place notification", AlertDetailType = "Enter and leave notification", PlaceName = "Home" },
                new AlertDto { AlertMainType = "Place notification", AlertDetailType = "Enter notification", PlaceName = "Around Me" });
            await Report(60.1, 24);                                                      // first report: nothing to tell
            await Report(60, 24, battery: 15, moving: true, inUse: true, press: true);  // at Home
            await Report(60, 24, battery: 15, moving: true, inUse: true);
            await Report(61.001, 25);                                                    // around Anna (61, 25)
            await Report(61.001, 25);
            // Nine notifications in all: the second report raises battery, press, moving, use and
            // arriving at Home. The third repeats the same values and raises nothing. The fourth
            // leaves Home, arrives at Around Me and stops moving and use. The fifth repeats the
            // fourth.
            var expected = new[] { "Bob : LOW BATTERY ALERT!!!", "Bob : ALERT RECEIVED!!!", "Bob : PHONE MOVING STARTED!", "Bob : PHONE USE STARTED!",
                "Bob arrived to Home", "Bob left from Home", "Bob arrived to Around Me", "Bob : PHONE MOVING STOPPED!", "Bob : PHONE USE STOPPED!" };
            // The count rules out any extra notification about Bob.
            Assert.Equal(expected.Length, Handset.Notifications.Count(n => n.Contains("Bob")));
            foreach (var text in expected)
                Assert.Single(Handset.Notifications, n => n.EndsWith(text));
            // The last alert was the button press, and the last notification the arrival at Around
            // Me.
            Assert.Equal(("Button/shake alert", true), (Bob().LastAlertType, Bob().LastNotificationType.StartsWith("Arrived to Around Me")));
        }

        [Fact]
        public async Task AlertHistoryShowsAnAlertOnTheMap()
        {
            await Start(1, new AlertDto { AlertMainType = "Battery alert", AlertDetailType = "", PlaceName = "", AlertBatteryLimit = 20 });
            // A battery of 10 lies under the limit of 20, so this report raises the alert at 60.3.
            await Report(60.3, 24.3, battery: 10);
            // A later report moves Bob away, so the map has to show where the alert was raised.
            await Report(60.5, 24.5);
            var history = await OpenForBob<AlertHistory>("AlertHistoryButton");
            await TestApp.Run(() => TestApp.Get<TimePicker>(history, "startTimePicker").Time = TimeSpan.Zero);
            await TestApp.Click(history, "OkButton");
            var list = await TestApp.WaitPage<AlertHistoryList>();
            var views = await TestApp.Run(() => TestApp.ListItems<UserView>(list).ToList());
            Assert.Equal("Bob : LOW BATTERY ALERT!!!", Assert.Single(views).GeneralInfo);
            await TestApp.Run(() => TestApp.Get<ListView>(list, "listView").SelectedItem = views[0]);
            var map = await TestApp.WaitPage<MapPage>();
            // The map shows the single position of the alert, not Bob's latest one.
            Assert.Equal(60.3, (await TestApp.Run(() => TestApp.Get<CustomMap>(map, "customMap").Latitudes)).Single());
            // Opening the alert on the map leaves the main page's Bob unchanged.
            Assert.Equal(60.5, Bob().Latitude); // the main page's Bob stays where he reported
        }

        [Fact]
        public async Task LocationHistoryShowsTheRoute()
        {
            await Start();
            await Report(60.1, 24);
            await Report(60.2, 24);
            var history = await OpenForBob<LocationHistory>("LocationHistoryButton");
            // With the picker's initial start time the history is empty, as the dialog says.
            await TestApp.Click(history, "OkButton");
            await TestApp.Answer("Ok", "No locations found.");
            await TestApp.Run(() => TestApp.Get<TimePicker>(history, "startTimePicker").Time = TimeSpan.Zero);
            await TestApp.Click(history, "OkButton");
            var map = await TestApp.WaitPage<MapPage>();
            var route = await TestApp.Run(() => TestApp.Get<CustomMap>(map, "customMap"));
            Assert.Equal(2, route.MapShowType);
            // The route has both reports in the order they were posted.
            Assert.Equal(new[] { 60.1, 60.2 }, route.Latitudes);

            // restarted, the phone reads Bob's latest report again and does not log it twice
            await TestApp.StartAsync(position: new Location(61, 25), dataDir: Handset.DataDir);
            await Started();
            await TestApp.FireAlarm();
            // Bob's latest report is read again after the restart.
            Assert.True(await TestApp.WaitFor(() => Bob().LastSeen == bobAtUpdate && bobAtUpdate != default));
            // Bob's LocationLog has two rows, one for each report; reading the report again added
            // none.
            Assert.Equal(2, await DependencyService.Get<DependencyServices.ISQLiteDb>().GetConnection().Table<LocationLog>().CountAsync(l => l.UserName == "Bob"));
        }

        [Fact]
        public async Task DetailsOfAFreshAndAnOldReport()
        {
            await Start();
            // A report an hour old shows LastSeenAlert, and a fresh one shows LastSeen.
            foreach (var old in new[] { true, false })
            {
                await Report(60.1, 24, minutesAgo: old ? 60 : 0);
                var details = await OpenForBob<DetailReport>("DetailsButton");
                var shown = await TestApp.Run(() => (TestApp.Get<Label>(details, "LastSeenAlert").IsVisible, TestApp.Get<Label>(details, "LastSeen").IsVisible,
                    TestApp.Get<Label>(details, "Status").Text, TestApp.Get<Label>(details, "Battery1").Text, TestApp.Get<Label>(details, "Lastalert").Text));
                Assert.Equal((old, !old, "Not moving", "80 %", "No alerts yet"), shown);
                await TestApp.Back();
                await TestApp.WaitPage<TrackerMainPage>();
            }
        }

        [Fact]
        public async Task AndroidBackgroundParts()
        {
            var log = new List<string>();
            Handset.Log = s => { lock (log) log.Add(s); Console.WriteLine(s); };
            try
            {
                await Start();
                // ScreenListener: a shake with the screen off is no alert; with it on it is (ForegroundService), as is the notification button (AlertPressed)
                Assert.NotNull(await AnnaReport(l => true));
                Handset.ScreenOff();
                await Handset.Shake();
                // Gives the shake time to be reported, if it were to be.
                await Task.Delay(500);
                Assert.False((await AnnaReport(l => true)).PressAlert);
                Handset.ScreenOn();
                await Handset.Shake();
                Assert.NotNull(await AnnaReport(l => l.PressAlert));
                // The shake's press time; the notification button must bring a newer one.
                var pressed = (await AnnaReport(l => true)).PressTime;
                Handset.PressNotificationAction();
                Assert.NotNull(await AnnaReport(l => l.PressTime > pressed));

                // the accelerometer (ForegroundService): a reading that differs, over 20 s after the last use, is phone use in the next report
                await Task.Delay(20000);
                // Two readings that differ by 0.2 on the first axis.
                await TestApp.Run(() => { Accelerometer.Read(0, 0, 1); Accelerometer.Read(0.2, 0, 1); });
                await TestApp.FireAlarm();
                Assert.NotNull(await AnnaReport(l => l.InUse));

                // ShutdownReceiver ends the service and its alarm; RestartReceiver starts it again
                Handset.Shutdown();
                // The alarm is gone and the phone logged the service's stop.
                Assert.True(await TestApp.WaitFor(() => TestApp.Alarm() == null && Logged(log, g => g.Contains("[phone] service stopped: ForegroundService"))));
                var restart = typeof(zenneTo.Droid.MainActivity).Assembly.GetType("zenneTo.Droid.RestartReceiver");
                // An explicit intent to the RestartReceiver class, found by its name in the
                // Android assembly.
                await TestApp.Run(() => Android.App.Application.Context.SendBroadcast(new Intent(Android.App.Application.Context, restart)));
                // Two starts are logged: the first one at boot and the one after the restart.
                Assert.True(await TestApp.WaitFor(() => Logged(log, g => g.Count(l => l == "[phone] service started: ForegroundService") == 2)));

                // BootReceiver starts the app on a phone's boot
                Handset.Boot(TestApp.NewDataDir());
                Handset.BootCompleted();
                Assert.True(await TestApp.WaitFor(() => Handset.CurrentActivity is zenneTo.Droid.MainActivity && Handset.ShownPage != null));
            }
            finally { Handset.Log = Console.WriteLine; }
        }
    }
}
