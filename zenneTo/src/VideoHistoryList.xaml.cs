/*
 * Lists a user's video alerts and, for a chosen alert, plays its video or shows its position on a
 * map. SetParameters must run first, because OnAppearing reads the alert list and user name it
 * stores and turns each AlertLog into a UserView row in list order. Selecting a row finds the
 * alert's sender in the stored user array by name, then opens either the video page or a MapPage.
 * Both pages are created on first use and reused for later selections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenneTo.Models;
namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoHistoryList : ContentPage
    {
        //Statement
        private List<AlertLog> videoHistoryList;
        private string userName;
        private Location myLocation;
        private UserInfo[] userList;
        private int Index;
        private int NumOfUsers;
        private bool IOS;
        private string tempath;
        /// <summary>
        /// Created lazily in Handle_ItemSelected, so later selections call SetParameters or SetPins
        /// again on this same instance.
        /// </summary>
        private VideoPlayer myVideoPlayer;
        private MapPage myMapPage;
        //Functions
        public VideoHistoryList()
        {
            InitializeComponent();
            myVideoPlayer = null;
            myMapPage = null;
        }
        /// <summary>
        /// index2 must be a valid index into userlist, or reading the user name throws.
        /// </summary>
        public void SetParameters(List<AlertLog> listTemp, UserInfo[] userlist, int index2, int numofusers, Location myloc, bool ios)
        {
            videoHistoryList = listTemp;
            userName = userlist[index2].UserName;
            userList = userlist;
            Index = index2;
            NumOfUsers = numofusers;
            IOS = ios;
            myLocation = myloc;
        }
        protected override void OnAppearing()
        {
            int length = videoHistoryList.Count;
            // Backgrounds alternate starting with grey: rows 0, 2 and 4 get #eff2f4, and rows 1, 3
            // and 5 get white.
            bool colorCheck = false;
            List<UserView> userViewList = new List<UserView>();
            label1.Text = "Video history of " + userName;

            for (int i = 0; i < length; i++)
            {
                UserView userView = new UserView();

                if (colorCheck == false)
                {
                    userView.BackColor = "#eff2f4";
                    colorCheck = true;
                }
                else
                {
                    userView.BackColor = "White";
                    colorCheck = false;
                }
                // The row's name slot holds the alert time as month/day/year with 24-hour hours
                // and minutes.
                userView.UserName = videoHistoryList[i].Time.ToString("MM/dd/yyyy HH:mm");
                userView.GeneralInfo = videoHistoryList[i].Text1;
                userView.Image = ImageSource.FromResource("zenneTo.Images.video.png");
                userView.GeneralInfo = "Movie";
                userView.Latitude = videoHistoryList[i].Latitude;

                userViewList.Add(userView);
                // Each pass rebinds a new collection built from every row added so far. With an
                // empty history, ItemsSource is never assigned.
                var UserViewList = new ObservableCollection<UserView>(userViewList);
                listView.ItemsSource = UserViewList;
            }

            base.OnAppearing();
        }
        private async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            int index = e.SelectedItemIndex;
            // Setting SelectedItem to null raises this handler again with index -1, so that case
            // only clears the selection and returns.
            if (index == -1)
            {
                listView.SelectedItem = null;
                return;
            }
            UserInfo[] myTempList = new UserInfo[1];
            // Row index matches videoHistoryList because rows were built in list order. Alerts
            // whose AlertUser is not in userList do nothing.
            myTempList[0] = SearchUser(videoHistoryList[index].AlertUser);
            if (myTempList[0] == null)
            {
                listView.SelectedItem = null;
                return;
            }
            // The copy keeps the user's name and symbol but takes the alert's coordinates, leaving
            // the entry in userList unchanged.
            myTempList[0] = new UserInfo { UserName = myTempList[0].UserName, MySymbol = myTempList[0].MySymbol, Latitude = videoHistoryList[index].Latitude, Longitude = videoHistoryList[index].Longitude };
            var action = await DisplayActionSheet(null, "CANCEL", null, "SHOW LOCATION", "SHOW VIDEO");
            if (action == "SHOW VIDEO")
            {
                // Outside iOS, the file at the Text1 path goes to the system's default handler. On
                // iOS it plays in the in-app VideoPlayer page.
                if (IOS == false)
                {
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(videoHistoryList[index].Text1)
                    });
                }
                else
                {
                    tempath = videoHistoryList[index].Text1;
                    if (myVideoPlayer == null)
                    {
                        myVideoPlayer = new VideoPlayer();
                    }
                    myVideoPlayer.SetParameters(tempath);
                    _ = Navigation.PushAsync(myVideoPlayer);
                }
            }
            if (action == "SHOW LOCATION")
            {
                if (myMapPage == null)
                {
                    myMapPage = new MapPage();
                }
                myMapPage.SetPins(myTempList, 0, 1, myLocation, IOS);
                // The push is queued and not awaited, so the selection below is cleared before the
                // map appears.
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        Navigation.PushAsync(myMapPage);
                    }
                );
            }
            // Cleared after either action or cancel, so the same row can be chosen again.
            listView.SelectedItem = null;
        }
        async private void Back_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Returns the first user whose UserName equals name exactly, comparing case-sensitively,
        /// or null when none match.
        /// </summary>
        private UserInfo SearchUser(string name)
        {
            int i;
            int length = userList.Length;

            for (i = 0; i < length; i++)
            {
                if (name == userList[i].UserName)
                {
                    return userList[i];
                }
            }
            return null;
        }
    }
}
