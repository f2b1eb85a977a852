/*
 * Start page offering three ways in: setting up a new system, joining an existing one, or
 * restoring a subscription. Each button fades out, sets its own flag, then pushes the matching
 * page, passing on the same URL and database connection. When this page appears again, OnAppearing
 * fades the flagged buttons back in and clears the flags. A GoToMainMenuMessage sets goToMainPage
 * and pops this page, and while that flag stays set, every later OnAppearing pops it again. On
 * Android the constructor also sends a settings query message.
 */
using SQLite;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Presentation : ContentPage
    {
        SQLiteAsyncConnection _connection;

        string myUrl;
        /// <summary>
        /// Set only by the GoToMainMenuMessage handler and never cleared here, so once true it
        /// sends the page away each time it appears.
        /// </summary>
        bool goToMainPage;
        /// <summary>
        /// Each of these three flags marks a button that was faded to zero opacity before
        /// navigating away, so RefreshButtons knows which one to fade back in.
        /// </summary>
        bool newSystemClicked;
        bool joinClicked;
        bool restoreClicked;


        public Presentation(string url1, SQLiteAsyncConnection connection1)
        {
            myUrl = url1;

            _connection = connection1;
            newSystemClicked = false;
            joinClicked = false;
            restoreClicked = false;

            InitializeComponent();

            image1.Source = ImageSource.FromResource("zenneTo.Images.alkukuva.png");
            goToMainPage = false;

            OrderMessages();

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                MessagingCenter.Send(new Messages.AndroidSettingsQueryMessage { ResponseSent = false }, "AndroidSettingsQueryMessage");
            }
        }
        protected override void OnAppearing()
        {
            RefreshButtons();

            //Go to main page
            if (goToMainPage) {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
        }

        /// <summary>
        /// Each fade is awaited, so the buttons reappear one after another; because the method is
        /// async void, OnAppearing does not wait for the fades to finish.
        /// </summary>
        private async void RefreshButtons() {
            if (newSystemClicked)
            {
                await butt1.FadeTo(1, 1000, Easing.SinIn);
                newSystemClicked = false;
            }
            if (joinClicked)
            {
                await join1.FadeTo(1, 1000, Easing.SinIn);
                joinClicked = false;
            }
            if (restoreClicked)
            {
                await restore1.FadeTo(1, 1000, Easing.SinIn);
                restoreClicked = false;
            }

        }

        private void OrderMessages() {
            //This is received when pressing notification in Android and clicking Yes.  
            MessagingCenter.Subscribe<Messages.GoToMainMenuMessage>(this, "GoToMainMenuMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The flag is set before popping, so if this page shows again, OnAppearing
                        // pops it as well.
                        goToMainPage = true;
                        Navigation.PopAsync();
                    });
                });
            });


        }

        //Buttons
        async void New_System_Clicked(object sender, EventArgs e)
        {
            // Awaiting the one-second fade means the new page opens only after the animation ends;
            // the flag set next lets OnAppearing restore the opacity on return.
            await butt1.FadeTo(0, 1000, Easing.SinInOut);
            newSystemClicked = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                NewSystem nSys = new NewSystem(myUrl, _connection);
                Navigation.PushAsync(nSys);
            });
        }

        //Buttons
        async void Existing_System_Clicked(object sender, EventArgs e)
        {
            await join1.FadeTo(0, 1000, Easing.SinInOut);
            joinClicked = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                ExistingUser eSys = new ExistingUser(myUrl, _connection);
                Navigation.PushAsync(eSys);
            });
        }

        async void Restore_Clicked(object sender, EventArgs e)
        {
            await restore1.FadeTo(0, 1000, Easing.SinInOut);
            restoreClicked = true;

            Device.BeginInvokeOnMainThread(() =>
            {

                RestoreSubscription rSub = new RestoreSubscription(myUrl, _connection);
                Navigation.PushAsync(rSub);

            });

        }

        //Help for Start page
        private async void Help_Clicked(object sender, EventArgs e)
        {
            // SystemPreferred lets the platform choose how the help page opens.
            await Browser.OpenAsync("https://www.grouptracker.example/help-startpg", BrowserLaunchMode.SystemPreferred);

        }

    }
}
