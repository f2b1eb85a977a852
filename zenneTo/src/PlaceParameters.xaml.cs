/*
 * Lists a group user's places fetched from a web service, and lets the user add, delete or map
 * them. SetParameters stores the location, base URL and account info, then starts LoadPlaces.
 * LoadPlaces rebuilds _placeList from GetPlaces and calls OnAppearing to bind the list and report
 * a failed request. Adding goes through MessagingCenter: a NameMessage or PlaceStoreMessage makes
 * SavePlace post the place, and its PlaceSavedMessage reloads the list and sends
 * PlaceAlertMessage. The network methods share the connectionError flag, which OnAppearing turns
 * into one alert and then clears.
 */
using System;
using System.Net.Http;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zenneTo.Models;
using zenneTo.Messages;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using zenneTo.Dtos;
using System.Collections.ObjectModel;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceParameters : ContentPage
    {
        /// <summary>
        /// Device position; Add_Clicked passes it on, and LoadPlaces uses it as the center of every
        /// "Around Me" row.
        /// </summary>
        Location myLocation;
        string myUrl;
        ObservableCollection<Place> _placeList;
        /// <summary>
        /// selectedPlace and selectedIndex are set when a row is selected, and are read afterwards
        /// by the map action and by DeletePlace.
        /// </summary>
        Place selectedPlace;
        int selectedIndex;
        SystemInfo _systemInfo;
        /// <summary>
        /// Set by SavePlace, DeletePlace or LoadPlaces when a request fails; OnAppearing shows one
        /// alert for it and clears it.
        /// </summary>
        bool connectionError;

        int aroundRange;

        string lastName = "";
        int lastRange = 0;
        double lastLatitude = 0;
        double lastLongitude = 0;
        string lastAddress = "";
        int errorCounter = 0;
        Exception e2 = default;
        /// <summary>
        /// Set when the matching button fades out on click, so RefreshButtons fades only that
        /// button back in.
        /// </summary>
        bool placeClicked;
        bool aroundMeClicked;

        public PlaceParameters()
        { 
            InitializeComponent();
            // Subscriptions are made once, here in the constructor, and stay until OnDisappearing
            // finds the page off the stack.
            OrderMessages();
            placeClicked = false;
            aroundMeClicked = false;
        }

        public void SetParameters(Location location1, string myUrl1, SystemInfo systeminfo)
        {
            myLocation = location1;
            myUrl = myUrl1;
            _systemInfo = systeminfo;
            connectionError = false;
            // LoadPlaces is async void: it returns at its first await, so the list fills in later.
            LoadPlaces();
            lastName = "";
            lastRange = 0;
            lastLatitude = 0;
            lastLongitude = 0;
            lastAddress = "";
            errorCounter = 0;

        }

        protected override void OnAppearing()
        {
            RefreshButtons();
            // The flag gives one alert and is then cleared, so the next appearance does not repeat
            // it.
            if(connectionError)
            {  DisplayAlert("Server connection error.", " Try again later.", "Ok");
                connectionError = false;
            }
          // Rebinds every time, because LoadPlaces swaps in a new collection instead of changing
          // the old one; DeletePlace's Remove shows through the existing binding.
          listView.ItemsSource = _placeList;
        }

        // Off the stack it stops taking places, else a later places page's place is saved twice
        protected override void OnDisappearing()
        {
            // Parent is still set while another page covers this one, so subscriptions survive
            // pushes to PlaceNames or MapPage.
            if (Parent != null) return;
            MessagingCenter.Unsubscribe<NameMessage>(this, "NameMessage");
            MessagingCenter.Unsubscribe<PlaceStoreMessage>(this, "PlaceStoreMessage");
        }

        async void RefreshButtons()
        {
            // Each fade takes one second; awaiting them runs the two in turn.
            if(aroundMeClicked == true)
            {
                await AroundMeButton.FadeTo(1, 1000, Easing.SinIn);
                aroundMeClicked = false;
            }
            if (placeClicked == true)
            {
                await PlaceButton.FadeTo(1, 1000, Easing.SinIn);
                placeClicked = false;
            }
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());
        }

        private async void Add_Clicked(object sender, EventArgs e)
        {

            PlaceNames myPlaceNames = new PlaceNames();

            // The button stays faded while PlaceNames is open; placeClicked makes RefreshButtons
            // restore it when this page appears again.
            await PlaceButton.FadeTo(0, 1000, Easing.SinInOut);//Set transparent
            placeClicked = true;

            myPlaceNames.SetParameters(myLocation.Latitude, myLocation.Longitude, myUrl, _systemInfo, _placeList);

            await Navigation.PushAsync(myPlaceNames);

        }

        void OrderMessages()
        {
            
            // Captured by the NameMessage handler and reset on each message.
            int aroundRangeTemp;
            // Add place from popups
            MessagingCenter.Subscribe<NameMessage>(this, "NameMessage", (message) =>
            {
                if (message.Info == "aroundme")
                {
                    aroundRangeTemp = 0;
                    // A null or non-numeric Name leaves 0, which fails the range check: "abc"
                    // gives 0 and the alert, while "500" saves a 500 m place.
                    if (message.Name != null) { Int32.TryParse(message.Name, out aroundRangeTemp); }
                    if (aroundRangeTemp < 20 || aroundRangeTemp > 30000) { DisplayAlert("Place range should be between 20 - 30000 meters", "Please correct value", "OK"); }
                    else
                    {
                        // Around Me is stored with 0,0 coordinates, which LoadPlaces replaces with
                        // the current location on each load; SavePlace also ignores the " "
                        // address for this type.
                        SavePlace("around", "", aroundRangeTemp, 0, 0, " ");    // 20-30000m possible  

                    }
                }
                // Runs for any NameMessage, so the faded button comes back even after an
                // out-of-range value.
                RefreshButtons();
            });


            // Add place from popups
            MessagingCenter.Subscribe<PlaceStoreMessage>(this, "PlaceStoreMessage", (message) =>
            {
                SavePlace("place", message.Name, message.Range, message.Latitude, message.Longitude, message.Address);

            });



            // After place saved retrieves all places again for update
            MessagingCenter.Subscribe<PlaceSavedMessage>(this, "PlaceSavedMessage", (message) =>
            {
                    // Only SavePlace sends this, and only after a successful post; the reload
                    // brings in the stored entry, and the alert message lets other subscribers
                    // update.
                    LoadPlaces();
                    MessagingCenter.Send(new PlaceAlertUpdateMessage { Name = "Place" }, "PlaceAlertMessage");


            });

        }

        private async void Around_Clicked(object sender, EventArgs e)
        {
            await AroundMeButton.FadeTo(0, 1000, Easing.SinInOut);//Set transparent
            aroundMeClicked = true;
            // "aroundme" is the Info value the NameMessage handler checks before it reads the
            // range.
            await PopupNavigation.Instance.PushAsync(new SetName("Around me range (meters):                  ", "aroundme",false));
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selection work is posted to the main thread instead of running inside the event.
            Device.BeginInvokeOnMainThread(() => Handle_ItemSelected2(sender, e));
        }

        void Handle_ItemSelected2(object sender, SelectedItemChangedEventArgs e)
        {

            // Clearing listView.SelectedItem raises this event again with null; that event is
            // ignored here, so the action sheet does not open twice.
            if (e.SelectedItem != null)
            {
                selectedPlace = e.SelectedItem as Place;
                Device.BeginInvokeOnMainThread(() => Handle_ItemSelected3());
            }
        }

        async void Handle_ItemSelected3()
        {
            // IndexOf finds the first equal item; the padding rows share one instance but have an
            // empty name, so they return below.
            selectedIndex = _placeList.IndexOf(selectedPlace);

            if (selectedPlace == null || selectedPlace.PlaceName == "") { listView.SelectedItem = null; return; }
            string text1 = "SHOW " + selectedPlace.PlaceName + " ON MAP";
            // The title is null, "Cancel" is the cancel button, "Delete Place" is the destructive
            // button and text1 is the only other button, so the result is compared against these
            // strings.
            var action = await DisplayActionSheet(null, "Cancel", "Delete Place", text1);

            if (action == "Delete Place")
            {
                string text2 = "Deleting " + selectedPlace.PlaceName;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Accept is "No" and cancel is "Yes", so false means the user chose Yes and
                    // the delete goes ahead.
                    var answer = await DisplayAlert(text2, "Do you want to proceed?", "No", "Yes");
                    if (answer == false)
                    {
                        listView.SelectedItem = null;
                        DeletePlace();


                    }

                });
            }
            else if (action == text1)
            {

                var myPlatform = DeviceInfo.Platform;
                Boolean systemIsIos;
                systemIsIos = true;
                // Any platform other than Android counts as iOS for the map.
                if (myPlatform == DevicePlatform.Android) systemIsIos = false;
                MapPage myMapPage = new MapPage();
                myMapPage.SetCircle(_placeList[selectedIndex].PlaceName, _placeList[selectedIndex].Range, _placeList[selectedIndex].Latitude, _placeList[selectedIndex].Longitude, 3, systemIsIos);

                await Navigation.PushAsync(myMapPage);

            }
            // Clears the highlight after any choice, including Cancel; Handle_ItemSelected2
            // ignores the null event that follows.
            Device.BeginInvokeOnMainThread(() => listView.SelectedItem = null);
        }

        private async void Help_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.tracker.example/places", BrowserLaunchMode.SystemPreferred);
        }


        private async void DeletePlace()
        {
            // Delete place from Server
            var httpClient = new HttpClient();
            // Place name and RandomId identify the entry on the server, and PathSegment escapes
            // each part of the path.
            string addString2 = myUrl + "DeletePlace/" + PathSegment(_systemInfo.GroupCode) + "/" + PathSegment(_systemInfo.GroupPassword) + "/" + PathSegment(_systemInfo.UserName) + "/" + PathSegment(_placeList[selectedIndex].PlaceName) + "/" + PathSegment(_placeList[selectedIndex].RandomId);

            try
            {
                var result = await httpClient.DeleteAsync(addString2);
                // A non-success status throws here, so a refused delete takes the same catch path
                // as a network failure.
                result.EnsureSuccessStatusCode();

                // The row is removed locally only after the server agreed; ObservableCollection
                // lets the bound list drop it without a reload.
                _placeList.Remove(_placeList[selectedIndex]);

                // the main page's geofences follow, as after a save
                MessagingCenter.Send(new PlaceAlertUpdateMessage { Name = "Place" }, "PlaceAlertMessage");


            }
            catch (Exception)
            {
                // not deleted: told as a failed save is, and the place stays
                connectionError = true;
                OnAppearing();
            }

        }

        private static string PathSegment(string value)
        {
            // Escapes everything outside the unreserved characters, so a "/" or space stays inside
            // one segment: "a b/c" becomes "a%20b%2Fc". Null becomes an empty segment.
            return Uri.EscapeDataString(value ?? "");
        }

        private async void SavePlace(string mainType, string placeName, int range, double latitude, double longitude, string address)
        {
            var httpClient = new HttpClient();
            Random rnd = new Random();
 
            int randomNumber;
            String addString;

            PlaceDto placeDto = new PlaceDto();
            placeDto.PlaceAddress = "";

            if (mainType == "around")
            {
                placeDto.PlaceName = "Around Me";
            }
            else
            {
               placeDto.PlaceName = placeName;
               placeDto.PlaceAddress = address;
            }
            placeDto.GroupPassword = _systemInfo.GroupPassword;
            placeDto.GroupCode = _systemInfo.GroupCode;
            placeDto.UserName = _systemInfo.UserName;
            placeDto.Latitude = latitude;
            placeDto.Longitude = longitude;
            placeDto.Range = range;
            // Random id in 0..999999, stored with the place; DeletePlace later sends it to pick
            // the entry.
            randomNumber = rnd.Next(0, 1000000);
            placeDto.RandomId = randomNumber.ToString();
            placeDto.Reserved1 = "";
            placeDto.Reserved2 = "";

            try
            {
                addString = myUrl + "SetPlace";

                string json = JsonConvert.SerializeObject(placeDto);
                // Posts the DTO as UTF-8 JSON to the SetPlace endpoint.
                var result = await httpClient.PostAsync(addString, new StringContent(json, Encoding.UTF8, "application/json"));

                // A non-success reply does not throw, so it is checked here and handled like an
                // exception.
                if (!result.IsSuccessStatusCode)
                    connectionError = true;

            }
            catch (Exception)
            {
                connectionError = true;

            }

            // On success the PlaceSavedMessage handler reloads the list; on failure OnAppearing
            // shows the alert and clears the flag.
            if (!connectionError)
                MessagingCenter.Send(new PlaceSavedMessage { Status = "Ok" }, "PlaceSavedMessage");
            else
            {
                OnAppearing();
            }
        }

        private async void LoadPlaces()
        {
            // Rows are built in a temporary list and swapped in at the end, so a failed load keeps
            // the previous _placeList.
            List<Place> myTempList = new List<Place> { };

            Boolean colorToggle = true;
            try
            {
                int placeCount;


                Place myPlace;

                var httpClient = new HttpClient();

                string addString = myUrl + "GetPlaces/" + PathSegment(_systemInfo.GroupCode) + "/" + PathSegment(_systemInfo.GroupPassword) + "/" + PathSegment(_systemInfo.UserName);
                var json = await httpClient.GetStringAsync(addString);
                var placeDtoList = JsonConvert.DeserializeObject<List<PlaceDto>>(json);
                placeCount = placeDtoList.Count;

                // An empty reply shows the "No places" label; the list still gets the padding
                // rows.
                if (placeCount == 0) { noplaces.IsVisible = true; noplaces.Text = "No places yet defined"; }
                else { noplaces.IsVisible = false; noplaces.Text = ""; }

                for (int i = 0; i < placeCount; i++)
                {
                    myPlace = new Place();
                    myPlace.PlaceName = placeDtoList[i].PlaceName;
                    myPlace.Latitude = placeDtoList[i].Latitude;
                    myPlace.Longitude = placeDtoList[i].Longitude;
                    myPlace.Range = placeDtoList[i].Range;
                    myPlace.RandomId = placeDtoList[i].RandomId;

                    // Row backgrounds alternate, starting with White: first White, second
                    // "#eff2f4", third White.
                    if (colorToggle == false)
                    {
                      myPlace.BackColor = "#eff2f4";
                      colorToggle = true;
                    }
                    else
                    {
                      myPlace.BackColor = "White";
                      colorToggle = false;
                    }
                    
                    // Around Me rows follow the device: myLocation replaces their stored
                    // coordinates, and the address text leaves out the range.
                    if(myPlace.PlaceName =="Around Me")
                    {
                     myPlace.Image = ImageSource.FromResource("zenneTo.Images.username.png");
                     myPlace.PlaceAddress = "My current location as center of place";
                     myPlace.Latitude = myLocation.Latitude;
                     myPlace.Longitude = myLocation.Longitude;
                    }
                    else
                    {
                     myPlace.Image = ImageSource.FromResource("zenneTo.Images.placemarker.png");
                     // For example, address "X" and range 150 give "X,  Range: 150 m".
                     myPlace.PlaceAddress = placeDtoList[i].PlaceAddress + ",  Range: " + placeDtoList[i].Range.ToString() + " m";
                    }
                    myPlace.PlaceDetails = myPlace.PlaceName;

                    myTempList.Add(myPlace);
                }
                
                // One blank Place is added four times as the same instance; its empty name makes
                // selecting it do nothing.
                myPlace = new Place(); // blank on for better looks
                myPlace.PlaceName = "";
                myPlace.Latitude = 0;
                myPlace.Longitude = 0;
                myPlace.Range = 0;
                myPlace.RandomId = "";
                myPlace.PlaceDetails = "";
                myPlace.PlaceAddress = "";
                myTempList.Add(myPlace);
                myTempList.Add(myPlace);
                myTempList.Add(myPlace);
                myTempList.Add(myPlace);

                _placeList = new ObservableCollection<Place>(myTempList);

            }
            catch (Exception )
            {
                connectionError = true;
            }
            // Called after success and after failure: it binds the new list to listView and shows
            // the alert if the request failed.
            OnAppearing();
        }
    }
}
