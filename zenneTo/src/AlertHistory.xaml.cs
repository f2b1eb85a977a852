/*
 * Lets the user pick a start and end date and time, then shows the selected user's alert log
 * entries that fall inside that window. SetParameters must be called before the page is used: it
 * stores the connection, the user array and index, seeds both time pickers and copies the picker
 * values into fields. Picker change handlers keep those fields current. The button combines them
 * into a range, queries AlertLog, fades itself out and pushes a list page with the results. When
 * the page appears again, the historyClicked flag makes the button fade back in.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using SQLite;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using zenneTo.Models;
using System.Linq;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertHistory : ContentPage
    {
        SQLiteAsyncConnection _connection;
        private UserInfo selectedUser;
        private DateTime startDate;
        private DateTime endDate;
        private TimeSpan startTime;
        private TimeSpan endTime;
        private UserInfo[] userList;
        private int Index;
        private int NumOfUsers;
        private Location myLocation;
        bool IOS;
        private AlertHistoryList myAlertHistoryList;
        /// <summary>
        /// Set only after the button fades out, so OnAppearing restores the button's opacity only
        /// when returning from the result page.
        /// </summary>
        bool historyClicked;

        public AlertHistory()
        {
            InitializeComponent();
            historyClicked = false;
        }
        protected override void OnAppearing()
        {
            RefreshButtons();
        }
        async void RefreshButtons()
        {
            if (historyClicked)
            {
                await OkButton.FadeTo(1, 1000, Easing.SinIn);
                historyClicked = false;
            }
        }
        public void SetParameters(SQLiteAsyncConnection connection2, UserInfo [] userlist, int index2, int numofusers, Location myloc, bool ios)
        {
            _connection = connection2;
            userList = userlist;
            Index = index2;
            NumOfUsers = numofusers;
            // index2 must be a valid position in userlist, or this throws.
            selectedUser = userlist[index2];
            myLocation = myloc;
            IOS = ios;

            image1.Source = ImageSource.FromResource("zenneTo.Images.calendar2.png");
            // Both pickers start at the current time of day, so unchanged pickers give a window
            // from that time on the start date to the same time on the end date.
            startTimePicker.Time = DateTime.Now.TimeOfDay;
            endTimePicker.Time = DateTime.Now.TimeOfDay;
            // Copying the values here means the fields match the pickers even if no change event
            // ever fires.
            StoreTimes();
            StoreDates();
        }
        void OnTimePickerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            StoreTimes();
        }
        void OnTimePickerPropertyChanged2(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            StoreTimes();
        }
        private void Back_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                Navigation.PopAsync();
            });
        }
        void OnDateSelected(object sender, DateChangedEventArgs args)
        {
            StoreDates();
        }
        void OnSwitchToggled(object sender, ToggledEventArgs args)
        {
            // A toggle re-reads only the dates, not the times.
            StoreDates();
        }
        void StoreDates()
        {
            startDate = startDatePicker.Date;
            endDate = endDatePicker.Date;
        }
        void StoreTimes()
        {
            startTime = startTimePicker.Time;
            endTime = endTimePicker.Time;
        }
        async void Button_Clicked(object sender, EventArgs args)
        {
            DateTime datestart = new DateTime();
            DateTime dateend = new DateTime();

            datestart = startDate.Date;
            // Example: midnight of the start date plus a start time of 09:30 gives 09:30 on that
            // day.
            datestart = datestart.Add(startTime);

            dateend = endDate.Date;
            dateend = dateend.Add(endTime);

            // Every AlertLog row is loaded and then filtered in memory. The bounds are exclusive,
            // so entries exactly at the start or end are dropped. If the end comes before the
            // start, the list is empty.
            var userLog = (await _connection.Table<AlertLog>().ToListAsync()).Where(
                l => l.Time > datestart && l.Time < dateend && l.AlertUser == selectedUser.UserName && l.AlertMainType != "Movie" );

            List<AlertLog> histList = userLog.ToList();
            // The one-second fade finishes before navigation begins.
            await OkButton.FadeTo(0, 1000, Easing.SinInOut);
            historyClicked = true;

            myAlertHistoryList = new AlertHistoryList();
            myAlertHistoryList.SetParameters(histList, userList, Index, NumOfUsers, myLocation, IOS);
            await Navigation.PushAsync(myAlertHistoryList);
        }
        async void Help_Clicked(object sender, EventArgs e)
        {
            // Opens the help page in the system-preferred browser.
            await Browser.OpenAsync("https://www.tracker-help.example/alerthistory", BrowserLaunchMode.SystemPreferred);
        }
    }
}
