/*
 * Shows one user's details on a page. The caller creates the page and then calls SetParameters
 * with a UserInfo. That call stores the object and copies its fields into the page's labels. Flags
 * on the UserInfo decide whether the normal status and last-seen labels or their alert versions
 * are shown. The two button handlers open an online help page or return to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenneTo.Models;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailReport : ContentPage
    {
        UserInfo userInfo;

        public DetailReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page shows no user data until this is called, because the constructor only builds
        /// the XAML.
        /// </summary>
        public void SetParameters(UserInfo userinfo)
        {
            userInfo = userinfo;
            ShowReport();
        }

        private void ShowReport()
        {
            Username.Text = userInfo.UserName;
            Address.Text = userInfo.Address;
            Status.Text = userInfo.MoveStatus;
            // Both alert labels are hidden first, so only flags set on this UserInfo make them
            // visible.
            StatusAlert.IsVisible = false;
            LastSeenAlert.IsVisible = false;

            if (userInfo.gpsProblem)
            {
                Status.IsVisible = false;
                StatusAlert.IsVisible = true;
                StatusAlert.Text = "Problem in phone settings. Please fix!";
            }

            LastSeen.Text = userInfo.LastSeen.ToString();

            if (userInfo.LastSeenAlertShown)
            {
                LastSeen.IsVisible = false;
                LastSeenAlert.IsVisible = true;
                // The alert label shows the same last-seen value as the hidden normal label.
                LastSeenAlert.Text = userInfo.LastSeen.ToString();
            }

            if (userInfo.LastAlertType!=null)
            {
                // For example, a type "Fall" gives "Fall" plus two spaces plus the AlertTime text.
                Lastalert.Text = userInfo.LastAlertType + "  " + userInfo.AlertTime.ToString();
            }
            else
            {
                Lastalert.Text = "No alerts yet";
            }

            if (userInfo.LastNotificationType != null)
            {
                Lastnotification.Text = userInfo.LastNotificationType;
            }
            else
            {
                Lastnotification.Text = "No notifications yet";
            }

            GPSStatus.Text = userInfo.GPSText;
            Battery1.Text = userInfo.BatteryText;
            Latitude.Text = userInfo.Latitude.ToString();
            Longitude.Text = userInfo.Longitude.ToString();

            // An altitude of exactly -1 is shown as "N/A" rather than as a number.
            if(userInfo.Altitude!=-1)
            {
                Altitude.Text = userInfo.Altitude.ToString();
            }
            else
            {
                Altitude.Text = "N/A";
            }

        }

        async void Help_Clicked(System.Object sender, System.EventArgs e)
        {
            await Xamarin.Essentials.Browser.OpenAsync("https://www.locator-help.example/userdetails", Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }

        async void Back_Clicked(System.Object sender, System.EventArgs e)
        {
            // Removes this page from the navigation stack, which returns to the page that pushed
            // it.
            await Navigation.PopAsync();
        }

    }
}
