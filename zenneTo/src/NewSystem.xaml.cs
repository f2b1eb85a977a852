/*
 * Collects a username and e-mail address for a new group, then creates the local SQLite tables,
 * registers the user as an admin on the server, fetches a group code and stores a SystemInfo row
 * before handing off to the main menu. Popups return the entered values through NameMessage, and
 * the handlers validate them into fields that OkButton_Clicked checks. After the OK press, control
 * runs through InternalStatusMessage: UpdateDbAndCloud sends "System stored", whose handler calls
 * UpdateUserCloud, which sends "User stored", whose handler calls MoveToMainPage. That chain
 * relies on the subscriptions made in the constructor.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Plugin.LocalNotifications;
using Xamarin.Essentials;
using SQLite;
using zenneTo.Models;
using Newtonsoft.Json;
using zenneTo.Dtos;
using Xamarin.Forms.Xaml;
using System.Security.Cryptography;
using Rg.Plugins.Popup.Services;


namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSystem : ContentPage
    {
        public const int VERSIONNUMBER = 1;
        private string systemPassword;
        private string userEmailAddress;
        private SQLiteAsyncConnection _connection;
        private Exception ex2;
        private string mySymbol;
        private int myColor;
        private string myUrl;
        private string userName;
        private string systemCode;
        private SystemInfo newsystem;
        /// <summary>
        /// Set only by Process_User_Name and Process_Email, and read by OkButton_Clicked before
        /// anything is stored.
        /// </summary>
        private bool userNameValid;
        private bool emailAddressValid;
        /// <summary>
        /// Blocks a second OK press while a creation run is in progress; UpdateUserCloud resets it
        /// on the failure paths that keep the page open.
        /// </summary>
        private bool buttonPressed;
        private DevicePlatform myPlatform;

        public Color BarBackgroundColor { get; private set; }

        public NewSystem(string url1, SQLiteAsyncConnection connection1)
        {
            myUrl = url1;
            _connection = connection1;
            InitializeComponent();
            systemPassword = "";
            userEmailAddress = null;
            userName = "";
            username1.Text = "";
            mailaddress.Text = "";
            label3.Text = " ";
            userNameValid = false;
            emailAddressValid = false;
            image2.Source = ImageSource.FromResource("zenneTo.Images.mail.png");
            image3.Source = ImageSource.FromResource("zenneTo.Images.username.png");
            buttonPressed = false;
            // Subscribing here, before the page is shown, means both the popup replies and the
            // internal status chain are handled from the start.
            HandleReceivedMessages();
            myPlatform = DeviceInfo.Platform;

        }

        protected override void OnAppearing()
        {
        }

        // Off the stack it stops answering, else a later NewSystem's group is created twice
        protected override void OnDisappearing()
        {
            if (Parent != null) return;
            MessagingCenter.Unsubscribe<Messages.InternalStatusMessage>(this, "InternalStatusMessage");
            MessagingCenter.Unsubscribe<Messages.NameMessage>(this, "NameMessage");
        }

        private void HandleReceivedMessages()
        {
           
            // Each status handler moves to the main thread, so UI calls and DisplayAlert inside
            // the steps it starts run there.
            MessagingCenter.Subscribe<Messages.InternalStatusMessage>(this, "InternalStatusMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (message.Status == "System stored")
                    {
                       UpdateUserCloud();
                    }

                    if (message.Status == "User stored")
                    {
                      MoveToMainPage();
                    }

                });
            });

            MessagingCenter.Subscribe<Messages.NameMessage>(this, "NameMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The Info values "name" and "mail" are the same tags that Name_Clicked and
                    // Email_Clicked pass to SetName. The label gets three leading spaces for
                    // display only; the stored field keeps the raw value that is validated.
                    if (message.Info == "name")
                    {
                        userName = message.Name;
                        username1.Text = "   " + userName;
                        Process_User_Name();
                    }

                    if (message.Info == "mail")
                    {
                        userEmailAddress = message.Name;
                        mailaddress.Text = "   " + userEmailAddress; 
                        Process_Email();
                    }
                });
            });
        }

        private void MoveToMainPage()
        {

            var groupCodeTitle = "Group code is: " + systemCode;

            // The database and main-menu messages are sent before the alert is queued, so
            // listeners react while this page is still closing.
            MessagingCenter.Send(new Messages.DataBaseReadyMessage { DatabaseStatus = "created" },
                     "DataBaseMessage");

            MessagingCenter.Send(new Messages.GoToMainMenuMessage { }, "GoToMainMenuMessage");

            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(groupCodeTitle, "Group code and details sent to you by email", "OK");
                Navigation.PopAsync();
            });

        }
      
        private async void Help_Clicked(System.Object sender, System.EventArgs e)
        {
            var uri1 = "";
            // Any platform other than Android gets the iOS help page.
            if (myPlatform == DevicePlatform.Android) uri1 = "https://www.locatorapp.example/newgroup";
            else uri1 = "https://www.locatorapp.example/newgroupios";
               
            await Browser.OpenAsync(uri1);

        }

        private async void Terms_Clicked(System.Object sender, System.EventArgs e)
        {

            await Browser.OpenAsync("https://www.locatorapp.example/terms");

        }


        private async void Privacy_Clicked(System.Object sender, System.EventArgs e)
        {
           
            await Browser.OpenAsync("https://www.locatorapp.example/privacy-statement");

        }

        private async void Back_Clicked(System.Object sender, System.EventArgs e)
        {
           await Navigation.PopAsync();

        }

        private void Name_Clicked(System.Object sender, System.EventArgs e)
        {
            var _popUpName = new SetName("Your username:                                  ", "name", true);
            PopupNavigation.Instance.PushAsync(_popUpName);

        }

        private void Email_Clicked(System.Object sender, System.EventArgs e)
        {
            var _popUpName = new SetName("Your e-mail address:                            ", "mail", true);
            PopupNavigation.Instance.PushAsync(_popUpName);
        }

        /// <summary>
        /// Builds a 20-character group password. Each character takes 4 random bytes as an unsigned
        /// 32-bit value and reduces it modulo the 40-character set. For example, a value of 85
        /// gives 85 % 40 = 5, which selects 'F'. Characters listed more than once in chars are
        /// drawn proportionally more often.
        /// </summary>
        private string CreatePassword()
        {
           
            var chars = "ABCDEFGHIJKLMNOPQRSTUWVWXYZ0123456789MN0";
            var length = chars.Length;
            int n; int n2;
            var result = "";
            using (var random = RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];
                for (n2 = 0; n2 < 20; n2++)
                {
                    random.GetBytes(buffer);
                    n = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)length);
                    result += chars[n];
                }
            }

            return result;
        }

        private void Process_User_Name()
        {
            // Contains every letter A to Z, so the loop below accepts any ASCII letter after it is
            // uppercased.
            var alphabets = "ABCDEFGHIJKLMNOPQRSTUWVWXYZ";

            if (userName == null) { return; }

            var checkname = userName;
            
            bool result = false;
            // Lengths from 2 to 30 inclusive pass, so a 30-character name is accepted.
            if((checkname.Length < 2) || (checkname.Length > 30))
            {
                label3.Text = "Name must have at least 2 and less than 30 characters)";
 
                userNameValid = false;
                return;

            }

            // For example, "bob" gives 'B', which matches, and the marker becomes
            // "red_MarkerB.png".
            char firstLetter = char.ToUpper(checkname[0]);

            foreach (char character in alphabets)
            {
                if (firstLetter == character)
                {
                    result = true;
                    break;
                }
            }

            if(!result)
            {
                label3.Text = "First letter of name must be English alphabet (A...Z)";              
                userNameValid = false;
                return;
            }

            label3.Text = "";
            mySymbol = "red_Marker" + firstLetter + ".png";
            myColor = 0;
            userName = checkname;
            userNameValid = true;
        }

        private void Process_Email()
        {

            if (userEmailAddress == null) { emailAddressValid = false;
                return;
            }

            // The only check is that an '@' is present: "a@b" passes and "ab" fails.
            var foundatindex = userEmailAddress.IndexOf('@');
            if (foundatindex == -1)
            {
                label3.Text = "Please give valid email address!";
                emailAddressValid = false;
                return;
            }

            label3.Text = "";
          
            label3.Text = "";
            emailAddressValid = true;


        }

        /// <summary>
        /// The checks run in a fixed order, and only the first failure is shown. The buttonPressed
        /// guard comes after validation, so invalid input never locks the button.
        /// </summary>
        private async void OkButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!userNameValid) { label3.Text = "Name is not correct"; return; }

            if(!emailAddressValid) { label3.Text = "E-mail address is not correct"; return; }

            if(!license.IsChecked) { label3.Text = "You need to agree to the Terms of Service"; return;  }


            if (buttonPressed) { return; };
            buttonPressed = true;
            await OkButton.FadeTo(0, 1000, Easing.SinInOut);

            // Not awaited. Progress is reported through messages, so label3 is cleared immediately
            // while the work continues.
            UpdateDbAndCloud();
            label3.Text = "";
        }

        private async void UpdateDbAndCloud()
        {

            // Each table is created in turn and awaited before "System stored" is sent, so
            // SystemInfo exists before UpdateUserCloud inserts into it.
            await _connection.CreateTableAsync<SystemInfo>();
            await _connection.CreateTableAsync<AlertLog>();
            await _connection.CreateTableAsync<LocationLog>();
            MessagingCenter.Send(new Messages.InternalStatusMessage { Status = "System stored" },
                  "InternalStatusMessage");
           
        }

        private async void UpdateUserCloud()
        {
            string uri;
            // Used only for the GroupSize sent to the server, a value from 0 to 99999. The local
            // row stores 3 instead.
            Random rnd1 = new Random();
            using HttpClient client = new HttpClient();
            var dto1 = new UserDto();

            // A new password is generated on every attempt, so a retry after a failed POST
            // registers with a different password.
            systemPassword = CreatePassword();
            dto1.UserName = userName;
            dto1.GroupPassword = systemPassword;
            dto1.MailAddress = userEmailAddress;
            dto1.MySymbol = mySymbol;
            dto1.MyColor = myColor;
            dto1.TrackedUser = true;
            dto1.MonitorUser = true;
            dto1.PasswordProtect = false;
            dto1.AdminUser = true;
            dto1.GroupSize = rnd1.Next(100000);
            dto1.GroupSizeUpdated = 5;
            dto1.VersionNumber = VERSIONNUMBER;
            dto1.PurchaseToken = "Demo";

            var platform1 = DeviceInfo.Platform;
            string sub1;
            // Both platform branches set SubscriptionType to 0 and differ only in the DeviceInfo
            // text, for example "Android, Version: " followed by the OS version.
            dto1.PricingModel = 1;
            if (platform1 == DevicePlatform.Android)
            {
                sub1 = "Android, Version: ";
                dto1.SubscriptionType = 0;
            }
                
            else 
            {
                sub1 =  "iOS, Version: ";
                dto1.SubscriptionType = 0;
            }
            

            sub1 += DeviceInfo.VersionString;

            dto1.DeviceInfo = sub1;


            dto1.CheckSubscriptionDate = DateTime.UtcNow;
            // The end date is 14 days after the check date, both in UTC.
            dto1.EndSubscriptionDate = (DateTime.UtcNow).AddDays(14);
            dto1.SubscriptionCancelled = false;
            dto1.Reserved1 = "";
            dto1.Reserved2 = "";

            try
            {
                // myUrl is concatenated with the endpoint name and no separator is added.
                uri = myUrl + "SetUser";
                var json1 = JsonConvert.SerializeObject(dto1);
                var response = await client.PostAsync(uri, new StringContent(json1, System.Text.Encoding.UTF8, "application/json"));

                // A non-success status restores the OK button and clears the guard, so the user
                // can press it again.
                if (!response.IsSuccessStatusCode)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Network connection error", "Please try again later", "OK");

                    });
                    await OkButton.FadeTo(1, 1000, Easing.SinIn);
                    buttonPressed = false;
                    return;

                }

            }
            catch(Exception ex1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Network connection error", "Please try again later", "OK");

                });
                ex2 = ex1;
                await OkButton.FadeTo(1, 1000, Easing.SinIn);
                buttonPressed = false;
                return;
            }


            try
            {

                // The e-mail, name and password are inserted as raw path segments, so the server
                // looks the group up with the same values posted above.
                uri = myUrl + "GetGroupCode/" + userEmailAddress + "/" + userName + "/"
                    + systemPassword;

                var content = await client.GetStringAsync(uri);

                ResultDto result1 = JsonConvert.DeserializeObject<ResultDto>(content);

                // The literal "Not found" is treated as a failure; any other string is taken as
                // the group code.
                if (result1.Result == "Not found")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Network connection error", "Please try again later", "OK");

                    });
                    await OkButton.FadeTo(1, 1000, Easing.SinIn);
                    buttonPressed = false;
                    return;
                }

                systemCode = result1.Result;
        
            }
            catch (Exception ex1)
            {
                // Unlike the other failure paths, this one leaves the page instead of restoring
                // the button, so buttonPressed is not reset.
                Device.BeginInvokeOnMainThread( () => {
                    DisplayAlert("Network connection error", "Please try again later", "OK");
                    Navigation.PopAsync();
                });
                ex2 = ex1;
                return;
            }

    
            newsystem = new SystemInfo();
            // systemCode is assigned only after a successful lookup, so this check applies to a
            // null Result from the server.
            if(systemCode != null) { newsystem.GroupCode = systemCode; }
            
            newsystem.GroupPassword = systemPassword;
            newsystem.UserName = userName;
            newsystem.TrackedUser = true;
            newsystem.MonitorUser = true;
            newsystem.PasswordProtect = false;
            // Stored in local time, while the subscription dates sent to the server are in UTC.
            newsystem.LastLocationRead = DateTime.UtcNow.ToLocalTime();
            newsystem.GroupSize = 3;

            await _connection.InsertAsync(newsystem);

            // Sent only after the row is inserted, so MoveToMainPage never runs without a stored
            // SystemInfo.
            MessagingCenter.Send(new Messages.InternalStatusMessage { Status = "User stored" },
                  "InternalStatusMessage");
           
        }
    }
}
