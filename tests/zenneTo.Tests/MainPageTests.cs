using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Phone;
using SQLite;
using Xamarin.Forms;
using Xunit;
using zenneTo.Dtos;
using zenneTo.Models;

namespace zenneTo.Tests
{
    // [main]: the main page and the group-setup, settings, subscription and exit jobs, through the app's own pages
    public class MainPageTests
    {
        const string Pw = "pw";

        static T Find<T>(Element e, Func<T, bool> f) where T : Element
            => e is T t && f(t) ? t : ((IElementController)e).LogicalChildren.Select(c => Find(c, f)).FirstOrDefault(x => x != null);

        static Task Tap(Element page, string text) => TestApp.Run(() => ((IButtonController)Find<Button>(page, b => b.Text == text)).SendClicked());

        // the button opens a SetName popup; the text is typed there and OK pressed
        static async Task Enter(Page page, string button, string text)
        {
            await TestApp.Click(page, button);
            var popup = await TestApp.WaitPopup<SetName>();
            await TestApp.Run(() => { var e = TestApp.Get<Entry>(popup, "Name1"); (e.IsVisible ? e : TestApp.Get<Entry>(popup, "Num1")).Text = text; });
            await Tap(popup, "OK");
            Assert.True(await TestApp.WaitFor(() => !Handset.Popups.Contains(popup)));
        }

        static async Task Label(Page page, string name, string text)
            => Assert.True(await TestApp.WaitFor(() => TestApp.Get<Label>(page, name).Text == text), $"{name}: {TestApp.Get<Label>(page, name).Text}");

        static Task<bool> Lists(TrackerMainPage main, params string[] names)
            => TestApp.WaitFor(() => names.All(n => ((IEnumerable<UserView>)TestApp.Get<ListView>(main, "listView").ItemsSource).Any(v => v.UserName == n)));

        static async Task<UserDto> CloudUser(string code, string name, Func<UserDto, bool> until = null)
        {
            for (var i = 0; ; i++)
            {
                var user = (await TestApp.GetJson<List<UserDto>>($"GetUsers/{code}/{Pw}")).Find(u => u.UserName == name);
                if (until == null || until(user) || i == 100) return user;
                await Task.Delay(100);
            }
        }

        // a group made in the cloud by its admin Bob (admin code 4242)
        static async Task<string> Group(int subscription = 0, string member = null)
        {
            var mail = Guid.NewGuid().ToString("N") + "@mail.example";
            await TestApp.PostJson("SetUser", new UserDto { GroupPassword = Pw, UserName = "Bob", MailAddress = mail, AdminUser = true, MySymbol = "red_MarkerB.png", GroupSize = 4242, SubscriptionType = subscription });
            var code = (await TestApp.GetJson<ResultDto>($"GetGroupCode/{mail}/Bob/{Pw}")).Result;
            if (member != null)
                await TestApp.PostJson("SetUser", new UserDto { GroupCode = code, GroupPassword = Pw, UserName = member, MySymbol = "red_MarkerA.png", SubscriptionType = 1 });
            return code;
        }

        // the phone of a user who set up earlier (the SystemInfo the setup pages store), app started
        static async Task<TrackerMainPage> Phone(string code, string user, string dataDir = null, bool paid = false)
        {
            Handset.Boot(dataDir ?? Path.Combine(Path.GetTempPath(), "zenneto-tests", Guid.NewGuid().ToString("N")));
            if (paid)
                Plugin.InAppBilling.InAppBillingImplementation.Purchases.Add(new Plugin.InAppBilling.Abstractions.InAppBillingPurchase { ProductId = "zenneto_gold" });
            if (dataDir == null)
                using (var db = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "s234.db5"), true))
                {
                    db.CreateTable<SystemInfo>(); db.CreateTable<AlertLog>(); db.CreateTable<LocationLog>();
                    db.Insert(new SystemInfo { GroupCode = code, GroupPassword = Pw, UserName = user, TrackedUser = true, GroupSize = 3 });
                }
            await Handset.Run(() => new AndroidStartup());
            var main = await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<object>(main, "myAlertController") != null));
            return main;
        }

        static async Task<T> Open<T>(Page page, string button) where T : Page
        {
            await TestApp.Click(page, button);
            return await TestApp.WaitPage<T>();
        }

        [Fact]
        public async Task CreateGroup()
        {
            await TestApp.StartAsync();
            var page = await Open<NewSystem>(await TestApp.WaitPage<Presentation>(), "butt1");
            await Enter(page, "username1", "9Lives");
            await Label(page, "label3", "First letter of name must be English alphabet (A...Z)");
            await Enter(page, "username1", "Anna");
            await Enter(page, "mailaddress", "anna.mail.example");
            await Label(page, "label3", "Please give valid email address!");
            await Enter(page, "mailaddress", "anna@mail.example");
            await TestApp.Click(page, "OkButton");
            await Label(page, "label3", "You need to agree to the Terms of Service");
            await TestApp.Run(() => TestApp.Get<CheckBox>(page, "license").IsChecked = true);
            await TestApp.Click(page, "OkButton");

            var code = (await TestApp.WaitDialog("Group code is: ")).Title.Substring(15);
            await TestApp.Answer("OK");
            var main = await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await Lists(main, "Anna"));
            await Label(main, "label1", "Group code: " + code + "   User: Anna");
            Assert.Equal("Anna", (await TestApp.GetJson<ResultDto>("GetGroupAdmin/" + code)).Result);
        }

        [Fact]
        public async Task JoinGroup()
        {
            var code = await Group();
            await TestApp.StartAsync();
            var page = await Open<ExistingUser>(await TestApp.WaitPage<Presentation>(), "join1");
            await Enter(page, "groupcode", "nosuchcode");
            await Enter(page, "username", "Bob");
            await TestApp.Run(() => TestApp.Get<CheckBox>(page, "license").IsChecked = true);
            await TestApp.Click(page, "OkButton");
            await TestApp.Answer("OK", "Group code is not valid");

            await Enter(page, "groupcode", code.ToLower());
            await TestApp.Click(page, "OkButton");
            await Label(page, "label3", "There is already user with this name in the group. Ask group admin to delete user or use other name!");

            await Enter(page, "username", "Ben");
            await TestApp.Click(page, "OkButton");
            var main = await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await Lists(main, "Ben", "Bob"));
            var ben = await CloudUser(code, "Ben");
            Assert.Equal("blue_MarkerB.png", ben.MySymbol); // B is taken in red
            Assert.False(ben.AdminUser);
        }

        [Fact]
        public async Task RestoreAdmin()
        {
            var code = await Group();
            await TestApp.StartAsync();
            var page = await Open<RestoreSubscription>(await TestApp.WaitPage<Presentation>(), "restore1");
            await Enter(page, "groupcode", code);
            await Enter(page, "username", "Bob");
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<object>(page, "receivedPassword") != null)); // the admin's name checked
            await Enter(page, "admic", "1234");
            await Label(page, "label3", "Admin code not valid. Code can be found from mail sent when group was created.");
            await Enter(page, "admic", "4242");
            await Label(page, "label3", "");
            await TestApp.Run(() => TestApp.Get<CheckBox>(page, "license").IsChecked = true);
            await TestApp.Click(page, "OkButton");

            var main = await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await Lists(main, "Bob"));
            await Label(main, "label1", "Group code: " + code + "   User: Bob");
        }

        [Fact]
        public async Task SettingsAndPasswordProtection()
        {
            var code = await Group(member: "Anna");
            var main = await Phone(code, "Anna");
            var settings = await Open<Settings>(main, "SettingsButton");
            await TestApp.Run(() =>
            {
                TestApp.Get<CheckBox>(settings, "onlyalerts").IsChecked = true;
                TestApp.Get<CheckBox>(settings, "passprotection").IsChecked = true;
            });
            await Tap(settings, "Back");
            var anna = await CloudUser(code, "Anna", u => u.PasswordProtect);
            Assert.Equal("010", anna.Reserved1);
            Assert.True(anna.PasswordProtect);

            main = await Phone(code, "Anna", Handset.DataDir); // the next start
            var password = await Open<PasswordProtection>(main, "SettingsButton");
            Task Type(string text) => TestApp.Run(() => { var e = TestApp.Get<Entry>(password, "Password"); e.Text = text; ((IEntryController)e).SendCompleted(); });
            await Type("ABCDEFGHIJ");
            await Label(password, "label1", "Incorrect password!");
            await Type(code.ToLower());
            settings = await TestApp.WaitPage<Settings>();
            Assert.True(await TestApp.Run(() => !TestApp.Get<CheckBox>(settings, "tracking").IsChecked
                && TestApp.Get<CheckBox>(settings, "onlyalerts").IsChecked && TestApp.Get<CheckBox>(settings, "passprotection").IsChecked));
        }

        [Fact]
        public async Task Subscription()
        {
            var code = await Group(subscription: 1);
            var main = await Phone(code, "Bob");
            Assert.Equal(0, (await CloudUser(code, "Bob", u => u.SubscriptionType == 0)).SubscriptionType); // the store has no purchase: FREE

            var page = await Open<Subscription>(await Open<Settings>(main, "SettingsButton"), "ManageButton");
            await Label(page, "label1", "Current subsrcription : FREE");
            await TestApp.Click(page, "CancelButton"); // subscribe: the store refuses
            await TestApp.WaitPage<TrackerMainPage>();
            Assert.Equal(0, (await CloudUser(code, "Bob")).SubscriptionType);

            await TestApp.PostJson("SetSubscriptionMode", new UserDto { GroupCode = code, GroupPassword = Pw, UserName = "Bob", SubscriptionType = 1 });
            main = await Phone(code, "Bob", Handset.DataDir, paid: true);
            page = await Open<Subscription>(await Open<Settings>(main, "SettingsButton"), "ManageButton");
            await Label(page, "label1", "Current subsrcription : PREMIUM");
            var console = Console.Out;
            var shown = new StringWriter();
            var writer = TextWriter.Synchronized(shown);
            Console.SetOut(writer);
            try
            {
                await TestApp.Click(page, "CancelButton");
                await TestApp.Answer("YES", "Google Play store");
                Assert.True(await TestApp.WaitFor(() => { lock (writer) return shown.ToString().Contains("launcher opens: https://play.google.com/store/account/subscriptions"); }));
            }
            finally { Console.SetOut(console); }
        }

        [Fact]
        public async Task Exit()
        {
            var main = await Phone(await Group(), "Bob");
            await TestApp.Click(main, "ExitButton");
            await Tap(await TestApp.WaitPopup<OkDialog>(), "OK");
            Assert.True(await TestApp.WaitFor(() => Handset.Finished));
        }
    }
}
