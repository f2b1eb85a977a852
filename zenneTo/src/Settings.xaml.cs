/*
 * Shows and saves a user's operating settings: whether location tracking is on, whether only
 * alerts are sent, and, for non-admin users, password protection. SetParameters must run before
 * the page appears, because it stores the server URL, group info and user record that OnAppearing
 * and the save read, and it sets the check boxes from the user's three-character Reserved1 flags.
 * Leaving with changed boxes posts the new flags to the server's SetOperationalMode endpoint, then
 * broadcasts an Ok message and pops the page. A failed post shows an error alert and pops instead.
 * The page subscribes to that message in its constructor and drops the subscription once it is
 * popped.
 */
using System;
using System.Linq;
using System.Text;

using SQLite;

using zenneTo.Dtos;
using zenneTo.Messages;
using zenneTo.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Essentials;
using static SQLite.SQLite3;


namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// Server base URL. Endpoint names are appended straight onto it with no separator added.
        /// </summary>
        string myUrl;
        SystemInfo systemInfo = null;
        HttpClient client;
        SQLiteAsyncConnection _connection;

        UserDto myInfo;

        Exception ex2;

        /// <summary>
        /// Check-box states as loaded by SetParameters. Back_Clicked compares the boxes against
        /// these to decide whether anything needs saving.
        /// </summary>
        bool protectionStatus;
        bool trackingStatus;
        bool onlyalertsStatus;
              
        DevicePlatform myPlatform;

        SubscriptionManager mySubscriptionManager;

        public Settings()
        {
            InitializeComponent();
            myPlatform = DeviceInfo.Platform;

            client = new HttpClient();

            image1.Source = ImageSource.FromResource("zenneTo.Images.manage_subscription.png");
                        
            // Subscribing here, before SetParameters, lets the page answer Ok messages for as long
            // as it sits on the navigation stack.
            HandleReceivedMessages();

            subManagerVisit = false;

        }

        public void SetParameters(string myUrl1, SQLiteAsyncConnection connection1, SystemInfo systeminfo, UserDto myinfo, SubscriptionManager mysubman)
        {
            mySubscriptionManager = mysubman;
            myUrl = myUrl1;
            systemInfo = systeminfo;
            myInfo = myinfo;
            _connection = connection1;

            // Hidden until OnAppearing shows them to a non-admin user, whose phone the group code protects.
            passprotection.IsVisible = false;
            passtext.IsVisible = false;

            groupcodetext.Text = "Group code: " + systemInfo.GroupCode;
            
            protectionStatus = false;
            trackingStatus = false;
            onlyalertsStatus = false;

            // Reserved1 holds one character per flag: index 0 is tracking, index 1 is only alerts,
            // and index 2 is not read here. A missing or wrongly sized value falls back to
            // tracking on with the other boxes off.
            if (myInfo.Reserved1 == null)
            {
                tracking.IsChecked = true;
                onlyalerts.IsChecked = false;
                passprotection.IsChecked = false;
            }
            else
            {
                if (myInfo.Reserved1.Length != 3)
                {
                    tracking.IsChecked = true;
                    onlyalerts.IsChecked = false;
                    passprotection.IsChecked = false;
                }
                else
                {
                    if (myInfo.Reserved1[0] == '1')
                    {
                        tracking.IsChecked = true;
                        trackingStatus = true;
                    }
                    else
                    {
                        tracking.IsChecked = false;
                    }
                    if (myInfo.Reserved1[1] == '1')
                    {
                        onlyalerts.IsChecked = true;
                        onlyalertsStatus = true;
                    }
                    else
                    {
                        onlyalerts.IsChecked = false;
                    }
                    // Password protection comes from its own field, not from the third flag
                    // character.
                    passprotection.IsChecked = myInfo.PasswordProtect;
                    protectionStatus = myInfo.PasswordProtect;
                }
            }
        }

        protected override void OnAppearing()
        {
            // Only non-admin users see the password protection option, and only admins see the
            // subscription button.
            if (!myInfo.AdminUser)
            {
                passprotection.IsVisible = true;
                passtext.IsVisible = true;

                ManageButton.IsVisible = false;
            }
            
            // The flag is set after Manage_Clicked has pushed the Subscription page. Coming back
            // from that page lands here, and Settings closes too, so the user ends up on the page
            // below it.
            if (subManagerVisit == true)
            {
                Navigation.PopAsync();
            }

        }

        // Invoked when back button is pressed
        async private void Back_Clicked(System.Object sender, System.EventArgs e)
        {
            // Send new parameters
            // A save closes the page once it has landed or failed, so a failure is told here
            if ((protectionStatus != passprotection.IsChecked)||(trackingStatus != tracking.IsChecked)||(onlyalertsStatus != onlyalerts.IsChecked))
            {
                Save_Parameters();
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        // Go to Terms
        async private void Terms_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.locator.example/terms", BrowserLaunchMode.SystemPreferred);
        }

        // Go to Privacy
        async private void Privacy_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.locator.example/privacy-statement", BrowserLaunchMode.SystemPreferred);
        }

        // Off the stack it stops answering, else every Settings page opened before answers a later save
        protected override void OnDisappearing()
        {
            // A non-null Parent means the page is only covered by another pushed page, such as
            // Subscription, so it keeps its subscription.
            if (Parent != null) return;
            MessagingCenter.Unsubscribe<SettingsInternalMessage>(this, "SettingsInternalMessage");
        }

        // Setup messages from Listener
        private void HandleReceivedMessages()
        {
            MessagingCenter.Subscribe<SettingsInternalMessage>(this, "SettingsInternalMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Acknowledge
                    if (message.Status == "Ok")
                    {
                        // Any Ok message, whether from this page's own save or another sender,
                        // reruns OnAppearing. That reapplies visibility and, after a subscription
                        // visit, closes the page.
                        OnAppearing();
                    }
                });
            });

        }
        /// <summary>
        /// Tracking and only-alerts exclude each other: checking one clears the other, while
        /// unchecking leaves the other box alone.
        /// </summary>
        void Tracking_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            if (tracking.IsChecked)
            {
                onlyalerts.IsChecked = false;
            }
        }
        void OnlyAlerts_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            if (onlyalerts.IsChecked)
            {
                tracking.IsChecked = false;
            }

        }

        async private void Save_Parameters()
        {
            // Configuration function
            string configure = "";
            // A fresh DTO is built: group credentials come from systemInfo, user roles come from
            // the loaded record, and the version and pricing fields are sent as zero.
            UserDto newSettings = new UserDto();

            newSettings.GroupCode = systemInfo.GroupCode;
            newSettings.GroupPassword = systemInfo.GroupPassword;
            newSettings.UserName = systemInfo.UserName;
            newSettings.VersionNumber = 0;
            newSettings.PricingModel = 0;
            newSettings.TrackedUser = myInfo.TrackedUser;
            newSettings.MonitorUser = myInfo.MonitorUser;

            newSettings.PasswordProtect = passprotection.IsChecked;
            
            // Tracking global flag (bit 0)
            if (tracking.IsChecked)
            {
                configure = configure + "1";
            }
            else
            {
                configure = configure + "0";
            }
            // Send only alerts (bit 1)
            
            // By default always send alerts, unless "only alerts" is checked.
            if (onlyalerts.IsChecked) {
                configure = configure + "1";
            }
            else
            {
                configure = configure + "0";
            }

            // Password (bit 2) - Deprecated.
            configure = configure + "0";

            // For example, tracking on and only alerts off give "1" + "0" + "0" = "100", the same
            // layout SetParameters reads back.
            newSettings.Reserved1 = configure;

            // Send message in server
            try
            {
                // Any exception here, including the one EnsureSuccessStatusCode throws for a
                // non-success status, sends control to GetOut. GetOut pops the page without the Ok
                // broadcast.
                string url = myUrl + "SetOperationalMode";
                string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(newSettings);

                (await client.PostAsync(url, new StringContent(jsonData, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }
            catch (Exception ex1)
            {
                GetOut();
                return;
            }

            // Acknowledge and close settings
            SettingsInternalMessage message = new SettingsInternalMessage()
            {
                Status = "Ok"
            };

            // The Ok broadcast reaches every subscribed Settings page, this one included. The pop
            // is then queued on the main thread.
            MessagingCenter.Send(message, "SettingsInternalMessage");
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsync();
            });

           
        }

        /// <summary>
        /// True once the Subscription page has been pushed. Only the constructor sets it to false,
        /// so every later OnAppearing pops this page.
        /// </summary>
        private Boolean subManagerVisit;
        async private void Manage_Clicked(object sender, EventArgs e)
        {
            // The button fades out over 1000 ms before the push. The flag is set only after
            // PushAsync completes, so the OnAppearing that runs when the user returns from
            // Subscription sees it.
            await ManageButton.FadeTo(0, 1000, Easing.SinInOut);
            Subscription s = new Subscription(myUrl,myInfo, mySubscriptionManager);            
            await Navigation.PushAsync(s);
            subManagerVisit = true;           
        }

        async private void Help_Clicked(object sender, EventArgs e)
        {            
            await Browser.OpenAsync("https://www.locator.example/settings", BrowserLaunchMode.SystemPreferred);
        }

        async private void CancelStoreSubscription()
        {
            bool connectionError = false;
            // Only Android opens the store's subscription page. On any other platform nothing is
            // launched and the Ok message is sent straight away.
            if (myPlatform == DevicePlatform.Android)
            {
                try
                {
                    await Launcher.OpenAsync("https://play.google.com/store/account/subscriptions");                    
                }
                catch (Exception ex)
                {
                    connectionError = true;
                    // The exception is kept in ex2, and the user sees only the generic network
                    // alert from GetOut.
                    ex2 = ex;
                }
            }

            if (connectionError)
            {
                GetOut();
            }
            else
            {
                // Acknowledge and close settings
                SettingsInternalMessage message = new SettingsInternalMessage()
                {
                    Status = "Ok"
                };

                MessagingCenter.Send(message, "SettingsInternalMessage");
            }
            
        }
     
        void GetOut()
        {
            // Acknowledge and close settings
            Device.BeginInvokeOnMainThread(() =>
            {
                // The alert is not awaited, so the pop is issued right after the alert is shown
                // rather than after the user taps OK.
                DisplayAlert("Network connection error. Try again later.", " ", "OK");
                Navigation.PopAsync();
            });
        }
    }
}
