using System;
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
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zenneTo.Tests
{
    /// <summary>Boots the app on the phone stand-in against the server stand-in, and drives it as a user would.</summary>
    public static class TestApp
    {
        public static readonly string Url;
        static readonly HttpClient http = new HttpClient();

        static TestApp()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/api/";
            Environment.SetEnvironmentVariable("ZENNETO_URL", Url);
            var server = Assembly.Load("Server").EntryPoint;
            new Thread(() => server.Invoke(null, new object[] { new[] { "--urls", $"http://127.0.0.1:{port}" } })) { IsBackground = true }.Start();
            for (var i = 0; i < 100 && !Up(); i++)
                Thread.Sleep(100);
        }

        static bool Up()
        {
            try { http.GetAsync(Url + "GetGroupAdmin/x").Wait(); return true; } catch (Exception) { return false; }
        }

        /// <summary>A fresh phone with its own data folder, and the app started on it as the phone starts it.</summary>
        public static async Task StartAsync(Models.SystemInfo stored = null)
        {
            Handset.Boot(Path.Combine(Path.GetTempPath(), "zenneto-tests", Guid.NewGuid().ToString("N")));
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
        /// group setup as NewSystem/ExistingUser store it, for the first name, and starts the app on its main page.</summary>
        public static async Task<Models.SystemInfo> StartInGroupAsync(params string[] users)
        {
            var password = Guid.NewGuid().ToString("N").Substring(0, 20);
            var mail = Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.example";
            var info = new Models.SystemInfo { GroupPassword = password, UserName = users[0], TrackedUser = true, MonitorUser = true, LastLocationRead = DateTime.Now, GroupSize = 3 };
            for (var i = 0; i < users.Length; i++)
            {
                await PostJson("SetUser", new Dtos.UserDto
                {
                    GroupCode = info.GroupCode, GroupPassword = password, UserName = users[i], MailAddress = mail, MyColor = i,
                    MySymbol = new[] { "red", "blue", "green" }[i % 3] + "_Marker" + users[i].ToUpper()[0] + ".png",
                    TrackedUser = true, MonitorUser = true, AdminUser = i == 0, GroupSize = 12345, GroupSizeUpdated = 5, Reserved1 = "", Reserved2 = ""
                });
                info.GroupCode ??= (await GetJson<Dtos.ResultDto>($"GetGroupCode/{mail}/{users[0]}/{password}")).Result;
            }
            await StartAsync(info);
            return info;
        }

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
            => ((Element)page).FindByName<T>(name)
               ?? (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page)
               ?? throw new ArgumentException($"{page.GetType().Name} has no {name}");

        public static Task Click(object page, string name) => Run(() => Get<IButtonController>(page, name).SendClicked());

        public static Task Type(object page, string name, string text) => Run(() => Get<InputView>(page, name).Text = text);

        public static Task Run(Action action) => Handset.Run(action);
        public static Task<T> Run<T>(Func<T> func) => Handset.Run(func);
        public static Task Run(Func<Task> func) => Handset.Run(func);
        public static Task<bool> WaitFor(Func<bool> cond, int ms = 15000) => Task.Run(() => Handset.WaitFor(cond, ms));

        public static async Task<T> GetJson<T>(string path)
            => JsonConvert.DeserializeObject<T>(await http.GetStringAsync(Url + path));

        public static async Task PostJson(string path, object body)
            => (await http.PostAsync(Url + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
    }
}
