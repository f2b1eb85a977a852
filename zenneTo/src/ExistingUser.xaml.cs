/*
 * Joins this device to an existing group. The user enters a group code and a username through
 * popups, and the OK button starts a chain of asynchronous steps. First the server is asked for
 * the group's password. Then it is asked for the group's users, to enforce the 50-user limit and
 * unique names, and for their symbols, to pick a marker color. A SystemInfo row is stored locally
 * and an InternalStatusMessage announces it; the page's own subscription answers by posting the
 * user to the server, and a second message opens the main menu and closes the page. Fields carry
 * the code, password, symbol and color between these steps.
 */
using System;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenneTo.Models;
using System.Collections.Generic;
using zenneTo.Messages;
using zenneTo.Dtos;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace zenneTo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExistingUser : ContentPage
	{
		string groupCode;
		string userName;
		/// <summary>
		/// Group password returned by the server in UpdateDbAndCloud; it becomes part of the
		/// GetUsers request path, is stored in SystemInfo and is posted with the user.
		/// </summary>
		string receivedPassword;
		SQLiteAsyncConnection _connection;
		string myUrl;
		/// <summary>
		/// Row inserted locally by UpdateUserDatabase and kept so UpdateUserCloud can delete it
		/// again when the post fails.
		/// </summary>
		SystemInfo newsystem;
		string mySymbol;
		int myColor;
		/// <summary>
		/// Set only by Process_User_Name and Process_Groupcode; OK will not proceed until both this
		/// and codeValid are true.
		/// </summary>
		bool userNameValid;
		bool codeValid ;
		/// <summary>
		/// Set once registration is finished; OnAppearing then keeps OK disabled if the page is
		/// shown again.
		/// </summary>
		bool processOver;
		int pricingModel;
		SubscriptionManager mySubscriptionManager;
		Exception ex2;
		DevicePlatform myPlatform;
		public ExistingUser(string url1, SQLiteAsyncConnection _connection1)
		{
			myUrl = url1;
			this._connection = _connection1;
			InitializeComponent();
			groupCode = "";
			userName = "";
			userNameValid = false;
			codeValid = false;
			groupcode.Text = "";
			username.Text = "";
			label3.Text = "";
			myPlatform = DeviceInfo.Platform;
			image1.Source = ImageSource.FromResource("zenneTo.Images.icons8-user-groups-96.png");
			image2.Source = ImageSource.FromResource("zenneTo.Images.username.png");
			mySubscriptionManager = new SubscriptionManager(myUrl);
			processOver = false;
			pricingModel = 0;
			// Subscriptions are made once here and are removed in OnDisappearing only after the
			// page has left the stack.
			HandleReceivedMessages();
		}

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
			// A page still in the navigation stack keeps its Parent, so being covered by another
			// page leaves the subscriptions in place.
			if (Parent != null) return;
			MessagingCenter.Unsubscribe<InternalStatusMessage>(this, "InternalStatusMessage");
			MessagingCenter.Unsubscribe<NameMessage>(this, "NameMessage");
		}
		void HandleReceivedMessages()
		{
			// Status messages drive the second half of the join: "System stored1" follows the
			// local insert and starts the server post, and "User stored1" follows a successful
			// post.
			MessagingCenter.Subscribe<InternalStatusMessage>(this, "InternalStatusMessage", (message) => {
				Device.BeginInvokeOnMainThread(() => {
					if (message.Status == "System stored1")
					{
						UpdateUserCloud();
					}
					if (message.Status == "User stored1")
					{
						MoveToMainPage();
					}
				});
			});
			// Replies from the SetName popups; Info identifies which popup answered, matching the
			// tags passed in Name_Clicked and Code_Clicked.
			MessagingCenter.Subscribe<NameMessage>(this, "NameMessage", (message) => {
				Device.BeginInvokeOnMainThread(() => {
					if (message.Info == "name2")
					{
						userName = message.Name;
						// Only the shown text is padded with three spaces; the field keeps the raw
						// value for validation.
						username.Text = "   " + userName;
						Process_User_Name();
					}
					if (message.Info == "code")
					{
						groupCode = message.Name;
						    groupcode.Text = "   " + groupCode;
						Process_Groupcode();
					}
				});
			});
		}

		async void DisplayNetworkError()
		{
			await DisplayAlert("Network connection error", "Please try again later", "OK");
		}
		void MoveToMainPage()
		{
			// The menu message is sent before the pop is queued, so the main menu is told while
			// this page is still present.
			MessagingCenter.Send(new GoToMainMenuMessage(), "GoToMainMenuMessage");
			Device.BeginInvokeOnMainThread(() => {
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
			string str;
			// Any platform other than Android gets the iOS help page.
			if (myPlatform == DevicePlatform.Android)
			{
				str = "https://www.grouptracking.example/existinggroup";
			}
			else
            {
				str = "https://www.grouptracking.example/existinggroupios";
			}
			await Browser.OpenAsync(str, BrowserLaunchMode.SystemPreferred);
		}
		async void Terms_Clicked(System.Object sender, System.EventArgs e)
		{
			await Browser.OpenAsync("https://www.grouptracking.example/terms", BrowserLaunchMode.SystemPreferred);
		}
		async void Privacy_Clicked(System.Object sender, System.EventArgs e)
		{
			await Browser.OpenAsync("https://www.grouptracking.example/privacy-statement", BrowserLaunchMode.SystemPreferred);
		}

		void Name_Clicked(System.Object sender, System.EventArgs e)
		{
			PopupNavigation.Instance.PushAsync((new SetName("Your username:                                  ", "name2", true)));
		}
		void Code_Clicked(System.Object sender, System.EventArgs e)
		{
			PopupNavigation.Instance.PushAsync((new SetName("Group code:                            ", "code", true)));

		}
		void Process_Groupcode()
        {
			// An empty reply leaves codeValid and the error label as they were.
			if (groupCode == "" || groupCode == null)
            {
				return;
            }
			if (groupCode.Length != 10) {
				label3.Text = "Group code must have 10 characters";
				codeValid = false;
				return;
			}
			label3.Text = "";
			var index = 0;
			string upperCode = "";
			// Each of the 10 characters is uppercased, so "ab12cd34ef" is stored as "AB12CD34EF";
			// the displayed text keeps what was typed.
			while (index < 10)
			{
				upperCode = upperCode + char.ToUpper(groupCode[index]);
				index++;
			}
			groupCode = upperCode;
			codeValid = true;
		}
		void Process_User_Name()
		{
			string alphabet = "ABCDEFGHIJKLMNOPQRSTUWVWXYZ";
			if (userName == "" || userName == null)
            {
				return;
            }
			string myname2 = userName;
			// The first character is uppercased before the length test, so "jo" is checked as 'J';
			// names of one character or more than 30 characters are refused.
			char firstLetter = Char.ToUpper(myname2[0]);
			bool letterFound = false;
			if (myname2.Length < 2 || myname2.Length > 30)
			{
				label3.Text = "Username must contain 2-30 characters)";
				userNameValid = false;
				return;
			}
			// Linear scan of the alphabet string; a first character such as '7' is not found, so
			// the name is refused.
			for (int ii = 0; ii < alphabet.Length; ii++)
			{
				if (firstLetter == alphabet[ii])
				{
					letterFound = true;
					break;
				}
			}
			if (!letterFound)
			{
				label3.Text = "First letter of name must be English alphabet (A...Z)";
				userNameValid = false;
				return;
			}
			label3.Text = "";
			userNameValid = true;
			userName = myname2;
		}
		/// <summary>
		/// Checks run in the order code, name, terms, and only the first failure's text is shown.
		/// </summary>
		async void OkButton_Clicked(System.Object sender, System.EventArgs e)
		{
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
			if (!license.IsChecked)
			{
				label3.Text = "You need to agree to the Terms of Service";
				return;
			}
			label3.Text = "";
			// The button fades out over one second before it is disabled; each failure path later
			// re-enables it and fades it back in.
			await OkButton.FadeTo(0, 1000, Easing.SinInOut);
			OkButton.IsEnabled = false;
			UpdateDbAndCloud();
		}

		async void UpdateDbAndCloud()
		{
			using var client = new System.Net.Http.HttpClient();
			bool notValid = false;
			label3.Text = "";
			try
			{
				// The group code is the path segment. A "Group not found" Result marks the code
				// invalid; otherwise Result2 holds the group password used by the later requests.
				var requestUri2 = myUrl + "GetGroupAdmin/" + groupCode;
				var result2 = await client.GetStringAsync(requestUri2);
				var passwordResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultDto>(result2);
				if (passwordResult.Result == "Group not found")
				{
					notValid = true;
				}
				else
				{
					receivedPassword = passwordResult.Result2;
				}
			} catch (Exception )
            {
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Network connection error", "Please try again later", "OK");
					OkButton.IsEnabled = true;
				});
				await OkButton.FadeTo(1, 1000, Easing.SinIn);
				return;
            }
			if (notValid)
			{
				Device.BeginInvokeOnMainThread(() => {
					DisplayAlert("Group code is not valid", "Please check code", "OK");
					OkButton.IsEnabled = true;
				});
				await OkButton.FadeTo(1, 1000, Easing.SinIn);
				return;
			}
			try
			{
				// Uses the password just received, so this request depends on the first one having
				// succeeded.
				var requestUri = myUrl + "GetUsers/" + groupCode + "/" + receivedPassword;
				var result = await client.GetStringAsync(requestUri);
				List <UserDto> checkUsers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserDto>>(result);
				var userCount = checkUsers.Count;
				// A group that already holds 50 or more users refuses the join before any names
				// are compared.
				if (userCount >= 50)
				{
					Device.BeginInvokeOnMainThread(() => {
						label3.Text = "There is already max number of users (50) in the group. Please ask group admin to delete unactive users";
					});
					notValid = true;
				}
				else
				{
					for (var ii = 0; ii < userCount; ii++)
					{
						// Names are compared with ==, so "Jo" and "jo" count as different; the
						// loop does not stop on a match, but the outcome is the same.
						if (checkUsers[ii].UserName == userName)
						{
							Device.BeginInvokeOnMainThread(() => {
								label3.Text = "There is already user with this name in the group. Ask group admin to delete user or use other name!";
							});
							notValid = true;
						}
					}
				}
			}
			catch (Exception ) {
				Device.BeginInvokeOnMainThread(() => {
					OkButton.IsEnabled = true;
					DisplayAlert("Network connection error", "Please try again later", "OK");
				});
				// A failure here also sets notValid, so the shared exit below re-enables the
				// button and fades it in.
				notValid = true;
			}
			if (notValid)
			{
				OkButton.IsEnabled = true;
				await OkButton.FadeTo(1, 1000, Easing.SinIn);
				return;
			}
			// Reached only when the group exists, has room, and has no user with this name.
			UpdateUserDatabase();
		}
		async void UpdateUserDatabase()
        {
			// Counts, for each color index, how many group members share this user's first letter;
			// only indices 0 to 9 are reset and scanned.
			var colorUsed = new int[500];
			int userCount = 0;
			using var client = new System.Net.Http.HttpClient();
			List<UserDto> checkUsers = null;
			try
			{
				var requestUri = myUrl + "GetSymbols/" + groupCode;
				var result = await client.GetStringAsync(requestUri);
				checkUsers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<UserDto>>(result);
				userCount = checkUsers.Count;
			}
			catch (Exception e1)
			{
				Device.BeginInvokeOnMainThread(() => {
					label3.Text = "";
					DisplayAlert("Network connection error", "Please try again later", "OK");
					ex2 = e1;
					OkButton.IsEnabled = true;
				});
				await OkButton.FadeTo(1, 1000, Easing.SinIn);
				return;
			}
			for (var ii = 0;  ii< 10; ii++)
            {
				colorUsed[ii] = 0;
            }
			char firstChar1 = char.ToUpper(userName[0]);
			for (var ii = 0; ii < userCount; ii++)
            {
				char firstChar2 = char.ToUpper(checkUsers[ii].UserName[0]);
				if (firstChar2 == firstChar1)
                {
					// Each member's MyColor is used directly as an index into colorUsed.
					colorUsed[checkUsers[ii].MyColor] = colorUsed[checkUsers[ii].MyColor]+1;
				}
            }
			myColor = 0;
			var minColorValue = 10000;
			// Strict < keeps the lowest index on ties. If red (0) and blue (1) both have 0, red is
			// chosen; if red has 1 and blue has 0, blue is chosen.
			for (var ii = 0; ii < 10; ii++)
			{
				if (colorUsed[ii] < minColorValue)
                {
					myColor = ii;
					minColorValue = colorUsed[ii];
				}
			}
			var mySymbol2="";
			// The marker file name joins the color name with the uppercased first letter; for
			// example, color 2 and "jo" give "green_MarkerJ.png".
			if (myColor == 0)
            {
				mySymbol2 = "red_Marker" + firstChar1.ToString() +  ".png";
			}
			if (myColor == 1)
			{
				mySymbol2 = "blue_Marker" + firstChar1.ToString() + ".png";
			}
			if (myColor == 2)
			{
				mySymbol2 = "green_Marker" + firstChar1.ToString() + ".png";
			}
			if (myColor == 3)
			{
				mySymbol2 = "yellow_Marker" + firstChar1.ToString() + ".png";
			}
			if (myColor == 4)
			{
				mySymbol2 = "brown_Marker" + firstChar1.ToString() + ".png";
			}
			if (myColor == 5)
			{
				mySymbol2 = "darkgreen_Marker" + firstChar1.ToString() + ".png";
			}
			if (myColor == 6)
			{
				mySymbol2 = "orange_Marker" + firstChar1.ToString() + ".png";
			}
			if (myColor == 7)
			{
				mySymbol2 = "paleblue_Marker" + firstChar1.ToString() + ".png";
			}
			if (myColor == 8)
			{
				mySymbol2 = "pink_Marker" + firstChar1.ToString() + ".png";
			}
			if (myColor == 9)
			{
				mySymbol2 = "purple_Marker" + firstChar1.ToString() + ".png";
			}
			mySymbol = mySymbol2;
			// Tables are created before the insert if they are absent; the row records this device
			// as a tracked, non-monitor user with group size 3.
			await _connection.CreateTableAsync<SystemInfo>();
			await _connection.CreateTableAsync<AlertLog>();
			await _connection.CreateTableAsync<LocationLog>();
			newsystem = new SystemInfo();
			newsystem.GroupCode = groupCode;
			newsystem.GroupPassword = receivedPassword;
			newsystem.UserName = userName;
			newsystem.TrackedUser = true;
			newsystem.MonitorUser = false;
			newsystem.PasswordProtect = false;
			newsystem.LastLocationRead = DateTime.UtcNow.ToLocalTime();
			newsystem.GroupSize = 3;
			await _connection.InsertAsync(newsystem);
			// The server post is not called directly; it runs when this page's own subscription
			// receives this status.
			MessagingCenter.Send(new InternalStatusMessage { Status = "System stored1" }, "InternalStatusMessage");
		}
		async void UpdateUserCloud()
        {
			using var client = new System.Net.Http.HttpClient();
			// The DTO carries the code, password, symbol and color chosen earlier, with the
			// subscription fields set to fixed starting values.
			UserDto updatedUser = new UserDto();
			updatedUser.UserName = userName;
			updatedUser.GroupCode = groupCode;
			updatedUser.GroupPassword = receivedPassword;
			updatedUser.MailAddress = "   ";
			updatedUser.MySymbol = mySymbol;
			updatedUser.MyColor = myColor;
			updatedUser.TrackedUser = true;
			updatedUser.MonitorUser = false;
			updatedUser.PasswordProtect = false;
			updatedUser.AdminUser = false;
			updatedUser.GroupSize = 3;
			updatedUser.GroupSizeUpdated = 3;
			updatedUser.CheckSubscriptionDate = DateTime.UtcNow.ToLocalTime();
			updatedUser.SubscriptionType = 1;
			updatedUser.SubscriptionCancelled = false;
			updatedUser.VersionNumber = 0;
			updatedUser.PurchaseToken = " ";
			updatedUser.Reserved1 = "";
			updatedUser.Reserved2 = "";
			var platform = DeviceInfo.Platform;
			string info = "";
			updatedUser.PricingModel = 1;
			// MoveToMainPage later reads this value to decide whether to show the trial alert.
			pricingModel = 1;
			if (platform == DevicePlatform.Android)
			{
				info = "Android, Version: ";
			} else
            {
				info = "iOS, Version: ";
			}
			// For example, "Android, Version: " followed by the device's OS version string.
			info = info + DeviceInfo.VersionString;
			updatedUser.DeviceInfo = info;
			try
			{
				var requestUri1 = myUrl + "SetUser";
				// The DTO is posted as UTF-8 JSON; a non-success status throws and takes the same
				// path as a network failure.
				var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(updatedUser);
				(await client.PostAsync(requestUri1, new System.Net.Http.StringContent(jsonData, System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
			} catch (Exception e)
			{
				Device.BeginInvokeOnMainThread(() => {
					DisplayAlert("Network connection error", "Please try again later", "OK");
					ex2 = e;
				});
				// not joined: the setup stored for it goes, so OK again stores one
				await _connection.DeleteAsync(newsystem);
				OkButton.IsEnabled = true;
				await OkButton.FadeTo(1, 1000, Easing.SinIn);
				return;
				}
			// Only a successful post reaches this message, which leads to MoveToMainPage.
			MessagingCenter.Send(new InternalStatusMessage { Status = "User stored1" }, "InternalStatusMessage");
		}
	}
}
