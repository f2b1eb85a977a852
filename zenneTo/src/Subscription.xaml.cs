/*
 * Shows the user's subscription state and lets them subscribe or cancel. The constructor keeps the
 * user, the manager and the platform, then registers a listener for purchase replies, so a reply
 * that arrives while the page is alive can be handled. OnAppearing fills the labels and the button
 * image from SubscriptionType. Tapping the button sends a subscription request to the store, or
 * starts cancelling if the user is already premium. A successful reply goes through
 * ProcessPayment, which records the subscription, sends SettingsInternalMessage and pops the page.
 */
using System;
using System.Net.Sockets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using zenneTo.Dtos;
using zenneTo.Messages;

namespace zenneTo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Subscription : ContentPage
	{

		/// <summary>
		/// Read once in the constructor; every platform check tests only for Android, and any other
		/// platform takes the iOS branch.
		/// </summary>
		DevicePlatform myPlatform;
		/// <summary>
		/// Receives the exception caught when the store page fails to open in
		/// CancelStoreSubscription.
		/// </summary>
		Exception ex2;
		/// <summary>
		/// SubscriptionType picks the page state: 0 is free, 1 is premium, and any other value
		/// leaves the labels as they are.
		/// </summary>
		UserDto myInfo;
		string myUrl;
		SubscriptionManager mySubscriptionManager;

        public Subscription(string myUrl1, UserDto myinfo, SubscriptionManager mysubmanager)
        {
            InitializeComponent();
            mySubscriptionManager = mysubmanager;

            myPlatform = DeviceInfo.Platform;
            myUrl = myUrl1;
            myInfo = myinfo;

            OrderMessages();

            image1.Source = ImageSource.FromResource("zenneTo.Images.subscription.png");
        }

        protected override void OnAppearing()
        {
            if (myInfo.SubscriptionType == 0)
            {
                label1.Text = "Current subsrcription : FREE";
                CancelButton.Source = ImageSource.FromResource("zenneTo.Images.subscribe.png");

                label2.Text = "Premium price: $1.99/group/month.";
                label3.Text = "Final price depends on local taxes.";
                label4.Text = "Subscription length: 1 month.";
                label5.Text = "Automatically charged monthly until cancelled";
                if (myPlatform == DevicePlatform.Android)
                    label6.Text = " ";
                else
                    label6.Text = "Subscription name: zenneTo";

            }

            // This is a separate if and not an else, so a type of 2 matches neither block.
            if (myInfo.SubscriptionType == 1)
            {
                   
                label1.Text = "Current subsrcription : PREMIUM";
                CancelButton.Source = ImageSource.FromResource("zenneTo.Images.cancelsubscription.png");

                label2.Text = "";
                label3.Text = "";
                label4.Text = "";
                label5.Text = "";
                label6.Text = "";
            }
   
        }
            void OrderMessages()
        {
            MessagingCenter.Subscribe<SubscriptionResponseMessage>(
            this,
            "SubscriptionResponseMessage",
            (message) =>
            {
                // Only replies tagged "Subscribe1" are handled, the same tag that Cancel_Clicked
                // puts on its request. The work is moved to the main thread because ProcessPayment
                // shows alerts and navigates.
                if (message.Sender == "Subscribe1")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ProcessPayment(message.Response, message.PurchaseToken);
                    });
                }
            });
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // The button fades to opacity 0 over 1000 ms before either branch runs.
            await CancelButton.FadeTo(0, 1000, Easing.SinInOut);

            if (myInfo.SubscriptionType == 1)
            {
                if (myPlatform == DevicePlatform.Android)
                {

                    // Accept is "NO" and cancel is "YES", so DisplayAlert returns true on NO and
                    // the method returns. YES falls through to open the store.
                    if (await DisplayAlert("You are directed now to Google Play store.", "Cancel or pause your zenneTo subscription there.", "NO", "YES")) { return; };
                }
                else // iPhone implementation
                {
                    await DisplayAlert("You need to cancel subscription using Apple services. iPhone: Settings->(your name on top)->Subscriptions", "", "OK");
                    return;
                }

                await CancelButton.FadeTo(0, 1000, Easing.SinInOut);

                // cancel Google subsriptions here
                CancelStoreSubscription();
            }
            else
            {
                // Subscribe path: the request carries the "Subscribe1" tag so the listener
                // registered in OrderMessages can match the reply. The product id depends on the
                // platform.
                SubscriptionMessage message = new SubscriptionMessage();
                message.Sender = "Subscribe1";

                if (myPlatform == DevicePlatform.Android)
                    message.SubType = "zenneto_gold";
                else
                    message.SubType = "zenneto_sub_IOS";

                MessagingCenter.Send(message, "SubscriptionMessage");
            }
        }

        private async void CancelStoreSubscription()
        {
            bool connectionError = false;

            // Only Android opens the store page. On any other platform connectionError stays false
            // and the message is still sent, though Cancel_Clicked reaches this method only on
            // Android.
            if (myPlatform == DevicePlatform.Android)
            {
                try
                {
                    await Xamarin.Essentials.Launcher.OpenAsync("https://play.google.com/store/account/subscriptions"); // opens Google store to cansel subscription
                }
                catch (Exception ex1)
                {
                    connectionError = true; // something is wrong with Google store app on your phone
                    ex2 = ex1;
                }
            }

            // If the launch failed, the page closes without sending SettingsInternalMessage.
            if (connectionError)
            {
                GetOut();
                return;
            }

            SettingsInternalMessage message1 = new SettingsInternalMessage();
            message1.Status = "Ok";

            MessagingCenter.Send(message1, "SettingsInternalMessage");
        }

        private async void Help_Clicked(object sender, EventArgs e)
        {
            await Xamarin.Essentials.Browser.OpenAsync("https://www.grouptracker.example/subscriptions", BrowserLaunchMode.SystemPreferred);
        }

        void GetOut()
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// "No connection" shows an alert and closes the page, and "Error" closes it without an
        /// alert. Any other response, for example "Ok", counts as a successful purchase.
        /// </summary>
        void ProcessPayment(string response, string purchasetoken)
        {
            if (response == "No connection")
            {
                DisplayAlert("Network error.", "Try again later", "OK");
                GetOut();
                return;
            }
            else if (response == "Error")
            {
                GetOut();
                return;
            }

            DisplayAlert("Subscription activated!", "Thank You", "OK");

            // Stores type 1 (premium) for the user's group through the manager.
            mySubscriptionManager.UpdateSubscriptionCloud(1, myInfo, myInfo.GroupCode);

            SettingsInternalMessage message = new SettingsInternalMessage();
            message.Status = "Ok";

            MessagingCenter.Send(message, "SettingsInternalMessage");
            GetOut();
        }

    }
}
