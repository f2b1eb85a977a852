using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenneTo.DependencyServices;
using zenneTo.Dtos;
using zenneTo.Messages;
using zenneTo.Models;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackerMainPage : ContentPage
    {
        SQLiteAsyncConnection _connection;
        string myUrl;
        SystemInfo mySystemInfo;
        UserDto myInfo;
        List<UserDto> myUserDtos = new List<UserDto>();
        UserInfo[] myUsers = new UserInfo[0];
        string mySelectedUser;
        bool starting;
        bool started;
        SubscriptionManager mySubscriptionManager;
        AlertController myAlertController;
        LocationSender myLocationSender;
        LocationReceiver myLocationReceiver;

        public TrackerMainPage()
        {
            InitializeComponent();
            myUrl = Environment.GetEnvironmentVariable("ZENNETO_URL") ?? "http://localhost:5080/api/";
            _connection = DependencyService.Get<ISQLiteDb>().GetConnection();
            OrderMessages();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Send(new MainPageMessage { AtMainPage = true }, "MainPage");
            if (started) { GetUsers(); }
            else { ReadSystemInfo(); }
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Send(new MainPageMessage { AtMainPage = false }, "MainPage");
        }

        void OrderMessages()
        {
            MessagingCenter.Subscribe<PlaceAlertUpdateMessage>(this, "PlaceAlertMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    myAlertController?.LoadAlerts();
                    myAlertController?.LoadGeofences();
                });
            });

            // The store subscription ended: back to FREE in the cloud
            MessagingCenter.Subscribe<SubscriptionEndMessage>(this, "SubscriptionEndMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    myInfo.SubscriptionType = 0;
                    mySubscriptionManager.UpdateSubscriptionCloud(0, myInfo, myInfo.PurchaseToken);
                });
            });

            // A save from Settings or Subscription has landed: this user is read again, so the next Settings shows it
            MessagingCenter.Subscribe<SettingsInternalMessage>(this, "SettingsInternalMessage", (message) =>
            {
                if (message.Status == "Ok" && started)
                {
                    Device.BeginInvokeOnMainThread(() => GetUsers());
                }
            });

            MessagingCenter.Subscribe<OkMessage>(this, "OKResultMessage", (message) =>
            {
                if (message.Type == "Exit" && message.Status == 1)
                {
                    MessagingCenter.Send(new CloseAppMessage(), "CloseAppMessage");
                }
            });
        }

        async void ReadSystemInfo()
        {
            if (starting) { return; }
            starting = true;
            await _connection.CreateTableAsync<SystemInfo>();
            var systems = await _connection.Table<SystemInfo>().ToListAsync();
            if (systems.Count == 0)
            {
                starting = false;
                await Navigation.PushAsync(new Presentation(myUrl, _connection));
                return;
            }
            mySystemInfo = systems[0];
            StartSystem();
        }

        async void StartSystem()
        {
            if (!await GetUsers())
            {
                starting = false;
                return;
            }
            started = true;

            mySubscriptionManager = new SubscriptionManager(myUrl);
            if (myInfo.AdminUser && myInfo.SubscriptionType == 1)
            {
                mySubscriptionManager.SubscriptionCheck(myInfo);
            }

            myAlertController = new AlertController(myUrl, _connection, mySystemInfo);
            myLocationSender = new LocationSender(myUrl, _connection, mySystemInfo);
            myLocationReceiver = new LocationReceiver(myUrl, _connection, mySystemInfo, myAlertController);
            myAlertController.SetLocationSender(myLocationSender);
            myAlertController.SetLocationReceiver(myLocationReceiver);
            myLocationReceiver.UsersUpdated += () => Device.BeginInvokeOnMainThread(ShowUsers);
            myAlertController.LoadAlerts();
            myAlertController.LoadGeofences();

            MessagingCenter.Send(new StartTickServiceMessage(), "StartTickServiceMessage");
            MessagingCenter.Send(new StartupTimerStartMessage(), "StartupTimerStartMessage");
            MessagingCenter.Send(new AndroidSettingsQueryMessage { ResponseSent = true }, "AndroidSettingsQueryMessage");
        }

        // This user's UserDto and the group's users from the cloud
        async System.Threading.Tasks.Task<bool> GetUsers()
        {
            try
            {
                var client = new HttpClient();
                var content = await client.GetStringAsync(myUrl + "GetUsers/" + Uri.EscapeDataString(mySystemInfo.GroupCode) + "/" + Uri.EscapeDataString(mySystemInfo.GroupPassword));
                myUserDtos = JsonConvert.DeserializeObject<List<UserDto>>(content);
                myInfo = myUserDtos.FirstOrDefault(u => u.UserName == mySystemInfo.UserName) ?? myInfo;
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Network connection error", "Please try again later", "OK");
                });
                return false;
            }
            label1.Text = "Group code: " + mySystemInfo.GroupCode + "   User: " + mySystemInfo.UserName;
            ShowUsers();
            return myInfo != null;
        }

        // The list follows the location receiver; users without reports yet come from GetUsers
        void ShowUsers()
        {
            var users = myLocationReceiver != null ? myLocationReceiver.Users.ToList() : new List<UserInfo>();
            foreach (var dto in myUserDtos)
            {
                if (!users.Any(u => u.UserName == dto.UserName))
                {
                    users.Add(new UserInfo { UserName = dto.UserName, MySymbol = dto.MySymbol });
                }
            }
            myUsers = users.ToArray();

            var views = new List<UserView>();
            UserView selected = null;
            foreach (var user in myUsers)
            {
                var view = new UserView
                {
                    UserName = user.UserName,
                    GeneralInfo = user.LastSeen == default(DateTime) ? "No location yet" : user.MoveStatus + "  " + user.BatteryText,
                    Address = user.Address,
                    MonitorUser = myUserDtos.Any(d => d.UserName == user.UserName && d.MonitorUser),
                    BackColor = "White",
                    Image = user.MySymbol,
                    Latitude = user.Latitude
                };
                views.Add(view);
                if (view.UserName == mySelectedUser) { selected = view; }
            }
            listView.ItemsSource = views;
            listView.SelectedItem = selected;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                mySelectedUser = ((UserView)e.SelectedItem).UserName;
            }
        }

        int SelectedIndex()
        {
            return Array.FindIndex(myUsers, u => u.UserName == mySelectedUser);
        }

        void Map_Clicked(object sender, EventArgs e)
        {
            if (!started) { return; }
            var page = new MapPage();
            page.SetPins(myUsers, -1, myUsers.Length, myLocationSender.GetMyLocation(), false);
            Navigation.PushAsync(page);
        }

        void Places_Clicked(object sender, EventArgs e)
        {
            if (!started) { return; }
            var page = new PlaceParameters();
            page.SetParameters(myLocationSender.GetMyLocation(), myUrl, mySystemInfo);
            Navigation.PushAsync(page);
        }

        void Settings_Clicked(object sender, EventArgs e)
        {
            if (!started) { return; }
            if (myInfo.PasswordProtect)
            {
                var page = new PasswordProtection();
                page.SetParameters(myUrl, _connection, mySystemInfo, myInfo, mySubscriptionManager);
                Navigation.PushAsync(page);
            }
            else
            {
                var page = new Settings();
                page.SetParameters(myUrl, _connection, mySystemInfo, myInfo, mySubscriptionManager);
                Navigation.PushAsync(page);
            }
        }

        void Exit_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PushAsync(new OkDialog("Exit", "Close zenneTo?", ""));
        }

        void UserMap_Clicked(object sender, EventArgs e)
        {
            var index = SelectedIndex();
            if (!started || index == -1) { return; }
            var page = new MapPage();
            page.SetPins(myUsers, index, myUsers.Length, myLocationSender.GetMyLocation(), false);
            Navigation.PushAsync(page);
        }

        void Details_Clicked(object sender, EventArgs e)
        {
            var index = SelectedIndex();
            if (!started || index == -1) { return; }
            var page = new DetailReport();
            page.SetParameters(myUsers[index]);
            Navigation.PushAsync(page);
        }

        void Alerts_Clicked(object sender, EventArgs e)
        {
            var index = SelectedIndex();
            if (!started || index == -1) { return; }
            var page = new AlertList2();
            page.SetParameters(myUrl, mySystemInfo, ((List<UserView>)listView.ItemsSource)[index], myInfo, mySubscriptionManager);
            Navigation.PushAsync(page);
        }

        void AlertHistory_Clicked(object sender, EventArgs e)
        {
            var index = SelectedIndex();
            if (!started || index == -1) { return; }
            var page = new AlertHistory();
            // AlertHistoryList moves the user it shows to the alert's place: it gets copies, the list keeps the reported places
            var users = myUsers.Select(u => new UserInfo { UserName = u.UserName, MySymbol = u.MySymbol, Latitude = u.Latitude, Longitude = u.Longitude }).ToArray();
            page.SetParameters(_connection, users, index, users.Length, myLocationSender.GetMyLocation(), false);
            Navigation.PushAsync(page);
        }

        void LocationHistory_Clicked(object sender, EventArgs e)
        {
            var index = SelectedIndex();
            if (!started || index == -1) { return; }
            var page = new LocationHistory();
            page.SetParameters(myUsers[index], _connection);
            Navigation.PushAsync(page);
        }

        async void Videos_Clicked(object sender, EventArgs e)
        {
            var index = SelectedIndex();
            if (!started || index == -1) { return; }
            var name = myUsers[index].UserName;
            var videos = await _connection.Table<AlertLog>().Where(a => a.AlertUser == name && a.AlertMainType == "Movie").ToListAsync();
            var page = new VideoHistoryList();
            page.SetParameters(videos, myUsers, index, myUsers.Length, myLocationSender.GetMyLocation(), false);
            await Navigation.PushAsync(page);
        }
    }
}
