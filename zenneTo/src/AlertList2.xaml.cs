/*
 * Shows and edits the alerts that the signed-in user has set on one other group member.
 * SetParameters stores that context and starts GetPlaces and GetAlerts, and each of them posts an
 * AlertListMessage when its list has arrived. Once both have arrived, OnAppearing sets the
 * switches from the alert list (CreateView) and builds an arrive row and a leave row for each
 * place (CreatePlaces). On Back, SavingProcess compares every switch with the loaded state,
 * deletes and re-adds each changed alert through DeleteAlertCloud and Save_Alert, and counts the
 * calls in savingCounter. Each call posts AlertSaveCompletedMessage when done, and the page closes
 * when the count falls to zero.
 */
using System;
using System.Collections.Generic;
using zenneTo.Dtos;
using zenneTo.Messages;
using zenneTo.Models;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertList2 : ContentPage
    {
        /// <summary>
        /// Paths are appended straight onto this value, so it has to end with the path separator.
        /// </summary>
        string myUrl;
        /// <summary>
        /// Supplies the viewer's group code, password and name for every request.
        /// </summary>
        SystemInfo _systemInfo;
        Exception ex2;

        /// <summary>
        /// Loop bound for myAlertList, taken from the size of the server reply.
        /// </summary>
        int numberOfAlerts;
        int numberOfPlaces;
        UserView userView;
        /// <summary>
        /// The member the alerts are about, copied from the UserView's UserName.
        /// </summary>
        string alertUser;
        /// <summary>
        /// Its SubscriptionType decides in Save_Alert whether saving is allowed.
        /// </summary>
        UserDto myInfo;
        List<Place> myPlaceList;
        List<Alert> myAlertList;
        /// <summary>
        /// These flags hold the alert state as loaded; SavingProcess compares the switches with
        /// them to find what changed.
        /// </summary>
        bool waveAlert;
        bool batteryAlert;
        int batteryLimit;
        /// <summary>
        /// The limit typed in the popup; a value different from batteryLimit triggers a save even
        /// when the switch itself has not changed.
        /// </summary>
        int batteryLimitTemp;
        /// <summary>
        /// Both must be true before the view is built, whichever reply comes second.
        /// </summary>
        bool placesReceived;
        bool alertsReceived;
        bool moveStart;
        bool moveEnd;
        /// <summary>
        /// True while CreateView turns the battery switch on from loaded data, so that toggle does
        /// not open the limit popup; the first Toggled event clears it.
        /// </summary>
        bool batteryStartSet;
        bool useStart;
        bool useEnd;
        /// <summary>
        /// Set once the Subscription page has been pushed; OnAppearing then closes this page, and
        /// the save handler leaves the closing to it.
        /// </summary>
        bool subscriptionCalled;
        /// <summary>
        /// Never reset, so the subscription prompt shows at most once per page instance.
        /// </summary>
        bool subscriptionAsked;

        /// <summary>
        /// Server ids of the loaded alerts; a change deletes the old alert by this id before adding
        /// the new one.
        /// </summary>
        string battRandomId;
        string waveRandomId;
        string moveRandomId;
        string useRandomId;
        /// <summary>
        /// Scratch value that SetPlaceNotifications sets and CreatePlaces reads right after the
        /// call.
        /// </summary>
        string placeRandomId;
        HttpResponseMessage resMessage;
        /// <summary>
        /// Cleared in SetParameters; once set, further load and save errors show no alert.
        /// </summary>
        bool networkErrorShown;

        /// <summary>
        /// Number of deletes and adds still running; SavingProcess raises it and the completion
        /// handler lowers it.
        /// </summary>
        int savingCounter;

        SubscriptionManager mySubscriptionManager;

        ObservableCollection<PlaceView> _placeAlertViewList;
        /// <summary>
        /// Rows 2n and 2n+1 are place n's arrive and leave rows, and SavingProcess relies on that
        /// pairing.
        /// </summary>
        List<PlaceView> myPlaceViewList;

        public AlertList2()
        {
            subscriptionCalled = false;
            InitializeComponent();
            image1.Source = ImageSource.FromResource("zenneTo.Images.username.png");
            // The subscriptions are made here, once, so the replies to the loads that
            // SetParameters starts are already heard.
            OrderMessages();
        }

        public void SetParameters(string myUrl1, SystemInfo systeminfo2, UserView userview, UserDto userinfo,SubscriptionManager mysubman)
        {
            myUrl = myUrl1;
            _systemInfo = systeminfo2;
            mySubscriptionManager = mysubman;
            batteryStartSet = true;
            subscriptionCalled = false;

            numberOfAlerts = 0;
            numberOfPlaces = 0;
            userView = userview;
            username2.Text = userView.UserName;
            generalinfo.Text = userView.GeneralInfo;
            address.Text = userView.Address;
            alertUser = userView.UserName;
            myInfo = userinfo;

            if (userView.MonitorUser)
            { monitor.Text = "Monitoring user"; }
            else { monitor.Text = "Tracked user"; }
            batterytext1.Text = "Battery alert";

            // Both loads start before the received flags below are cleared. Their flags are set
            // only in callbacks queued to the main thread after the network reply, so when this
            // runs on the main thread the clearing cannot wipe out a reply.
            GetPlaces();
            GetAlerts();
            placesReceived = false;
            alertsReceived = false;
            batteryAlert = false;
            batteryLimit = 0;
            batteryLimitTemp = 0;
            networkErrorShown = false;
            noplaces.IsVisible = false;

            savingCounter = 0;
        }
        /// <summary>
        /// Runs both when the page appears and when the message handler calls it after the second
        /// list arrives. Each build resets the switches to the loaded alerts, so edits not yet
        /// saved are lost.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (placesReceived && alertsReceived)
            {
                CreateView();
                CreatePlaces();
                placeAlertView.ItemsSource = _placeAlertViewList;
            }
            // Coming back from the Subscription page closes this list.
            if(subscriptionCalled)
            {
                await Navigation.PopAsync();
            }
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            SavingProcess();
        }

        /// <summary>
        /// Example: alerts {Battery alert, limit 20; Move notification, "Start moving"} turn
        /// battery1 on with the label "Battery alert (20%)" and turn movestarted on, and every
        /// other switch ends off. If a type appears twice, the later alert's RandomId wins.
        /// </summary>
        void CreateView()
        {
            batteryAlert = false;
            waveAlert = false;
            useStart = false;
            useEnd = false;
            moveStart = false;
            moveEnd = false;

            for (int n = 0; n < numberOfAlerts; n++)
            {
                if (myAlertList[n].AlertMainType == "Button/shake alert")
                {
                    alert1.IsToggled = true;
                    waveAlert = true;
                    waveRandomId = myAlertList[n].RandomId;
                }
                if (myAlertList[n].AlertMainType == "Battery alert")
                {
                    battery1.IsToggled = true;
                    batteryLimit = myAlertList[n].AlertBatteryLimit;
                    batteryAlert = true;
                    // Matching the typed limit to the loaded one keeps SavingProcess from seeing a
                    // limit change.
                    batteryLimitTemp = batteryLimit;
                    BatteryText(batteryLimit);
                    battRandomId = myAlertList[n].RandomId;
                }
                if (myAlertList[n].AlertMainType == "Activity notification")
                {
                    if (myAlertList[n].AlertDetailType == "Start/end use")
                    {
                        usestarted.IsToggled = true;
                        useended.IsToggled = true;
                        useStart = true;
                        useEnd = true;
                        useRandomId = myAlertList[n].RandomId;
                    }
                    else if (myAlertList[n].AlertDetailType == "Start use")
                    {
                        usestarted.IsToggled = true;
                        useStart = true;
                        useRandomId = myAlertList[n].RandomId;
                    }
                    else if (myAlertList[n].AlertDetailType == "End use")
                    {
                        useended.IsToggled = true;
                        useEnd = true;
                       useRandomId = myAlertList[n].RandomId;
                    }
                }
                if (myAlertList[n].AlertMainType == "Move notification")
                {
                    if (myAlertList[n].AlertDetailType == "Start/end moving")
                    {
                        movestarted.IsToggled = true;
                        moveended.IsToggled = true;
                        moveStart = true;
                        moveEnd = true;
                       moveRandomId = myAlertList[n].RandomId;
                    }
                    else if (myAlertList[n].AlertDetailType == "Start moving")
                    {
                        movestarted.IsToggled = true;
                        moveStart = true;
                       moveRandomId = myAlertList[n].RandomId;
                    }
                    else if (myAlertList[n].AlertDetailType == "End moving")
                    {
                        moveended.IsToggled = true;
                        moveEnd = true;
                        moveRandomId = myAlertList[n].RandomId;
                    }
                }
            }
            // Switches with no matching alert are turned off explicitly because the view can be
            // rebuilt over earlier state.
            if (waveAlert == false)
            {
                alert1.IsToggled = false;
            }
            if (!batteryAlert)
            {
                battery1.IsToggled = false;
                batteryAlert = false;
                // Cleared so that the next time the user turns the switch on, the limit popup
                // opens.
                batteryStartSet = false;
                BatteryText(-1);
            }
            if (!useStart) { usestarted.IsToggled = false; }
            if (!useEnd) { useended.IsToggled = false; }
            if (!moveStart) { movestarted.IsToggled = false; }
            if (!moveEnd) { moveended.IsToggled = false; };
            if (!useStart) { usestarted.IsToggled = false; }
            if (!useEnd) { useended.IsToggled = false; }
        }

        private void AlertChanged(Object sender, ToggledEventArgs e)
        {
        }
        private void UseStartedChanged(Object sender, ToggledEventArgs e)
        {

        }

        private void UseEndedChanged(Object sender, ToggledEventArgs e)
        {

        }

        private void MoveStartedChanged(Object sender, ToggledEventArgs e)
        {

        }

        private void MoveEndedChanged(Object sender, ToggledEventArgs e)
        {

        }

        /// <summary>
        /// Turning the switch on by hand opens the limit popup, whose answer comes back as a
        /// NameMessage tagged "batlevel". Only the first toggle after a programmatic set is
        /// skipped, because the flag is cleared on every call.
        /// </summary>
        private void BatteryChanged(Object sender, ToggledEventArgs e)
        {
            if (e.Value && !batteryStartSet)
            {
                PopupNavigation.Instance.PushAsync(new SetName("Battery alert limit:                  ", "batlevel",false));
            }
            else
            {
                batterytext1.Text = "Battery alert";
            }
            batteryStartSet = false;
        }
        private void OrderMessages()
        {
            MessagingCenter.Subscribe<NameMessage>(this, "NameMessage", message =>
            {
                Device.BeginInvokeOnMainThread(() => {
                    if (message.Info == "batlevel")
                    {
                        // An entry that is null or not a number leaves 0 and is rejected. Example:
                        // "95" is out of range, so an alert shows and the switch goes off; "20"
                        // sets the label to "Battery alert (20%)".
                        batteryLimitTemp = 0;
                        if (message.Name != null)
                        { int.TryParse(message.Name, out batteryLimitTemp); }
                        if (batteryLimitTemp < 1 || batteryLimitTemp > 90)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("The battery alert limit should be between 1....90%", "Please correct value", "OK");

                            });
                            // Turning the switch off raises BatteryChanged, which resets the
                            // label.
                            battery1.IsToggled = false;
                        }
                        else
                        {
                            BatteryText(batteryLimitTemp);
                        }
                    }
                });
            });

            // Places and alerts arrive as separate messages; each sets its own flag, and whichever
            // comes second triggers the build.
            MessagingCenter.Subscribe<AlertListMessage>(this, "AlertListMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (message.Status == "Places")
                    {
                        placesReceived = true;
                        if (placesReceived && alertsReceived)
                        {
                            OnAppearing();
                        }
                    }
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (message.Status == "Alerts")
                    {
                        alertsReceived = true;
                        if (placesReceived && alertsReceived)
                        {
                            OnAppearing();
                        }
                    }
                });
            });

            MessagingCenter.Subscribe<AlertSaveCompletedMessage>(this, "AlertSaveCompletedMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Decrements are queued to the main thread, so when SavingProcess runs there
                    // they happen only after it has counted every call. Example: a changed battery
                    // limit (delete and add) plus the wave alert turned on (add) gives 3, and the
                    // third completion closes the list.
                    savingCounter--;
                    if(savingCounter <1)
                    {
                        MessagingCenter.Send(new PlaceAlertUpdateMessage { Name = "Alert" }, "PlaceAlertMessage");
                        // Back from the Subscription page, OnAppearing closes the list
                        if (!subscriptionCalled)
                        {
                            Navigation.PopAsync();
                        }
                    }
                });
            });
        }

        private async void Help_Clicked(object sender, EventArgs e)
        {

            await Browser.OpenAsync("https://www.zenneto.com/alertlist", BrowserLaunchMode.SystemPreferred);

        }

        /// <summary>
        /// Example: places Home and Work give the rows "Home: Arrive", "Home: Leave", "Work:
        /// Arrive", "Work: Leave".
        /// </summary>
        void CreatePlaces()
        {
            myPlaceViewList = new List<PlaceView>();
            // Returns without assigning _placeAlertViewList, so the list gets whatever collection
            // it held before, null on the first build.
            if (numberOfPlaces == 0)
            {
                noplaces.IsVisible = true;
                noplaces.Text = "Define places first for leave/enter notifications";
                return;
            }
            else
            {
                for (int n = 0; n < numberOfPlaces; n++)
                {
                    PlaceView a = new PlaceView();
                    a.Description = myPlaceList[n].PlaceName + ": Arrive";
                    bool enterset = SetPlaceNotifications(myPlaceList[n].PlaceName, "Arrive");
                    a.IsSelected = enterset;
                    a.SwitchVisible = true;
                    myPlaceList[n].EnterAlert = enterset;
                    if (enterset)
                    {
                        // One place alert covers both directions, so the arrive and leave rows
                        // share this id.
                        myPlaceList[n].RandomId = placeRandomId;
                    }
                    myPlaceViewList.Add(a);

                    a = new PlaceView();
                    a.Description = myPlaceList[n].PlaceName + ": Leave";
                    bool leaveset = SetPlaceNotifications(myPlaceList[n].PlaceName, "Leave");
                    a.IsSelected = leaveset;
                    a.SwitchVisible = true;
                    myPlaceList[n].LeaveAlert = leaveset;
                    if (leaveset)
                    {
                        myPlaceList[n].RandomId = placeRandomId;
                    }
                    myPlaceViewList.Add(a);
                }
            }
            _placeAlertViewList = new ObservableCollection<PlaceView>(myPlaceViewList);
        }

        /// <summary>
        /// Looks for the first alert of type "Place notification" on this place whose detail fits
        /// the direction. Example: "Enter notification" gives true for "Arrive" and false for
        /// "Leave", and "Enter and leave notification" gives true for both. placeRandomId is set
        /// whenever the place matches, even if the result is false.
        /// </summary>
        private bool SetPlaceNotifications(string placeName, string direction)
        {
            for (int n = 0; n < numberOfAlerts; n++)
            {
                if (placeName == myAlertList[n].PlaceName && myAlertList[n].AlertMainType == "Place notification")
                {
                    placeRandomId = myAlertList[n].RandomId;
                    if (myAlertList[n].AlertDetailType == "Enter and leave notification")
                    {
                        return true;
                    }
                    else if (myAlertList[n].AlertDetailType == "Enter notification" && direction == "Arrive")
                    {
                        return true;
                    }
                    else if (myAlertList[n].AlertDetailType == "Leave notification" && direction == "Leave")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any negative limit shows the plain label; 0 still shows "(0%)".
        /// </summary>
        void BatteryText(int limit)
        {
            if (limit >= 0)
            {
                batterytext1.Text = "Battery alert (" +  limit.ToString() + "%)";
            }
            else
            {
                batterytext1.Text = "Battery alert";
            }
        }

        /// <summary>
        /// For each group whose switches differ from the loaded state, the old alert is deleted and
        /// the new combination is added. Example: "Start moving" loaded, with end also switched on,
        /// deletes moveRandomId and adds "Start/end moving". The delete and the add are started
        /// together and do not wait for each other.
        /// </summary>
        void SavingProcess()
        {

            // A limit change alone also counts. Example: loaded at 20 and set to 30, it deletes
            // the old alert and adds one with 30.
            if (batteryAlert != battery1.IsToggled || batteryLimit != batteryLimitTemp)
            {
                if (batteryAlert) { savingCounter++;  DeleteAlertCloud(battRandomId); }
                if (battery1.IsToggled) { savingCounter++;  Save_Alert("Battery alert", "","", batteryLimitTemp); }
            }

            if (waveAlert != alert1.IsToggled)
            {
                if (waveAlert) { savingCounter++; DeleteAlertCloud(waveRandomId); }
                if (alert1.IsToggled) { savingCounter++; Save_Alert("Button/shake alert", "","",0); }
            }

            if (moveStart != movestarted.IsToggled || moveEnd != moveended.IsToggled)
            {
                if (moveStart || moveEnd) { savingCounter++; DeleteAlertCloud(moveRandomId); }
                if (movestarted.IsToggled && moveended.IsToggled) { savingCounter++;Save_Alert("Move notification", "Start/end moving", "", 0); }
                else if (movestarted.IsToggled) { savingCounter++; Save_Alert("Move notification", "Start moving", "", 0); }
                else if (moveended.IsToggled) { savingCounter++; Save_Alert("Move notification", "End moving", "", 0); }
            }

            if (useStart != usestarted.IsToggled || useEnd != useended.IsToggled)
            {
                if (useStart || useEnd) { savingCounter++;  DeleteAlertCloud(useRandomId); }
                if (usestarted.IsToggled && useended.IsToggled) { savingCounter++; Save_Alert("Activity notification", "Start/end use", "", 0); }
                else if (usestarted.IsToggled) { savingCounter++; Save_Alert("Activity notification", "Start use", "", 0); }
                else if (useended.IsToggled) { savingCounter++; Save_Alert("Activity notification", "End use", "", 0); }
            }

            // With myPlaceViewList null (the view was never built), places are skipped. One alert
            // covers both directions of a place, so a change to either row replaces the whole
            // alert.
            for (int n = 0; n < numberOfPlaces && myPlaceViewList != null; n++)
            {
                if (myPlaceList[n].EnterAlert != myPlaceViewList[n * 2].IsSelected || myPlaceList[n].LeaveAlert != myPlaceViewList[n * 2 + 1].IsSelected)
                {
                    if (myPlaceList[n].EnterAlert || myPlaceList[n].LeaveAlert)
                    { savingCounter++; DeleteAlertCloud(myPlaceList[n].RandomId); };
                    if (myPlaceViewList[n * 2].IsSelected && myPlaceViewList[n * 2 + 1].IsSelected)
                    {
                        savingCounter++; Save_Alert("Place notification", "Enter and leave notification", myPlaceList[n].PlaceName, 0);
                    }
                    else if (myPlaceViewList[n * 2].IsSelected)
                    {
                        savingCounter++; Save_Alert("Place notification", "Enter notification", myPlaceList[n].PlaceName, 0);
                    }
                    else if (myPlaceViewList[n * 2 + 1].IsSelected)
                    {
                        savingCounter++; Save_Alert("Place notification", "Leave notification", myPlaceList[n].PlaceName, 0);
                    }
                }
            }
            // With nothing changed, no completion will arrive, so the page closes here.
            if (savingCounter == 0)
            {
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// The alert is addressed by its id in the URL path. The completion message is sent whether
        /// or not the request worked, so savingCounter still reaches zero on failure.
        /// </summary>
        private async void DeleteAlertCloud(string randomid)
        {
            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            AlertDto a = new AlertDto();
            a.GroupCode = _systemInfo.GroupCode;
            a.GroupPassword = _systemInfo.GroupPassword;
            a.UserName = _systemInfo.UserName;
            a.AlertUser = alertUser;
            a.RandomId = randomid;
            a.Reserved1 = "";
            a.Reserved2 = "";

            bool commError = false;
            try
            {
                var uri = myUrl + "DeleteAlert/" + _systemInfo.GroupCode + "/" + _systemInfo.GroupPassword + "/" + _systemInfo.UserName + "/" + randomid;
                var json = JsonConvert.SerializeObject(a);
                (await client.DeleteAsync(uri)).EnsureSuccessStatusCode();

            }
            catch (Exception)
            {
                commError = true;
            }
            ShowSaveError(commError);

            MessagingCenter.Send(new AlertSaveCompletedMessage { }, "AlertSaveCompletedMessage");
        }

        /// <summary>
        /// On failure no message is posted, so placesReceived stays false and the page is never
        /// built. A null reply fails at Count and is handled the same way.
        /// </summary>
        private async void GetPlaces()
        {
            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

            List<Place> myTempList = new List<Place>();
            string uri;
            try
            {
                uri = myUrl + "GetPlaces/" + _systemInfo.GroupCode + "/" + _systemInfo.GroupPassword + "/" + _systemInfo.UserName;
                var responseString = await client.GetStringAsync(uri);
                var placeDtoList = JsonConvert.DeserializeObject<List<Place>>(responseString);

                int number = placeDtoList.Count;
                numberOfPlaces = number;
                for (int n = 0; n < number; n++)
                {
                    Place placeL = new Place();
                    placeL.PlaceName = placeDtoList[n].PlaceName;
                    placeL.Latitude = placeDtoList[n].Latitude;
                    placeL.Longitude = placeDtoList[n].Longitude;
                    placeL.Range = placeDtoList[n].Range;
                    myTempList.Add(placeL);
                }

                myPlaceList = myTempList;
                MessagingCenter.Send(new AlertListMessage { Status = "Places" }, "AlertListMessage");
            }

            catch (Exception ex1)
            {
                ShowLoadError();
                return;
            }
        }

        /// <summary>
        /// The path carries both the viewer and alertUser, so only alerts on that member come back.
        /// </summary>
        private async void GetAlerts()
        {
            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            List<Alert> myTempList = new List<Alert>();
            string uri;
            try
            {
                uri = myUrl + "GetAlerts/" + _systemInfo.GroupCode + "/" + _systemInfo.GroupPassword + "/" + _systemInfo.UserName + "/" + alertUser;
                var responseString = await client.GetStringAsync(uri);
                var alertDtoList = JsonConvert.DeserializeObject<List<AlertDto>>(responseString);

                int number = alertDtoList.Count;
                numberOfAlerts = number;
                for (int n = 0; n < number; n++)
                {
                    Alert alertL = new Alert();
                    alertL.AlertMainType = alertDtoList[n].AlertMainType;
                    alertL.PlaceName = alertDtoList[n].PlaceName;
                    alertL.AlertDetailType = alertDtoList[n].AlertDetailType;
                    alertL.AlertTimeLimit = alertDtoList[n].AlertTimeLimit;
                    alertL.AlertBatteryLimit = alertDtoList[n].AlertBatteryLimit;
                    alertL.RandomId = alertDtoList[n].RandomId;
                    myTempList.Add(alertL);
                }
                myAlertList = myTempList;
                MessagingCenter.Send(new AlertListMessage { Status = "Alerts" }, "AlertListMessage");
            }
            catch (Exception exo)
            {
                ex2 = exo;
                ShowLoadError();
                return;
            }
        }

        // Places or alerts did not load: told once, the page stays empty
        void ShowLoadError()
        {
            // Running on the main thread keeps the check and the set of networkErrorShown from
            // racing between the two loads.
            Device.BeginInvokeOnMainThread(() => {
                if (!networkErrorShown)
                {
                    networkErrorShown = true;
                    DisplayAlert("Network error", "Try again later", "OK");
                }
            });
        }

        // A delete or save that did not land is told, unless the load error already was
        void ShowSaveError(bool commError)
        {
            Device.BeginInvokeOnMainThread(() => {
                // networkErrorShown is not set here, so every failed delete or save shows its own
                // alert.
                if (commError && !networkErrorShown)
                {
                    DisplayAlert("Network error", "Try again later", "OK");
                }
            });
        }

        /// <summary>
        /// Builds an AlertDto and posts it to AddAlert. Move and activity alerts get AlertTimeLimit
        /// 5, battery alerts carry the limit, and place alerts carry the place name; the completion
        /// message is sent whether the post works or not.
        /// </summary>
        private async void Save_Alert(string alertType, string alertDetail, string placeName, int limit)
        {
            if (myInfo.SubscriptionType == 0)
            {
                // Asked once for all the changes; each save not made completes, and the last closes the list
                if (!subscriptionAsked)
                {
                    subscriptionAsked = true;
                    // Waits for the answer, so the other saves can complete meanwhile. This call's
                    // completion is sent only afterwards, which keeps savingCounter above zero
                    // until the user has chosen.
                    bool yesRespond = await DisplayAlert("Alerts cannot be activated in FREE version.", "Do you want to activate alerts?", "Yes", "No");
                    if (yesRespond)
                    {
                        Subscription subform = new Subscription(myUrl, myInfo, mySubscriptionManager);
                        await Navigation.PushAsync(subform);
                        // Set before the completion below is sent, so the last completion leaves
                        // the closing to OnAppearing.
                        subscriptionCalled = true;
                    }
                }
                MessagingCenter.Send(new AlertSaveCompletedMessage { }, "AlertSaveCompletedMessage");
                return;
            }

            int n;

            var rnd = new Random();
            // The new RandomId is the decimal text of a number from 0 to 999999; CreateView later
            // reads it back so a later change can delete the alert by it.
            n = rnd.Next(0, 1000000);

            var uri = myUrl + "AddAlert";

            using HttpClient client = new HttpClient();
            AlertDto a = new AlertDto();

            a.GroupCode = _systemInfo.GroupCode;
            a.GroupPassword = _systemInfo.GroupPassword;
            a.UserName = _systemInfo.UserName;
            a.AlertUser = alertUser;
            a.AlertBatteryLimit = 0;
            a.PlaceName = "";
            a.AlertMainType = alertType;
            a.AlertTimeLimit = 0;

            if (alertType == "Battery alert") { a.AlertDetailType = ""; a.AlertBatteryLimit = limit; }
            if (alertType == "Wave") { a.AlertDetailType = ""; }
            if (alertType == "Move notification") { a.AlertDetailType = alertDetail; a.AlertTimeLimit = 5; }
            if (alertType == "Activity notification") { a.AlertDetailType = alertDetail; a.AlertTimeLimit = 5; }
            if (alertType == "Place notification") { a.AlertDetailType = alertDetail; a.PlaceName = placeName; }
            a.RandomId = n.ToString();
            a.Reserved1 = "";
            a.Reserved2 = "";
            bool commError = false;
            try
            {
                var json = JsonConvert.SerializeObject(a);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                resMessage = await client.PostAsync(uri, content);
                // A status that is not a success throws here and is reported as a communication
                // error.
                resMessage.EnsureSuccessStatusCode();
            }
            catch (Exception exd)
            {
                commError = true;
            }
            ShowSaveError(commError);
            MessagingCenter.Send(new AlertSaveCompletedMessage { }, "AlertSaveCompletedMessage");
        }
    }
}
