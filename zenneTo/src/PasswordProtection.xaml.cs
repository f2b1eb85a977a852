/*
 * Gates the Settings page behind a 10-character group code. SetParameters must run before the page
 * is shown, and its values are passed on unchanged to Settings. When the code matches, Settings is
 * pushed and a flag is set, so that returning from Settings also closes this page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using zenneTo.Models;
using Xamarin.Essentials;
using System.Net.Security;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using SQLite;
using Plugin.Media;
using Plugin.Media.Abstractions;
using zenneTo.Dtos;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using Microsoft.AspNetCore.SignalR.Client;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordProtection : ContentPage
    {
        SQLiteAsyncConnection _connection;
        string myUrl;
        SystemInfo systemInfo;
        bool settingsVisited;

        UserDto myInfo;
        SubscriptionManager mySubscriptionManager;

        public PasswordProtection()
        {
            InitializeComponent();
            image1.Source = ImageSource.FromResource("zenneTo.Images.password.png");
        }

        /// <summary>
        /// Resets the visit flag and the message label, so a reused page starts fresh.
        /// </summary>
        public void SetParameters(string myUrl1, SQLiteAsyncConnection connection1, SystemInfo systeminfo, UserDto myinfo, SubscriptionManager mysubman)
        {
            mySubscriptionManager = mysubman;
            settingsVisited = false;

            label1.Text = "";

            _connection = connection1;
            systemInfo = systeminfo;
            myUrl = myUrl1;
            myInfo = myinfo;
        }

        /// <summary>
        /// This also runs on first display, when the flag is still false, so the page stays open
        /// until Settings has been visited.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (settingsVisited)
            {
                await Navigation.PopAsync(); //Close settings screen
            }
        }

        async void Help_Clicked(object sender, EventArgs e)
        {
            //Description of using ZenneTo
            await Browser.OpenAsync("https://www.product-help.example/", BrowserLaunchMode.SystemPreferred);
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            //Exit from the login screen, again
            await Navigation.PopAsync();
        }

        async void Password_Completed(object sender, EventArgs e)
        {
            //Wait until password is filled in
            if (Password.Text == null) return; 

            //If invalid password resplay message
            var code = Password.Text;

            // This check comes before the loop, which reads exactly ten characters and would
            // overrun a shorter string.
            if (code.Length != 10)
            {
                label1.Text = "Group code should be 10 characters long";
                return;

            }
            label1.Text = "";

            // Upper-cases the input, so "abc123defg" becomes "ABC123DEFG". The comparison below is
            // case-sensitive, so it only matches a stored GroupCode that is also upper case.
            var upperCode = "";
            for(int i=0;i<10;i++)
            {
                upperCode += Char.ToUpper(code[i]);
            }

            if (systemInfo.GroupCode != upperCode)
            {
                label1.Text = "Incorrect password!";
                return;
            }

            //Go to settingsscreen
            Settings ss = new Settings();
            ss.SetParameters(myUrl, _connection, systemInfo, myInfo, mySubscriptionManager);
            await Navigation.PushAsync(ss);
            // The flag is set once the push has completed, so the next OnAppearing (on returning
            // from Settings) pops this page as well.
            settingsVisited = true;
        }



    }
}
