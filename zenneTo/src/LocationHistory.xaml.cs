using System;

using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using SQLite;

using zenneTo.Models;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationHistory : ContentPage
    {
        #region Fields
        SQLiteAsyncConnection _connection;
        UserInfo selectedUser;

        DateTime startDate;
        DateTime endDate;

        TimeSpan startTime;
        TimeSpan endTime;

        bool historyClicked;
        #endregion

        #region Cons and Init
        public LocationHistory()
        {
            InitializeComponent();

            image1.Source = ImageSource.FromResource("zenneTo.Images.calendar2.png");

            //set history clicked to false everytime we enter the page
            historyClicked = false;
        }
        protected override void OnAppearing()
        {
            //restore buttons 
            RefreshButtons();
        }
        public void SetParameters(UserInfo user1, SQLiteAsyncConnection connection1)
        {
            //get connection
            _connection = connection1;
            selectedUser = user1;

            //set times in pickers
            startTimePicker.Time = DateTime.Now.TimeOfDay;
            endTimePicker.Time = DateTime.Now.TimeOfDay;
           
            StoreTimes();
            StoreDates();
        }
        #endregion
        
        #region PropertyChanged
        void OnTimePickerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // event handler when the time amends so we can collect the updated values
            StoreTimes();
        }
        #endregion
        

        // restore the buttons to their original value
        async void RefreshButtons()
        {
            if (historyClicked == true)
            {
                await OkButton.FadeTo(1, 1000, Easing.SinIn);
                historyClicked = false;
            }
        }

        void OnTimePickerPropertyChanged2(object sender, PropertyChangedEventArgs args)
        {
            // event handler when the time amends so we can collect the updated values
            StoreTimes();
        }

        void Back_Clicked(object sender, EventArgs e)
        {
            //back button pressed 
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync();
            });
        }

        //method executed whenever a date is selected
        void OnDateSelected(object sender, DateChangedEventArgs args)
        {
            //event handler when the dates amend so that we can collect the updated values
            StoreDates();
        }

        void OnSwitchToggled(object sender, ToggledEventArgs args)
        {
            //event handler when the switch value amends so that we can collect the updated values
            StoreDates();
        }

        void StoreDates()
        {
            //store the dates in the proper variables
            startDate = startDatePicker.Date;
            endDate = endDatePicker.Date;
        }

        void StoreTimes()
        {
            //store the times in the proper variables
            startTime = startTimePicker.Time;
            endTime = endTimePicker.Time;

           
        }

        //get the data on button clock and push the MapPage
        async void Button_Clicked(object sender, EventArgs args)
        {
            //event execute method when the history button is pressed
            DateTime datestart = new DateTime();                                        //initialise start and end dates
            DateTime dateend = new DateTime();
           
            datestart = startDate.Date;                                                 //get them from the proper page variables
            datestart = datestart.Add(startTime);

            dateend = endDate.Date;                                                     //get them fro mthe proper page variables
            dateend = dateend.Add(endTime);

            var logList = await _connection.Table<LocationLog>().ToListAsync();         //read all the locations from the internal storage database

            //find all the locations of the selected user and for the selected period 
            var userLog = logList.Where(l => l.LocalTime > datestart && selectedUser.UserName == l.UserName && l.LocalTime < dateend).OrderBy(l => l.LocalTime);

            //get them in a list
            List<LocationLog> histList = userLog.ToList();

            if (histList.Count < 1)     //if there is no location registered in the selected period show and error message
            {
                
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("No locations found.", "Please check start/end dates!", "Ok");
                });
                return;
            }

            bool IOS = true;                                                            //in order to find the appropriate marker image 
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                IOS = false;
            }

            await OkButton.FadeTo(0, 1000, Easing.SinInOut);

            historyClicked = true;

            //load map page adn update its values
            MapPage myMapPage = new MapPage();

            myMapPage.SetRoute(histList, IOS);                                          //set history values to be displayed
           
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(myMapPage);                                  //get back to the map page
            });
        }

        async void Help_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.zenneto.example/locationhistory", BrowserLaunchMode.SystemPreferred);
        }
    }
}
