using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Phone;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zenneTo.Tests
{
    /// <summary>Boots the app on the phone stand-in against the server stand-in, and drives it as a user would.</summary>
    public static class TestApp
    {
        public static readonly string Url;
        public static readonly HttpClient Http = new HttpClient();

        static TestApp()
        {
            var port = FreePort();
            Url = $"http://127.0.0.1:{port}/api/";
            Environment.SetEnvironmentVariable("ZENNETO_URL", Url);
            var server = Assembly.Load("Server").EntryPoint;
            new Thread(() => server.Invoke(null, new object[] { new[] { "--urls", $"http://127.0.0.1:{port}" } })) { IsBackground = true }.Start();
            for (var i = 0; i < 100 && !Up(); i++)
                Thread.Sleep(100);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool Up()
        {
            try { Http.GetAsync(Url + "GetGroupAdmin/x").Wait(); return true; } catch (Exception) { return false; }
        }

        /// <summary>A new folder for a phone's data.</summary>
        public static string NewDataDir() => Path.Combine(Path.GetTempPath(), "zenneto-tests", Guid.NewGuid().ToString("N"));

        /// <summary>A fresh phone with its own data folder (with dataDir: that phone again, its data kept), at position with
        /// that battery (with paid: the gold subscription bought), and the app started on it as the phone starts it.</summary>
        public static async Task StartAsync(Models.SystemInfo stored = null, Location position = null, double battery = 1.0, string dataDir = null, bool paid = false)
        {
            Handset.Boot(dataDir ?? NewDataDir());
            Geolocation.Location = position;
            Battery.ChargeLevel = battery;
            if (paid)
                Plugin.InAppBilling.InAppBillingImplementation.Purchases.Add(new Plugin.InAppBilling.Abstractions.InAppBillingPurchase { ProductId = "zenneto_gold" });
            if (stored != null)
            {
                var db = new SQLite.SQLiteAsyncConnection(Path.Combine(Handset.DataDir, "Documents", "s234.db5"), true);
                await db.CreateTableAsync<Models.SystemInfo>();
                await db.CreateTableAsync<Models.AlertLog>();
                await db.CreateTableAsync<Models.LocationLog>();
                await db.InsertAsync(stored);
            }
            await Handset.Run(() => new AndroidStartup());
            Assert.True(await WaitFor(() => Handset.ShownPage != null), "no page shown");
        }

        /// <summary>Sets up a group on the service (the first name its admin, the others members), stores this phone's
        /// group setup as NewSystem/ExistingUser store it, for the first name, and starts the app at position on its main page.</summary>
        public static async Task<Models.SystemInfo> StartInGroupAsync(Location position, params string[] users)
        {
            var password = Guid.NewGuid().ToString("N").Substring(0, 20);
            var dtos = users.Select((user, i) => new Dtos.UserDto
            {
                GroupPassword = password, UserName = user, MyColor = i, MySymbol = new[] { "red", "blue", "green" }[i % 3] + "_Marker" + user.ToUpper()[0] + ".png",
                TrackedUser = true, MonitorUser = true, AdminUser = i == 0, GroupSize = 12345, GroupSizeUpdated = 5, Reserved1 = "", Reserved2 = ""
            }).ToArray();
            var info = new Models.SystemInfo { GroupCode = await CreateGroupAsync(dtos[0], dtos.Skip(1).ToArray()), GroupPassword = password, UserName = users[0],
                TrackedUser = true, MonitorUser = true, LastLocationRead = DateTime.Now, GroupSize = 3 };
            await StartAsync(info, position);
            return info;
        }

        /// <summary>A group made on the service by its admin (with a new mail address), the members joined; returns its code.</summary>
        public static async Task<string> CreateGroupAsync(Dtos.UserDto admin, params Dtos.UserDto[] members)
        {
            admin.MailAddress = Guid.NewGuid().ToString("N") + "@mail.example";
            await PostJson("SetUser", admin);
            var code = (await GetJson<Dtos.ResultDto>($"GetGroupCode/{admin.MailAddress}/{admin.UserName}/{admin.GroupPassword}")).Result;
            foreach (var member in members)
            {
                (member.GroupCode, member.GroupPassword) = (code, admin.GroupPassword);
                await PostJson("SetUser", member);
            }
            return code;
        }

        /// <summary>The group setup ExistingUser stores on the phone of a user who joined.</summary>
        public static Models.SystemInfo JoinedSystemInfo(string groupCode, string password, string userName)
            => new Models.SystemInfo { GroupCode = groupCode, GroupPassword = password, UserName = userName, TrackedUser = true, GroupSize = 3 };

        public static async Task<T> WaitPage<T>() where T : Page
        {
            Assert.True(await WaitFor(() => Handset.ShownPage is T), $"{typeof(T).Name} not shown; shown: {Handset.ShownPage?.GetType().Name}");
            return (T)Handset.ShownPage;
        }

        public static async Task<T> WaitPopup<T>() where T : PopupPage
        {
            Assert.True(await WaitFor(() => Handset.Popups.LastOrDefault() is T), $"popup {typeof(T).Name} not shown");
            return (T)Handset.Popups.Last();
        }

        public static async Task<Dialog> WaitDialog(string part = null)
        {
            Assert.True(await WaitFor(() => Handset.PendingDialog is Dialog d && (part == null || (d.Title + " " + d.Message).Contains(part))),
                $"no dialog with '{part}'; pending: {Handset.PendingDialog?.Title} {Handset.PendingDialog?.Message}");
            return Handset.PendingDialog;
        }

        public static async Task Answer(string button, string part = null)
        {
            await WaitDialog(part);
            Handset.Answer(button);
        }

        /// <summary>A named element of a page (its x:Name).</summary>
        public static T Get<T>(object page, string name) where T : class
            => Handset.Named<T>((Element)page, name) ?? throw new ArgumentException($"{page.GetType().Name} has no {name}");

        public static Task Click(object page, string name) => Run(() => Get<IButtonController>(page, name).SendClicked());

        public static Task Type(object page, string name, string text) => Run(() => Get<InputView>(page, name).Text = text);

        public static T Find<T>(Element element, Func<T, bool> match) where T : Element => Handset.Find(element, match);

        /// <summary>The user presses the button that shows this text.</summary>
        public static Task Tap(Element page, string text) => Run(() => Find<Button>(page, b => b.Text == text).SendClicked());

        /// <summary>The button opens a SetName popup; the text is typed there and OK pressed.</summary>
        public static async Task Enter(Page page, string button, string text)
        {
            await Click(page, button);
            var popup = await WaitPopup<SetName>();
            await Run(() => { var e = Get<Entry>(popup, "Name1"); (e.IsVisible ? e : Get<Entry>(popup, "Num1")).Text = text; });
            await Tap(popup, "OK");
            Assert.True(await WaitFor(() => !Handset.Popups.Contains(popup)));
        }

        /// <summary>The button opens the page T.</summary>
        public static async Task<T> Open<T>(Page page, string button) where T : Page
        {
            await Click(page, button);
            return await WaitPage<T>();
        }

        /// <summary>The user presses the phone's back button.</summary>
        public static Task Back() => Handset.PressBack();

        /// <summary>What a page's ListView lists.</summary>
        public static IEnumerable<T> ListItems<T>(object page, string listName = "listView") => (IEnumerable<T>)Get<ListView>(page, listName).ItemsSource;

        /// <summary>The user picks a user in the main page's list (for the pages about one user).</summary>
        public static Task SelectUser(Page main, string userName)
            => Run(() => Get<ListView>(main, "listView").SelectedItem = ListItems<Models.UserView>(main).First(v => v.UserName == userName));

        /// <summary>The phone's tracking alarm (null when none is set).</summary>
        public static Android.App.PendingIntent Alarm()
            => ((Android.App.AlarmManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AlarmService)).Alarms.FirstOrDefault();

        /// <summary>The tracking alarm goes off.</summary>
        public static Task FireAlarm() => Run(() => Alarm().Send());

        /// <summary>The user's latest report on the service, read as the user reads the group's, polled until it satisfies
        /// until (null after 10 s; not on the phone's main thread: the request awaits).</summary>
        public static async Task<Dtos.LocationDto> WaitReport(string groupCode, string password, string userName, Func<Dtos.LocationDto, bool> until)
        {
            for (var i = 0; i < 100; i++, await Task.Delay(100))
                if ((await GetJson<List<Dtos.LocationDto>>($"GetLocations/{groupCode}/{password}/{userName}")).FirstOrDefault(l => l.UserName == userName) is Dtos.LocationDto l && until(l))
                    return l;
            return null;
        }

        public static Task Run(Action action) => Handset.Run(action);
        public static Task<T> Run<T>(Func<T> func) => Handset.Run(func);
        public static Task Run(Func<Task> func) => Handset.Run(func);
        public static Task<bool> WaitFor(Func<bool> cond, int ms = 15000) => Task.Run(() => Handset.WaitFor(cond, ms));

        public static async Task<T> GetJson<T>(string path)
            => JsonConvert.DeserializeObject<T>(await Http.GetStringAsync(Url + path));

        public static async Task PostJson(string path, object body)
            => (await Http.PostAsync(Url + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
    }
}
