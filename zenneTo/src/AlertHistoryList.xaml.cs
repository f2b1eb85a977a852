/*
 * Shows one user's alert log as a list of rows, each with a time, text and icon, and opens a map
 * at an alert's position when a row is tapped. SetParameters must be called before the page
 * appears, because OnAppearing reads the alert list and user name it stores. The rows are rebuilt
 * from the alert list each time the page appears. Tapping a row looks up the alert's user by name
 * in the stored user array, overwrites that entry's coordinates with the alert's, and passes it to
 * one MapPage that is reused across taps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;

using System.Collections.ObjectModel;

using zenneTo.Models;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertHistoryList : ContentPage
    {
        List<AlertLog> alertHistoryList;
        string userName;
        UserInfo[] userList;
        int Index;
        int NumOfUsers;
        Location myLocation;
        bool IOS;
        string tempath;
        /// <summary>
        /// Created on the first row tap and reused afterwards, so later taps push the same page
        /// instance.
        /// </summary>
        MapPage myMapPage;

        public AlertHistoryList()
        {
            InitializeComponent();

            myMapPage = null;
        }

        public void SetParameters(List<AlertLog> listTemp,UserInfo[] userlist,int index2,int numofusers, Location myloc,bool ios)
        {
            alertHistoryList = listTemp;
            // index2 must be a valid index into userlist, or this read throws.
            userName = userlist[index2].UserName;
            userList = userlist;
            Index = index2;
            NumOfUsers = numofusers;
            myLocation = myloc;
            IOS = ios;          
        }

        protected override void OnAppearing()
        {

            // With zero entries the label shows the no-alerts message, the loop does not run, and
            // the list source keeps whatever it held before.
            int Num = alertHistoryList.Count;

            if (Num == 0)
            {
                label1.Text = "No alerts found for given date/time range";
            }
            else
            {
                label1.Text = "Alert history of " + userName;
            }


            List<UserView> temp = new List<UserView>();

            UserView utemp;
            // Row backgrounds alternate: row 0 gets #eff2f4, row 1 White, row 2 #eff2f4 again.
            bool colorToggle = false;

            for (int i = 0; i < Num; i++)
            {
                utemp = new UserView();

                utemp.UserName = alertHistoryList[i].Time.ToString("MM/dd/yyyy HH:mm");

                utemp.GeneralInfo = alertHistoryList[i].Text1;

                if (colorToggle == false)
                {
                    utemp.BackColor = "#eff2f4";
                    colorToggle = true;
                }
                else
                {
                    utemp.BackColor = "White";
                    colorToggle = false;
                }

                // Any AlertMainType other than these five exact strings leaves Image unset, so
                // that row shows no icon.
                if (alertHistoryList[i].AlertMainType == "Place notification")
                {
                    utemp.Image = ImageSource.FromResource("zenneTo.Images.placemarker.png");
                }
                else if (alertHistoryList[i].AlertMainType == "Battery alert")
                {
                    utemp.Image = ImageSource.FromResource("zenneTo.Images.battery.png");
                }
                else if (alertHistoryList[i].AlertMainType == "Button/shake alert")
                {
                    utemp.Image = ImageSource.FromResource("zenneTo.Images.icons8-high-importance-96.png");
                }
                else if (alertHistoryList[i].AlertMainType == "Move notification")
                {
                    utemp.Image = ImageSource.FromResource("zenneTo.Images.icons8-walking-96.png");
                }
                else if (alertHistoryList[i].AlertMainType == "Activity notification")
                {
                    utemp.Image = ImageSource.FromResource("zenneTo.Images.icons8-shake-phone-96.png");
                }

                temp.Add(utemp);

                // A new collection is built and assigned on every pass, and the last assignment
                // holds all rows.
                ObservableCollection<UserView> _uList = new ObservableCollection<UserView>(temp);

                listView.ItemsSource = _uList;
            }

            base.OnAppearing();

        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // Clearing SelectedItem at the end of this handler reports index -1, which this branch
            // ignores.
            int Index2 = e.SelectedItemIndex;
            if (Index2 == -1)
            {
                listView.SelectedItem = null;
                return;
            }

            // SetPins gets a one-element array holding only the alert's user.
            UserInfo[] templist = new UserInfo[1];
            templist[0] = SearchUser(alertHistoryList[Index2].AlertUser);

            // A user name missing from userList drops the tap and only clears the selection.
            if (templist[0] == null)
            {
                listView.SelectedItem = null;
                return;
            }

            // This changes the shared entry in userList itself, so that user's stored position
            // becomes the alert's position.
            templist[0].Latitude = alertHistoryList[Index2].Latitude;
            templist[0].Longitude = alertHistoryList[Index2].Longitude;

            if (myMapPage == null)
            {
                myMapPage = new MapPage();
            }

            myMapPage.SetPins(templist, 0, 1, myLocation, IOS);

            Navigation.PushAsync(myMapPage);
            

            listView.SelectedItem = null;
                              
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Linear search for an exact, case-sensitive name match; returns the first match, or null
        /// when there is none.
        /// </summary>
        private UserInfo SearchUser(string name)
        {
            int Num = userList.Length;

            for (int i = 0; i < Num; i++)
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
