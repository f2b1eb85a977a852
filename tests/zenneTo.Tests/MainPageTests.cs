/*
 * Runs the app end to end through its own pages: the three setup pages, the main page, settings
 * with password protection, the subscription page and exit. Each group is made in the cloud
 * service first (Group). A test then either starts a fresh app and fills in a setup page, or
 * starts a phone that already holds a joined setup (Phone). Steps go through TestApp, which types,
 * clicks, answers dialogs and waits for pages, and results are checked on labels, in the main
 * page's user list and in the users the service returns. FlakyNetwork and LateHandler change the
 * network to test how pages act on failed or late requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using zenneTo.Dtos;
using zenneTo.Models;

namespace zenneTo.Tests
{
    // The main page and the group setup, settings, subscription and exit, through the app's own pages
    public class MainPageTests
    {
        const string Pw = "pw";

        /// <summary>
        /// Fails unless the label shows exactly this text within TestApp.WaitFor; the failure
        /// message reads the label again, so it shows the text the label had when the wait ended.
        /// </summary>
        static async Task Label(Page page, string name, string text)
            => Assert.True(await TestApp.WaitFor(() => TestApp.Get<Label>(page, name).Text == text), $"{name}: {TestApp.Get<Label>(page, name).Text}");

        /// <summary>
        /// True once each name is a UserName among the main page's UserView items; with no names,
        /// All holds at once.
        /// </summary>
        static Task<bool> Lists(TrackerMainPage main, params string[] names)
            => TestApp.WaitFor(() => names.All(n => TestApp.ListItems<UserView>(main).Any(v => v.UserName == n)));

        /// <summary>
        /// Reads the group's users with the shared password and picks one by name, which is null if
        /// the name is absent. Without until, the first answer is returned. With it, the method
        /// reads again after 100 ms until until holds, and after the 101st read (i = 100, about ten
        /// seconds) it returns that user even if the condition never held.
        /// </summary>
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
        static Task<string> Group(int subscription = 0, string member = null)
            => TestApp.CreateGroupAsync(new UserDto { GroupPassword = Pw, UserName = "Bob", AdminUser = true, MySymbol = "red_MarkerB.png", GroupSize = 4242, SubscriptionType = subscription },
                member == null ? new UserDto[0] : new[] { new UserDto { UserName = member, MySymbol = "red_MarkerA.png", SubscriptionType = 1 } });

        // the phone of a user who set up earlier (the SystemInfo the setup pages store), app started
        static async Task<TrackerMainPage> Phone(string code, string user, string dataDir = null, bool paid = false)
        {
            // Without a data folder, a new phone gets the stored setup from JoinedSystemInfo. With
            // a folder, null is passed so the app reads what an earlier phone left there. The main
            // page is returned only once its myAlertController field is set.
            await TestApp.StartAsync(dataDir == null ? TestApp.JoinedSystemInfo(code, Pw, user) : null, dataDir: dataDir, paid: paid);
            var main = await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<object>(main, "myAlertController") != null));
            return main;
        }

        // the user opens a setup page, leaves it with the phone's back button and opens it again
        static async Task<(T Left, T Page)> Reopen<T>(string button) where T : Page
        {
            // The first page is kept as Left so LeftAlone can check that the page left by back did
            // nothing.
            var left = await TestApp.Open<T>(await TestApp.WaitPage<Presentation>(), button);
            await TestApp.Back();
            return (left, await TestApp.Open<T>(await TestApp.WaitPage<Presentation>(), button));
        }

        // the page that was left answered nothing (its name field stayed empty): one group setup stored, nothing broken
        static async Task LeftAlone(Page left, string nameField)
        {
            Assert.Equal("", await TestApp.Run(() => TestApp.Get<Button>(left, nameField).Text));
            // Exactly one SystemInfo row in the app's database: the one the second, finished page
            // stored.
            Assert.Single(await DependencyService.Get<DependencyServices.ISQLiteDb>().GetConnection().Table<SystemInfo>().ToListAsync());
            Assert.Empty(Handset.Errors);
        }

        // a network on which a save lands after the main page has read the group again
        class LateHandler : DelegatingHandler
        {
            public LateHandler() : base(new HttpClientHandler()) { }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
            {
                // Each request waits a second before it is sent; cancelling the token ends the
                // wait with an exception instead.
                await Task.Delay(1000, token);
                return await base.SendAsync(request, token);
            }
        }

        [Fact]
        public async Task CreateGroup()
        {
            await TestApp.StartAsync();
            var (left, page) = await Reopen<NewSystem>("butt1");
            await TestApp.Enter(page, "username1", "9Lives");
            // The checks come one at a time: a name that begins with a digit, then an address
            // without @, then the Terms of Service box left clear.
            await Label(page, "label3", "First letter of name must be English alphabet (A...Z)");
            await TestApp.Enter(page, "username1", "Anna");
            await TestApp.Enter(page, "mailaddress", "anna.mail.example");
            await Label(page, "label3", "Please give valid email address!");
            await TestApp.Enter(page, "mailaddress", "anna@mail.example");
            await TestApp.Click(page, "OkButton");
            await Label(page, "label3", "You need to agree to the Terms of Service");
            await TestApp.Run(() => TestApp.Get<CheckBox>(page, "license").IsChecked = true);
            await TestApp.Click(page, "OkButton");

            // 15 is the length of the prefix "Group code is: ", so the rest of the title is the
            // code.
            var code = (await TestApp.WaitDialog("Group code is: ")).Title.Substring(15);
            await TestApp.Answer("OK");
            var main = await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await Lists(main, "Anna"));
            await Label(main, "label1", "Group code: " + code + "   User: Anna");
            // The service names Anna, who made the group, as its admin.
            Assert.Equal("Anna", (await TestApp.GetJson<ResultDto>("GetGroupAdmin/" + code)).Result);
            await LeftAlone(left, "username1");
        }

        [Fact]
        public async Task JoinGroup()
        {
            var code = await Group();
            using var net = new FlakyNetwork();
            await TestApp.StartAsync();
            var (left, page) = await Reopen<ExistingUser>("join1");
            // A code that does not exist is refused in a dialog before the name is looked at.
            await TestApp.Enter(page, "groupcode", "nosuchcode");
            await TestApp.Enter(page, "username", "Bob");
            await TestApp.Run(() => TestApp.Get<CheckBox>(page, "license").IsChecked = true);
            await TestApp.Click(page, "OkButton");
            await TestApp.Answer("OK", "Group code is not valid");

            // The real code in lower case passes the code check, so the next message is about Bob,
            // who is already in the group.
            await TestApp.Enter(page, "groupcode", code.ToLower());
            await TestApp.Click(page, "OkButton");
            await Label(page, "label3", "There is already user with this name in the group. Ask group admin to delete user or use other name!");

            await TestApp.Enter(page, "username", "Ben");
            // the network fails at each step of the join: the user is told once, and OK is there to try again
            foreach (var (failing, answer) in new[] { ("GetGroupAdmin", (HttpStatusCode?)null), ("GetSymbols", null), ("SetUser", HttpStatusCode.InternalServerError) })
            {
                (net.Failing, net.Answer) = (failing, answer);
                // Each round breaks one request of the join: the first two get an answer that
                // breaks off, and SetUser gets status 500.
                await TestApp.Click(page, "OkButton");
                await TestApp.Answer("OK", "Network connection error");
                // OK must be enabled and fully opaque again, so the user can retry.
                Assert.True(await TestApp.WaitFor(() => TestApp.Get<ImageButton>(page, "OkButton") is var ok && ok.IsEnabled && ok.Opacity > 0.99), failing);
                // No second dialog may come within 1000 ms; failing names the round in the
                // assertion message.
                Assert.False(await TestApp.WaitFor(() => Handset.PendingDialog != null, 1000), failing);
            }
            net.Failing = null;
            await TestApp.Click(page, "OkButton");
            var main = await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await Lists(main, "Ben", "Bob"));
            var ben = await CloudUser(code, "Ben");
            Assert.Equal("blue_MarkerB.png", ben.MySymbol); // B is taken in red
            Assert.False(ben.AdminUser);
            await LeftAlone(left, "username");
        }

        [Fact]
        public async Task RestoreAdmin()
        {
            var code = await Group();
            await TestApp.StartAsync();
            var (left, page) = await Reopen<RestoreSubscription>("restore1");
            await TestApp.Enter(page, "groupcode", code);
            await TestApp.Enter(page, "username", "Bob");
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<object>(page, "receivedPassword") != null)); // the admin's name checked
            await TestApp.Enter(page, "admincode", "1234");
            await Label(page, "label3", "Admin code not valid. Code can be found from mail sent when group was created.");
            await TestApp.Enter(page, "admincode", "4242");
            // A correct admin code clears the error label.
            await Label(page, "label3", "");
            await TestApp.Run(() => TestApp.Get<CheckBox>(page, "license").IsChecked = true);
            await TestApp.Click(page, "OkButton");

            var main = await TestApp.WaitPage<TrackerMainPage>();
            Assert.True(await Lists(main, "Bob"));
            await Label(main, "label1", "Group code: " + code + "   User: Bob");
            await LeftAlone(left, "username");
        }

        [Fact]
        public async Task SettingsAndPasswordProtection()
        {
            var code = await Group(member: "Anna");
            using var net = new FlakyNetwork();
            var main = await Phone(code, "Anna");
            var settings = await TestApp.Open<Settings>(main, "SettingsButton");
            // Replaces the page's private client by reflection, so each request Settings sends
            // through that field reaches the service a second late.
            typeof(Settings).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, new HttpClient(new LateHandler()));
            await TestApp.Run(() =>
            {
                TestApp.Get<CheckBox>(settings, "onlyalerts").IsChecked = true;
                TestApp.Get<CheckBox>(settings, "passprotection").IsChecked = true;
            });
            await TestApp.Tap(settings, "Back");
            // Waits until the service shows the protection, because the save arrives late.
            var anna = await CloudUser(code, "Anna", u => u.PasswordProtect);
            Assert.Equal("010", anna.Reserved1);
            Assert.True(anna.PasswordProtect);

            // opened again at once: the main page's user follows the save, so the password is asked
            await TestApp.WaitPage<TrackerMainPage>();
            // The main page's myInfo takes on the protection flag even though the save lands late.
            Assert.True(await TestApp.WaitFor(() => TestApp.Get<UserDto>(main, "myInfo").PasswordProtect));
            var password = await TestApp.Open<PasswordProtection>(main, "SettingsButton");
            // Typing here means setting the Password entry's text and sending Completed, as the
            // keyboard's done key would.
            Task Type(string text) => TestApp.Run(() => { var e = TestApp.Get<Entry>(password, "Password"); e.Text = text; e.SendCompleted(); });
            await Type("ABCDEFGHIJ");
            await Label(password, "label1", "Incorrect password!");
            // The group code in lower case is taken as the password and opens Settings in place of
            // the password page.
            await Type(code.ToLower());
            settings = await TestApp.WaitPage<Settings>();
            // Tracking is off and the two boxes set earlier are still on, so the page shows what
            // was saved.
            Assert.True(await TestApp.Run(() => !TestApp.Get<CheckBox>(settings, "tracking").IsChecked
                && TestApp.Get<CheckBox>(settings, "onlyalerts").IsChecked && TestApp.Get<CheckBox>(settings, "passprotection").IsChecked));

            // a save the network loses is told on the page, which closes then
            net.Failing = "SetOperationalMode";
            // Tracking is changed but SetOperationalMode breaks off, so after Back the page shows
            // the network error and then gives way to the main page.
            await TestApp.Run(() => TestApp.Get<CheckBox>(settings, "tracking").IsChecked = true);
            await TestApp.Tap(settings, "Back");
            await TestApp.Answer("OK", "Network connection error");
            await TestApp.WaitPage<TrackerMainPage>();
        }

        [Fact]
        public async Task Subscription()
        {
            var code = await Group(subscription: 1);
            var main = await Phone(code, "Bob");
            Assert.Equal(0, (await CloudUser(code, "Bob", u => u.SubscriptionType == 0)).SubscriptionType); // the store has no purchase: FREE

            var page = await TestApp.Open<Subscription>(await TestApp.Open<Settings>(main, "SettingsButton"), "ManageButton");
            await Label(page, "label1", "Current subsrcription : FREE");
            await TestApp.Click(page, "CancelButton"); // subscribe: the store refuses
            await TestApp.WaitPage<TrackerMainPage>();
            // Still FREE in the service after the refused purchase.
            Assert.Equal(0, (await CloudUser(code, "Bob")).SubscriptionType);

            // Sets PREMIUM in the service directly, then starts a new phone on the same data
            // folder with a store that has a purchase.
            await TestApp.PostJson("SetSubscriptionMode", new UserDto { GroupCode = code, GroupPassword = Pw, UserName = "Bob", SubscriptionType = 1 });
            main = await Phone(code, "Bob", Handset.DataDir, paid: true);
            page = await TestApp.Open<Subscription>(await TestApp.Open<Settings>(main, "SettingsButton"), "ManageButton");
            await Label(page, "label1", "Current subsrcription : PREMIUM");
            await TestApp.Click(page, "CancelButton");
            // On PREMIUM the same button asks about the store; YES opens the store's subscriptions
            // address through Launcher, which records it.
            await TestApp.Answer("YES", "Google Play store");
            Assert.True(await TestApp.WaitFor(() => Launcher.Opened.Contains("https://play.google.com/store/account/subscriptions")));
        }

        [Fact]
        public async Task Exit()
        {
            var main = await Phone(await Group(), "Bob");
            // Exit is confirmed in an OkDialog popup, after which the app must finish.
            await TestApp.Click(main, "ExitButton");
            await TestApp.Tap(await TestApp.WaitPopup<OkDialog>(), "OK");
            Assert.True(await TestApp.WaitFor(() => Handset.Finished));
        }
    }
}
