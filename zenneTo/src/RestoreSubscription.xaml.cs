/*
 * Restores an admin's group membership on this device from three popup entries: username, group
 * code and admin code. Each entry comes back as a NameMessage and starts its own check. The group
 * code is length-checked and uppercased. The username is checked, then looked up on the server to
 * get the admin name and group password. The admin code is matched against the server's user list.
 * OK requires every flag and the terms checkbox, then writes a local SystemInfo row and announces
 * it. This page's own subscription hears that message and returns to the main menu.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using zenneTo.Models;
using SQLite;
using Microsoft.AspNetCore.SignalR.Client;
using zenneTo.Messages;
using zenneTo.Dtos;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Plugin.LocalNotifications;
using System.Net.Http;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;

namespace zenneTo
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	
    public partial class RestoreSubscription : ContentPage
    {
        string groupCode;
        string userName;
        string receivedPassword;
		SQLiteAsyncConnection _connection;
		string myUrl;
		SystemInfo newsystem;
		string mySymbol;
		int myColor;
		bool adminUser;
        string adminName;
		bool adminAlertShown;
		bool userNameValid;
		bool codeValid;
		bool processOver;
		int pricingModel;
		string adminCode;
		SubscriptionManager mySubscriptionManager;
		Exception ex2;
		bool adminValid;
		DevicePlatform myPlatform;

		/// <summary>
		/// Stores the server base URL and the shared database connection. It resets all validation
		/// flags and subscribes to messages, so the popups can report back from the moment the page
		/// exists.
		/// </summary>
		public RestoreSubscription(string url1, SQLiteAsyncConnection _connection1)
		{
			myUrl = url1;
			_connection = _connection1;

            InitializeComponent();

            adminUser = false;
			groupCode = "";
			adminValid = false;
			userName = "";
            adminCode = "";
			userNameValid = false;
			codeValid = false;
			adminAlertShown = false;

			groupcode.Text = "";
			username.Text = "";
			label3.Text = "";
			image1.Source = ImageSource.FromResource("zenneTo.Images.icons8-user-groups-96.png");
			image2.Source = ImageSource.FromResource("zenneTo.Images.username.png");
			image3.Source = ImageSource.FromResource("zenneTo.Images.icons8-password-96.png");

			mySubscriptionManager = new SubscriptionManager(myUrl);
			myPlatform = DeviceInfo.Platform;

			processOver = false;
			pricingModel = 0;

			HandleReceivedMessages();
		}

		/// <summary>
		/// processOver is set in MoveToMainPage before popping, so if this page reappears, OK stays
		/// disabled and the restore cannot run twice.
		/// </summary>
		protected override void OnAppearing()
		{
			if (processOver)
            {
				OkButton.IsEnabled = false;
            }
		}

		// Off the stack it stops answering, else a later page's setup is answered twice
		protected override void OnDisappearing()
		{
			if (Parent != null) return;
			MessagingCenter.Unsubscribe<InternalStatusMessage>(this, "InternalStatusMessage");
			MessagingCenter.Unsubscribe<NameMessage>(this, "NameMessage");
		}

		private void HandleReceivedMessages()
		{
            // "User stored3" is sent by UpdateUserDatabase once the row is inserted. The handler
            // runs on the main thread because it navigates.
            MessagingCenter.Subscribe<InternalStatusMessage>(this, "InternalStatusMessage",
				(message) => Device.BeginInvokeOnMainThread(() =>
				{
					if (message.Status == "User stored3")
					{
						MoveToMainPage();
					}
				})
			);

			// Info matches the tag each *_Clicked handler passes to SetName. The label shows the
			// value with three leading spaces, but the field keeps the raw text that the checks
			// use.
			MessagingCenter.Subscribe<NameMessage>(this, "NameMessage",
			(message) => Device.BeginInvokeOnMainThread(() =>
			{
				if (message.Info == "name2")
				{
				    userName = message.Name;
					username.Text = "   " + userName;
					Process_User_Name();
				}

				if (message.Info == "code")
				{
					groupCode = message.Name;
					groupcode.Text = "   " + groupCode;
					Process_Groupcode();
				}

                if (message.Info == "admin")
                {
                    adminCode = message.Name;
					admincode.Text = "   " + adminCode;
					Process_Admincode();
                }
			})
	    );

		}

		async void DisplayNetworkError()
		{
			await DisplayAlert("Network connection error", "Please try again later", "OK");
		}

		void MoveToMainPage()
		{
			// The main-menu message is sent first. The pricing alert and the pop are then queued
			// on the main thread. The constructor sets pricingModel to 0, so the alert shows only
			// if it is later set to 2.
			MessagingCenter.Send(new GoToMainMenuMessage(), "GoToMainMenuMessage");

			Device.BeginInvokeOnMainThread(() =>
			{
				if (pricingModel == 2)
				{
					DisplayAlert("14 days FREE trial. After trial price only $ 0.99 USD/month/user", " ", "OK");
				}
				processOver = true;
				Navigation.PopAsync();
	        });

		}

        async void Back_Clicked(System.Object sender, System.EventArgs e)
		{
			await Navigation.PopAsync();
		}

		async void Help_Clicked(System.Object sender, System.EventArgs e)
		{
			string url;
			// Android gets its own help page; every other platform gets the second URL.
			if (myPlatform == DevicePlatform.Android)
			{
				url = "https://www.groupapp.example/restore";
			}
			else
			{
				url = "https://www.groupapp.example/restoreios";
			}

			await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
		}

		async void Terms_Clicked(System.Object sender, System.EventArgs e)
		{
			await Browser.OpenAsync("https://www.groupapp.example/terms", BrowserLaunchMode.SystemPreferred);
		}

		async void Privacy_Clicked(System.Object sender, System.EventArgs e)
		{
			await Browser.OpenAsync("https://www.groupapp.example/privacy-statement", BrowserLaunchMode.SystemPreferred);
		}

        void Name_Clicked(System.Object sender, System.EventArgs e)
        {
			// The "name2" tag routes the popup's result to the username branch of the NameMessage
			// handler.
			PopupNavigation.Instance.PushAsync(new SetName("Your username:                                  ", "name2", true));
        }

        void Code_Clicked(System.Object sender, System.EventArgs e)
        {
			PopupNavigation.Instance.PushAsync(new SetName("Group code:                            ", "code", true));
        }

        void Admin_Clicked(System.Object sender, System.EventArgs e)
        {
			PopupNavigation.Instance.PushAsync(new SetName("Admin code:                     ", "admin", false));
        }

        void Process_Groupcode()
        {
			char letter;
            string letterText, upperCode;

            // Empty or null input returns at once and leaves codeValid and the message label as
            // they were.
            if (groupCode == "" || groupCode == null) { return; }

            // For example, "abc12" has 5 characters, so the message is set and codeValid becomes
            // false.
            if (groupCode.Length != 10)
            {
				label3.Text = "Group code must have 10 characters" ;
                codeValid = false;
                return;
            }

            label3.Text = "";

            letterText = "";
            upperCode = "";
            // Uppercases one character at a time, so "ab12cdef34" becomes "AB12CDEF34". The server
            // lookups use this uppercased form.
            for (int i = 0; i < 10; i++)
            {
				letter = groupCode[i];
				letter = Char.ToUpper(letter);
				letterText = letter.ToString();
				upperCode = upperCode + letterText;
            }
            groupCode = upperCode;

			codeValid = true;
			// Reruns the username check so the server lookup still happens when the name was
			// entered before the code.
			Process_User_Name();
        }

		async void Process_User_Name()
		{
			int i;
			string alphabet = "ABCDEFGHIJKLMNOPQRSTUWVWXYZ";
			char firstLetter;
			bool found;
			using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
			
			if (userName == "" || userName == null) { return; }

            string name;

			name = userName;

			// name is known to be non-empty here, so reading index 0 is safe. A one-character name
			// gets past this line and is rejected by the length check below.
			firstLetter = Char.ToUpper(name[0]);

			found = false;

			if (name.Length < 2 || name.Length > 30)
			{
				label3.Text = "Username must contain 2-30 characters)"; 
				userNameValid = false;
				return;
			}

	
			// The uppercased first letter must appear in alphabet, so a name starting with a digit
			// or a non-Latin letter fails.
			for (i = 0; i < alphabet.Length; i++)
			{
				if (firstLetter == alphabet[i])
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
			    label3.Text = "First letter of name must be English alphabet (A...Z)";
				userNameValid = false;
				return;
			}
			
			label3.Text = "";
			userNameValid = true;
			userName = name;

			// Without a valid code the lookup waits; Process_Groupcode calls this method again
			// once the code passes.
			if (!codeValid) { return; }
			try
			{
				string myurlGet;
				// For example, myUrl + "GetGroupAdmin/AB12CDEF34". Result carries either the
				// admin's name or "Group not found", and Result2 carries the group password used
				// later by Process_Admincode.
				myurlGet = myUrl + "GetGroupAdmin/" + groupCode;
				var content = await client.GetStringAsync(myurlGet);
				var posts2 = JsonConvert.DeserializeObject<ResultDto>(content);

				if (posts2.Result == "Group not found")
                {
					Device.BeginInvokeOnMainThread(() =>
					{
						DisplayAlert("Group code is not valid", "Please check code", "OK");
						OkButton.IsEnabled = true;
						return;
					});
					return;
				}

				adminName = posts2.Result;
				receivedPassword = posts2.Result2;

			}
			catch (Exception ex)
			{
				_ = ex;

				// Fades the OK button back to full opacity before alerting. adminValid keeps
				// whatever value it had before.
				await OkButton.FadeTo(1, 1000, Easing.SinIn);

				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Network connection error", "Please try again later", "OK");
					return;
				});
				return;
			}


			// The comparison is exact and case-sensitive, so "anna" does not match "Anna".
			// adminValid is also written by Process_Admincode, and whichever check finishes last
			// decides.
			if (userName != adminName)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Group code or admin name is not correct", "Please check", "OK");
					return;
				});
				adminValid = false;
			}
			else
			{
				adminValid = true;
			}


		}

		async void OkButton_Clicked(System.Object sender, System.EventArgs e)
		{
			// The checks run in order and only the first one that fails is reported.
			if (!codeValid)
			{
				label3.Text = "Please fill correct group code";
				return;
			}

			if (!userNameValid)
			{
				label3.Text = "Please fill correct username";
				return;
			}

			if (!adminValid)
			{
				label3.Text = "Please check group code and admin name" ;
				return;
			}

			if (!license.IsChecked)
			{
				label3.Text = "You need to agree to the Terms of Service";
				return;
			}

			label3.Text = "";
			// Disabling and fading out the button blocks a second tap while the insert is under
			// way.
			OkButton.IsEnabled = false;

			await OkButton.FadeTo(0, 1000, Easing.SinInOut);

			UpdateDbAndCloud();
		}

		async void UpdateDbAndCloud()

		{

			label3.Text = "";

			adminUser = true;

			UpdateUserDatabase();
		}

		async void UpdateUserDatabase()
		{
			// The tables are created if needed before the insert, so a fresh database still
			// accepts the row.
			await _connection.CreateTableAsync<SystemInfo>();
			await _connection.CreateTableAsync<AlertLog>();
			await _connection.CreateTableAsync<LocationLog>();

			newsystem = new SystemInfo();
			newsystem.GroupCode = groupCode;
			newsystem.GroupPassword = receivedPassword;
			newsystem.UserName = userName;
			newsystem.TrackedUser = true;
			newsystem.MonitorUser = true;
			newsystem.PasswordProtect = false;
	        // Converts UTC now to local time.
	        newsystem.LastLocationRead=DateTime.UtcNow.ToLocalTime();
			newsystem.GroupSize = 3;
			await _connection.InsertAsync(newsystem);

			// This page's own subscription picks up the message and calls MoveToMainPage.
			MessagingCenter.Send(new InternalStatusMessage { Status = "User stored3" }, "InternalStatusMessage");

		}



		async void Process_Admincode()
		{
			int nn, i;
			string myurlGet;
			using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

			// Cleared first, so only a match found in this call can set it to true.
			adminValid = false;

			try
			{

                // Relies on groupCode and receivedPassword from an earlier successful
                // GetGroupAdmin lookup. Entering the admin code before that lookup sends the
                // request without the password.
                myurlGet = myUrl + "GetUsers/" + groupCode + "/" + receivedPassword;

                var content = await client.GetStringAsync(myurlGet);
                var posts = JsonConvert.DeserializeObject<List<UserDto>>(content);

                nn = posts.Count;

                for (i = 0; i < nn; i++)
                {
                    if (posts[i].UserName == userName)
                    {
                        // The admin code is compared with the user's GroupSize as text, so
                        // GroupSize 4821 matches the entry "4821". Every entry is scanned.
                        if (adminCode == posts[i].GroupSize.ToString())
                        {
                            label3.Text = "";
                            adminValid = true;
                        }
                    }
                }

				if (!adminValid)
				{
					label3.Text = "Admin code not valid. Code can be found from mail sent when group was created." ;
				}
			}

			catch (System.Exception e)
			{
				_ = e;

				// On failure adminValid stays false, so OK keeps refusing until a check succeeds.
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Network connection error", "Please try again later", "OK");
					return;
				});
			}

		}

    }
}
