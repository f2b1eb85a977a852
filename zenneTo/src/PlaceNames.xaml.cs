/*
 * Collects a new place's name, address and range through popup pages, checks each value, and can
 * let the user move the place on a map before it is saved. Each popup reply arrives as a
 * NameMessage whose Info tag selects which field is stored, shown in its label and checked, and
 * each check sets its own validity flag. The location button needs all three flags, picks
 * coordinates in the order fine-tuned, geocoded, then device position, and pushes a MapPage. When
 * this page reappears after the map, it sends a PlaceStoreMessage and pops itself. SetParameters
 * must run before each use, because it resets every field the handlers read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using zenneTo.Messages;
using zenneTo.Models;
using Xamarin.Forms.Maps;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceNames : ContentPage
    {
        /// <summary>
        /// Meters; Process_Range accepts only 20 to 30000, and a LocationMessage can overwrite it
        /// without that check.
        /// </summary>
        int range;
        /// <summary>
        /// Device position from SetParameters; it is the fallback coordinate and replaces
        /// mapLocation when the my-location checkbox is ticked.
        /// </summary>
        double latitude;
        double longitude;
        string myUrl;       // not really used here
        SystemInfo _systemInfo; 
        /// <summary>
        /// Xamarin.Forms.Maps geocoder, used only for position-to-address lookups;
        /// address-to-position uses Essentials Geocoding instead.
        /// </summary>
        Geocoder _Geocoder;
        List<string> geoCodedAddress = new List<string>();
        ObservableCollection<Place> _placeList;
        /// <summary>
        /// Set once the map page has been pushed, so that the next OnAppearing saves the place.
        /// </summary>
        bool backFromMap;
        string streetAddress;
        string placeName;
        /// <summary>
        /// Result of geocoding the typed address; -1 in both coordinates marks it as unset.
        /// </summary>
        Location mapLocation;
        /// <summary>
        /// Position from a LocationMessage; it counts as set only when neither coordinate is -1,
        /// and then it takes priority over every other source.
        /// </summary>
        Location fineTuneLocation;
        /// <summary>
        /// These two hold the most recently caught exception from the geocoding calls.
        /// </summary>
        Exception ex2;
        FeatureNotSupportedException fnsEx2;
        string rangeString;
        /// <summary>
        /// The three flags are set by the Process_ methods and the checkbox handler, and are read
        /// by Location_Button_Clicked.
        /// </summary>
        bool rangeValid;
        bool addressValid;
        bool nameValid;
        bool myLocationUsed;
        /// <summary>
        /// Chooses which relocation hint is shown before the map opens.
        /// </summary>
        DevicePlatform myPlatform;

        public PlaceNames()
        {
            InitializeComponent();
            // Created here so that SetParameters and the message handlers can write their
            // coordinates without null checks.
            mapLocation = new Location();
            fineTuneLocation = new Location();

            _Geocoder = new Geocoder();

            // It seems that correct image loading is based on static resource loaded here AND gave image source in pagexaml!!!
            image2.Source = ImageSource.FromResource("zenneTo.Images.placemarker.png");
            myPlatform = DeviceInfo.Platform;

            // Subscribes once per page instance, keyed on this page, so a reused page keeps
            // receiving replies.
            OrderMessages();
        }

        /// <summary>
        /// Resets every input and flag; without this, a reused page would keep the previous place's
        /// name, flags and fine-tuned position.
        /// </summary>
        public void SetParameters(double latitude1, double longitude1, string myUrl1, SystemInfo systemInfo, ObservableCollection<Place> placelist)
        {
            placeName = null;
            range = 0;
            latitude = latitude1;
            longitude = longitude1;
            myUrl = myUrl1;
            _systemInfo = systemInfo;
            _placeList = placelist;
            streetAddress = null;

            // -1 is the "unset" marker tested in Process_Save and Location_Button_Clicked.
            mapLocation.Latitude = -1d;
            mapLocation.Longitude = -1d;
            fineTuneLocation.Latitude = -1d;
            fineTuneLocation.Longitude = -1d;
            backFromMap = false;

            rangeString = null;
            rangeValid = false;
            addressValid = false;
            nameValid = false;
            myLocationUsed = false;
        }

        /// <summary>
        /// Also runs on the page's first appearance, when backFromMap is still false, so nothing is
        /// saved then.
        /// </summary>
        protected override void OnAppearing()
        {
            if (backFromMap)
            {
                // Cleared before saving, so a later appearance cannot send the same place twice.
                backFromMap = false;
                Process_Save();
            }
        }

        async void Back_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Picks coordinates as fine-tuned, else geocoded, else device position. Example: an
        /// address geocoded to 52.1, 5.1 with no drag sends 52.1, 5.1; after a drag to 52.2, 5.0 it
        /// sends 52.2, 5.0.
        /// </summary>
        void Process_Save()
        {
            Location myLocation = new Location();

            if ((fineTuneLocation.Latitude != -1d) && (fineTuneLocation.Longitude != -1d))
            {
                myLocation.Latitude = fineTuneLocation.Latitude;
                myLocation.Longitude = fineTuneLocation.Longitude;
            }
            else
            {
                if ((mapLocation.Latitude == -1d) && (mapLocation.Longitude == -1d))
                {
                    myLocation.Latitude = latitude;
                    myLocation.Longitude = longitude;
                }
                else
                {
                    myLocation.Latitude = mapLocation.Latitude;
                    myLocation.Longitude = mapLocation.Longitude;
                }
            }

            MessagingCenter.Send(new PlaceStoreMessage() 
            {
                Name = placeName,
                Longitude = myLocation.Longitude,
                Latitude = myLocation.Latitude,
                Range = range,
                Address = streetAddress
            }, "PlaceStoreMessage");

            // Leaves this page after the message, returning to whatever pushed it.
            Navigation.PopAsync();
        }

        async void Help_Clicked(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://www.zenneto.com/addplace", BrowserLaunchMode.SystemPreferred);
        }

        private void Placename_Clicked(object sender, EventArgs e)
        {
            // The "placename" tag comes back as NameMessage.Info and selects the branch in
            // OrderMessages.
            SetName popup = new SetName("Place name:                                              ", "placename", true);
            PopupNavigation.Instance.PushAsync(popup, true);        // Popup page
        }

        private void Address_Clicked(object sender, EventArgs e)
        {
            // Tag "address" routes the reply to Process_Address.
            SetName popup = new SetName("Address:                                                                                            ", "address", true);
            PopupNavigation.Instance.PushAsync(popup, true);        // Popup page
        }

        private void Range_Clicked(object sender, EventArgs e)
        {
            // Tag "range" routes the reply to Process_Range.
            SetName popup = new SetName("Range:                  ", "range", false);
            PopupNavigation.Instance.PushAsync(popup, true);        // Popup page
        }

        /// <summary>
        /// Forward-geocodes the typed address and stores the first match in mapLocation. If no
        /// match is found, the earlier mapLocation is kept and the address still counts as valid.
        /// </summary>
        async void Process_Address()
        {
            if (streetAddress == null)
                return;

            // A single space means "no error"; only the general exception branch replaces it.
            string alertText = " ";

            addressValid = true;         // default

            try
            {
                var locations = await Geocoding.GetLocationsAsync(streetAddress);

                Location location = locations?.FirstOrDefault();
                if (location != null)
                {
                    mapLocation.Latitude = location.Latitude;
                    mapLocation.Longitude = location.Longitude;
                    // Clears any earlier drag, so the new address is not overridden by an old
                    // fine-tuned position.
                    fineTuneLocation.Latitude = -1d;
                    fineTuneLocation.Longitude = -1d;
                }
            }
            catch (FeatureNotSupportedException notSupportedEx)
            {
                // Handle not supported on device exception
                // Don't do anything. Basic address rename if set are fine
                fnsEx2 = notSupportedEx;
            }
            catch (Exception geocodeEx)
            {
                // Unable to geocode.Give user feedback
                alertText = "Network error";
                ex2 = geocodeEx;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // Don't do anything. Basic address rename if set are fine
            });

            // Any other geocoding failure shows an alert and marks the address invalid until it is
            // entered again.
            if (alertText != " ")
            {
                await DisplayAlert(alertText, "Please try again", "OK");
                addressValid = false;
                return;
            }

            addressValid = true;
        }

        // Check that there isn't already a place with this name
        void Process_PlaceName()
        {
            // A null name returns without touching nameValid, which keeps its previous value.
            if (placeName == null)
                return;

            if (_placeList != null)
            {
                for (int i = 0; i < _placeList.Count; i++)
                {
                    if (_placeList[i].PlaceName == placeName)
                    {
                        nameValid = false;
                        string myName = placeName + " is already in use";
                        DisplayAlert(myName, "Please try again", "OK");
                        return;
                    }
                }
            }

            nameValid = true;
        }

        /// <summary>
        /// An empty or null entry leaves rangeValid unchanged.
        /// </summary>
        void Process_Range()
        {
            if ((rangeString == null) || (rangeString == ""))
                return;

            // TryParse writes straight into range; text that is not a number becomes 0 and so
            // fails the bounds check.
            if (!int.TryParse(rangeString, out range))
                range = 0;

            // Example: "15" is below 20 and shows the alert, while "500" passes; a rejected value
            // still stays in range.
            if ((range < 20) || (range > 30000))
            {
                string myText = "Place range should be between 20 - 30000 meters";
                _ = DisplayAlert(myText, "Please try again", "OK");
                rangeValid = false;
                return;
            }

            rangeValid = true;
        }

        async void Location_Button_Clicked(object sender, EventArgs e)
        {
            Location myLocation = new Location();

            // The checks run in the order range, name, address, and only the first failing one is
            // reported.
            if (!rangeValid)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Range is not defined!", "Please try again", "OK");
                });
                return;
            }

            if (!nameValid)
            {
                DisplayAlert("Place is not defined!", "Please try again", "OK");
                return;
            }

            if (!addressValid)
            {
                DisplayAlert("Address is not defined!", "Please try again", "OK");
                return;
            }

            // Makes the device position win over a geocoded address; a fine-tuned position still
            // takes precedence.
            if (myLocationUsed)
            {
                mapLocation.Latitude = latitude;
                mapLocation.Longitude = longitude;
            }

            if (myPlatform == DevicePlatform.Android)
            {
                DisplayAlert("Press few seconds on new location to relocate place!", " ", "OK");
            }
            else
            {
                DisplayAlert("Drag black circle to new location to relocate place!", " ", "OK");
            }

            // fineTuneLocation contains location to which a place may have been moved when map was called

            if ((fineTuneLocation.Latitude != -1d) && (fineTuneLocation.Longitude != -1d))
            {
                myLocation.Latitude = fineTuneLocation.Latitude;
                myLocation.Longitude = fineTuneLocation.Longitude;
            }
            else
            {
                if ((mapLocation.Latitude == -1d) && (mapLocation.Longitude == -1d))
                {
                    myLocation.Latitude = latitude;
                    myLocation.Longitude = longitude;
                }
                else
                {
                    myLocation.Latitude = mapLocation.Latitude;
                    myLocation.Longitude = mapLocation.Longitude;
                }
            }

            MapPage myMapPage = new MapPage();     // place to be created
            DevicePlatform currentPlatform = DeviceInfo.Platform;

            // Passed to SetCircle as false on Android and true elsewhere.
            bool androidFix = true;
            if (currentPlatform == DevicePlatform.Android)   // Doesn't work in Android. Problem with Pin and Custom Pin
                androidFix = false;

            // Range is passed in meters; the 1 is a starting size for the circle.
            myMapPage.SetCircle(placeName, range, myLocation.Latitude, myLocation.Longitude, 1, androidFix);  // at this stage size is not known, tune size to map constantly!

            // Awaits a one-second fade of the save button before disabling it and pushing the map.
            await SaveButton.FadeTo(0, 1000, Easing.SinInOut);
            Device.BeginInvokeOnMainThread(() =>
            {
                SaveButton.IsEnabled = false;
                Navigation.PushAsync(myMapPage);
            });
            // Set after the push is queued, so OnAppearing on return sees it and saves.
            backFromMap = true;           // info needed when this page is back again 
        }



        void OrderMessages()
        {
            // A moved position and range replace fineTuneLocation and range, then the address is
            // looked up again; this refreshes streetAddress but not the address label.
            MessagingCenter.Subscribe<LocationMessage>(this, "LocationMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // using message
                    fineTuneLocation.Longitude = message.Longitude;
                    fineTuneLocation.Latitude = message.Latitude;
                    range = message.Range;

                    Position myLocation = new Position(fineTuneLocation.Latitude, fineTuneLocation.Longitude);
                    GeoCodeAddress(myLocation);
                });
            });

            MessagingCenter.Subscribe<NameMessage>(this, "NameMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Info picks the field, and each branch shows the text in its label and then
                    // runs that field's check.
                    if (message.Info == "placename")
                    {
                        placeName = message.Name;
                        placename.Text = "   " + placeName;
                        Process_PlaceName();
                    }

                    if (message.Info == "address")
                    {
                        streetAddress = message.Name;
                        address.Text = "   " + streetAddress;
                        Process_Address();
                    }

                    if (message.Info == "range")
                    {
                        rangeString = message.Name;
                        range1.Text = "   " + rangeString;
                        Process_Range();
                    }
                });
            });
        }

        /// <summary>
        /// Ticking uses the device position as the address and disables typing; unticking
        /// re-enables typing and marks the address invalid until a new one is entered.
        /// </summary>
        void Checkbox_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (mylocation.IsChecked)
                {
                    myLocationUsed = true;
                    address.IsEnabled = false;
                    GeoCodeAddress2(latitude, longitude);
                }
                else
                {
                    myLocationUsed = false;
                    address.IsEnabled = true;
                    addressValid = false;
                    // Cleared here; GeoCodeAddress2 fills the label again the next time the box is
                    // ticked.
                    address.Text = " ";        // Will be updated when set is called
                    streetAddress = "";       // It may be impossible to eliminate last short geocode address
                }
            });
        }

        /// <summary>
        /// Reverse-geocodes a moved position and keeps the longest address string. A failure leaves
        /// a single space.
        /// </summary>
        public async void GeoCodeAddress(Position pobjPosition)
        {
            IEnumerable<string> possibleAddresses;
            try
            {
                possibleAddresses = await _Geocoder.GetAddressesForPositionAsync(pobjPosition);
            }
            catch (Exception geocodeEx)
            {
                // as in GeoCodeAddress2: with no network there is no address
                ex2 = geocodeEx;
                streetAddress = " ";
                return;
            }

            geoCodedAddress = possibleAddresses.ToList<string>();

            int amountOfAddresses = geoCodedAddress.Count;
            int lastAddressLength;
            int oldLength = 0;

            streetAddress = " ";
            // Example: for "Main St" and "12 Main St, Town" the second is kept; because the test
            // is strictly greater, a tie keeps the earlier entry, and an empty list leaves a
            // single space.
            for (int i = 0; i < amountOfAddresses; i++)     // select longest address 
            {
                lastAddressLength = geoCodedAddress[i].Length;
                if (lastAddressLength > oldLength)
                {
                    oldLength = lastAddressLength;
                    streetAddress = geoCodedAddress[i];
                }
            }
        }

        /// <summary>
        /// Reverse-geocodes the device position and takes the first address; an empty result throws
        /// at the index and is handled like a network error.
        /// </summary>
        public async void GeoCodeAddress2(double latitude1, double longitude1)
        {
            Position objPosition = new Position(latitude1, longitude1);

            try
            {
                IEnumerable<string> possibleAddresses = await _Geocoder.GetAddressesForPositionAsync(objPosition);
                streetAddress = possibleAddresses.ToList()[0];
            }
            catch (Exception geocodeEx)
            {
                // error is expected if called from Checkbox_Clicked when no network
                ex2 = geocodeEx;
                streetAddress = " ";
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The label update and flag run even after a failure, so ticking the box always
                // leaves the address marked valid.
                address.Text = streetAddress;        // update address show
                addressValid = true;
            });
        }
    }
}
