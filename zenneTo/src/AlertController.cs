/*
 * Fetches a group's alert rules and geofence places from a web service and checks them against a
 * user's latest status to raise notifications. LoadAlerts and LoadGeofences download JSON lists
 * and pass them to CreateAlertList and CreatePlaceList, which replace the arrays held in fields.
 * MainAlertProcessor then runs each alert owned by the given user through a handler picked by its
 * main type. Each handler compares fresh readings with state stored on the UserInfo object, sends
 * a notification and reports the event to the LocationReceiver. CheckGeofences maps a location to
 * the first place whose range contains it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Essentials;
using zenneTo.Models;
using zenneTo.Dtos;
using zenneTo.Messages;

namespace zenneTo
{
    /// <summary>
    /// SetLocationReceiver and SetLocationSender must be called before processing, because the
    /// handlers and CheckGeofences use those objects without a null check.
    /// </summary>
    class AlertController
    {
        SQLiteAsyncConnection _connection;
        /// <summary>
        /// Number of valid entries in currentAlertInfo. Loops use this count, not the array length,
        /// and it stays 0 until the first successful LoadAlerts, so processing does nothing before
        /// then.
        /// </summary>
        private int alertListSize;
        private Alert[] currentAlertInfo;
        private HttpClient client;
        private string myUrl;
        private SystemInfo systemInfo;
        /// <summary>
        /// Number of valid entries in activePlaceList. It stays 0 until LoadGeofences succeeds, so
        /// CheckGeofences returns "" and every place lookup yields -1 until then.
        /// </summary>
        private int numberOfPlaces;
        private Place[] activePlaceList;
        NotificationSender myNotificationSender;
        LocationReceiver myLocationReceiver;
        LocationSender myLocationSender;
        /// <summary>
        /// The base URL is joined directly to route names such as "GetAlertControl/", so it must
        /// already end with a slash.
        /// </summary>
        public AlertController(string myUrl1, SQLiteAsyncConnection connection1, SystemInfo mysystem)
        {
            client = new HttpClient();
            myUrl = myUrl1;
            systemInfo = mysystem;
             _connection = connection1;
            myNotificationSender = new NotificationSender(_connection);         
        }
        public void SetLocationReceiver(LocationReceiver locationreceiver)
        {
            myLocationReceiver = locationreceiver;
        }
        public void SetLocationSender(LocationSender locationsender)
        {
            myLocationSender = locationsender;
        }
        /// <summary>
        /// The method is async void, so callers cannot await it and the alert list changes whenever
        /// the download finishes. Any failure, whether network, HTTP status or JSON, is caught and
        /// ignored, and the previous list stays in use.
        /// </summary>
        public async void LoadAlerts()
        {
            try
            {
                // Each credential is escaped so that a slash or space inside a value stays within
                // its own path segment instead of adding segments.
                string url = myUrl + "GetAlertControl/" + Uri.EscapeDataString(systemInfo.GroupCode) + "/" + Uri.EscapeDataString(systemInfo.GroupPassword) + "/" + Uri.EscapeDataString(systemInfo.UserName);
                string content = await client.GetStringAsync(url);
                List<AlertDto> myAlertList = JsonConvert.DeserializeObject<List<AlertDto>>(content);
                CreateAlertList(myAlertList);
            }
            catch(Exception ex)
            {}
        }
        /// <summary>
        /// Same request pattern as LoadAlerts, using the "GetPlaces" route. On any failure the
        /// earlier place list is kept.
        /// </summary>
        public async void LoadGeofences()
        {
            try
            {
                string url = myUrl + "GetPlaces/" + Uri.EscapeDataString(systemInfo.GroupCode) + "/" + Uri.EscapeDataString(systemInfo.GroupPassword) + "/" + Uri.EscapeDataString(systemInfo.UserName);
                string content = await client.GetStringAsync(url);
                List<PlaceDto> myPlaceList = JsonConvert.DeserializeObject<List<PlaceDto>>(content);
                CreatePlaceList(myPlaceList);
            }
            catch(Exception ex)
            {}
        }
        /// <summary>
        /// Only alerts whose AlertUser equals this user's name are run, and their types are matched
        /// by exact string. Two alerts of the same type for one user both run and share the same
        /// flags on userInfo. For example, two battery alerts share one BatteryAlertActive flag, so
        /// only the first of them that falls below its limit sends a notification.
        /// </summary>
        public void MainAlertProcessor(UserInfo userInfo, string currentplace, string previousplace, bool locationAlertsActive)
        {
            for (int i = 0; i < alertListSize; i++)
            {
                if (currentAlertInfo[i].AlertUser == userInfo.UserName)
                {
                    if (currentAlertInfo[i].AlertMainType == "Battery alert")
                    {
                        ProcessBatteryAlert(userInfo, userInfo.UserName, userInfo.Battery, i);
                    }
                    if (currentAlertInfo[i].AlertMainType == "Place notification")
                    {
                         ProcessLocationAlert(userInfo, i, currentplace, previousplace, locationAlertsActive);
                    }
                    if (currentAlertInfo[i].AlertMainType == "Button/shake alert")
                    {
                        ProcessPressAlert(userInfo, i);
                    }
                    if (currentAlertInfo[i].AlertMainType == "Move notification")
                    {
                        ProcessMoveAlert(userInfo, i);
                    }
                    if (currentAlertInfo[i].AlertMainType == "Activity notification")
                    {
                        ProcessActivityAlert(userInfo, i);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a new array instead of updating the old one, so an alert removed on the server
        /// disappears once the next load succeeds.
        /// </summary>
        private void CreateAlertList(List<AlertDto> myAlertList)
        {
            alertListSize = myAlertList.Count;
            currentAlertInfo = new Alert[alertListSize];
            for (int i = 0; i < alertListSize; i++)
            {
                Alert alert = new Alert();
                alert.AlertMainType = myAlertList[i].AlertMainType;
                alert.PlaceName = myAlertList[i].PlaceName;
                alert.AlertDetailType = myAlertList[i].AlertDetailType;
                alert.AlertTimeLimit = myAlertList[i].AlertTimeLimit;
                alert.AlertBatteryLimit = myAlertList[i].AlertBatteryLimit;
                alert.RandomId = myAlertList[i].RandomId;
                alert.AlertUser = myAlertList[i].AlertUser;
                alert.UserName = myAlertList[i].UserName;
                currentAlertInfo[i] = alert;
            }
        }
        /// <summary>
        /// Replaces the whole place list, like CreateAlertList. Range is later compared in metres
        /// by CheckGeofences.
        /// </summary>
        private void CreatePlaceList(List<PlaceDto> myPlaceList)
        {
            numberOfPlaces = myPlaceList.Count;
            activePlaceList = new Place[numberOfPlaces];
            for (int i = 0; i < numberOfPlaces; i++)
            {
                Place place = new Place();
                place.PlaceName = myPlaceList[i].PlaceName;
                place.Latitude = myPlaceList[i].Latitude;
                place.Longitude = myPlaceList[i].Longitude;
                place.Range = myPlaceList[i].Range;
                place.RandomId = myPlaceList[i].RandomId;
                activePlaceList[i] = place;
            }
        }
        /// <summary>
        /// Linear search that returns the first place with an exactly matching name, or -1 if none
        /// matches.
        /// </summary>
        private int SearchPlaceIndex(string name)
        {
            for (int i = 0; i < numberOfPlaces; i++)
            {
                if (activePlaceList[i].PlaceName == name)
                {
                    return i;
                }                 
            }
            return -1;
        }
        /// <summary>
        /// Uses hysteresis so a battery level hovering near the limit does not send repeated
        /// alerts. With a limit of 20, a level of 19 alerts once and sets the flag. Levels 20 to 22
        /// change nothing, and the flag is cleared only at 23 or above.
        /// </summary>
        private void ProcessBatteryAlert(UserInfo userInfo, string username, int batteryLevel, int alertindex)
        {
            if (batteryLevel < currentAlertInfo[alertindex].AlertBatteryLimit)
            {
                if(userInfo.BatteryAlertActive == false)
                {
                    string endtext = " : LOW BATTERY ALERT!!!";
                    myNotificationSender.SendNotification(username, currentAlertInfo[alertindex].AlertMainType, currentAlertInfo[alertindex].AlertDetailType, endtext, 1, userInfo.LastSeen, userInfo.Latitude, userInfo.Longitude);
                    userInfo.BatteryAlertActive = true;
                    // The receiver is told only when the alert is first raised. Clearing the flag
                    // does not notify it.
                    myLocationReceiver.SetBatteryAlert(username);
                }
            }else if (batteryLevel > currentAlertInfo[alertindex].AlertBatteryLimit + 2)
            {
                userInfo.BatteryAlertActive = false;
            }
        }

        /// <summary>
        /// Reports a transition into or out of the alert's place, judged from the current and
        /// previous place names.
        /// </summary>
        private void ProcessLocationAlert(UserInfo userInfo, int alertindex, string currentplace, string previousplace, bool locationAlertActive)
        {
            // Search geofence index
            int placeIndex = SearchPlaceIndex(currentAlertInfo[alertindex].PlaceName);
            // An alert for a place that is not in the loaded geofence list is ignored, which also
            // keeps placeIndex valid for the lookup below.
            if(placeIndex == -1)
            {
                return;
            }
            // The alert is relevant only if its place is involved on one side of the transition.
            if (currentplace != currentAlertInfo[alertindex].PlaceName && previousplace != currentAlertInfo[alertindex].PlaceName)
            {
                return;
            }
            // Time out, if user stays in place, no reports
            if (currentplace == previousplace)
            {
                // If both names are equal, including both being "", there is no transition. This
                // check makes sure each enter or leave is reported only once.
                return;
            }
            // Send enter notification if there is enter or enter-leave alert for that geofence
            if (currentplace == currentAlertInfo[alertindex].PlaceName)
            {
                // locationAlertActive only mutes sending. The checks above still run whatever its
                // value.
                if (locationAlertActive)
                {
                    if (currentAlertInfo[alertindex].AlertDetailType == "Enter notification" || currentAlertInfo[alertindex].AlertDetailType == "Enter and leave notification")
                    {
                        string endtext = " arrived to " + activePlaceList[placeIndex].PlaceName;
                        myNotificationSender.SendNotification(userInfo.UserName, currentAlertInfo[alertindex].AlertMainType, currentAlertInfo[alertindex].AlertDetailType, endtext, 0, userInfo.LastSeen, userInfo.Latitude, userInfo.Longitude);
                        myLocationReceiver.SetNotificationStatus(currentAlertInfo[alertindex].AlertUser, "Arrived to ", currentAlertInfo[alertindex].PlaceName);
                    }
                }
            }
            // Send leave notification if there is leave or enter-leave alert for that geofence
            if (previousplace == currentAlertInfo[alertindex].PlaceName)
            {
                if (locationAlertActive)
                {
                    if (currentAlertInfo[alertindex].AlertDetailType == "Leave notification" || currentAlertInfo[alertindex].AlertDetailType == "Enter and leave notification")
                    {
                        // previousplace equals the alert's place here, so the text names the place
                        // that was left.
                        string endtext = " left from " + previousplace;
                        myNotificationSender.SendNotification(userInfo.UserName, currentAlertInfo[alertindex].AlertMainType, currentAlertInfo[alertindex].AlertDetailType, endtext, 0, userInfo.LastSeen, userInfo.Latitude, userInfo.Longitude);
                        myLocationReceiver.SetNotificationStatus(currentAlertInfo[alertindex].AlertUser, "Left from ", currentAlertInfo[alertindex].PlaceName);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first place in list order whose range contains the location, or "" if none
        /// does. Overlapping places are resolved by that order.
        /// </summary>
        public string CheckGeofences(Location userlocation, string username)
        {
            Location myplace = new Location();
            for (int i = 0; i < numberOfPlaces; i++)
            {
                // set geofence coordinates
                if(activePlaceList[i].PlaceName == "Around Me" && systemInfo.UserName == username)
                {
                    myplace.Latitude = activePlaceList[i].Latitude;
                    myplace.Longitude = activePlaceList[i].Longitude;
                }else if(activePlaceList[i].PlaceName != "Around Me")
                {
                    myplace.Latitude = activePlaceList[i].Latitude;
                    myplace.Longitude = activePlaceList[i].Longitude;
                }else if(username != systemInfo.UserName){
                    // myplace is replaced by the returned object and reused for later places,
                    // whose coordinates are then written into it.
                    myplace = myLocationSender.GetMyLocation();
                }
                // Check if user is in geofence zone
                double searchLength = Location.CalculateDistance(userlocation, myplace, DistanceUnits.Kilometers);
                if (searchLength * 1000 < activePlaceList[i].Range)
                {
                    return activePlaceList[i].PlaceName;
                }
            }
            return "";
        }
        /// <summary>
        /// Acts only while the user's PressAlert flag is set. The flag is cleared after a normal
        /// notification.
        /// </summary>
        private void ProcessPressAlert(UserInfo userInfo, int alertindex)
        {
            if(userInfo.PressAlert == true)
            {
                // For the "Video" alert type, a message is posted to MessagingCenter instead of
                // sending a notification, and the method returns without clearing PressAlert.
                if(userInfo.AlertType == "Video")
                {
                    VideoFetchStartMessage myMessage = new VideoFetchStartMessage();
                    myMessage.UserName = userInfo.UserName;
                    myMessage.Latitude = userInfo.Latitude;
                    myMessage.Longitude = userInfo.Longitude;
                    MessagingCenter.Send(myMessage, "VideoFetchStartMessage");
                    return;
                }
                string endtext = " : ALERT RECEIVED!!!";
                myNotificationSender.SendNotification(userInfo.UserName, currentAlertInfo[alertindex].AlertMainType, currentAlertInfo[alertindex].AlertDetailType, endtext, 1, userInfo.LastSeen, userInfo.Latitude, userInfo.Longitude);
                myLocationReceiver.SetPressAlert(userInfo.UserName);
                userInfo.PressAlert = false;
            }
        }
        /// <summary>
        /// Moving is the raw reading and MovingStatus is the confirmed state. A change is confirmed
        /// only once it outlasts AlertTimeLimit minutes. MovingChangeTime is reset on every call
        /// where the two agree, so it marks the last time they agreed.
        /// </summary>
        private void ProcessMoveAlert(UserInfo userInfo, int alertindex)
        {
            if (userInfo.Moving == userInfo.MovingStatus)
            {
                userInfo.MovingChangeTime = DateTime.Now.ToLocalTime();
                return;
            }
            // TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so
            // AlertTimeLimit is read as minutes.
            TimeSpan diff = new TimeSpan(0, 0, currentAlertInfo[alertindex].AlertTimeLimit, 0, 0);
            // With a 5-minute limit and agreement last seen at 10:00, a differing reading at 10:02
            // waits. A differing reading at 10:06 (6 minutes elapsed) is confirmed and notified. A
            // limit of 0 confirms on the first call where any time has passed. DateTime.Now is
            // already local, so ToLocalTime leaves it unchanged.
            if (DateTime.Now.ToLocalTime() - userInfo.MovingChangeTime > diff)
            {
                userInfo.MovingStatus = userInfo.Moving;
                userInfo.MovingChangeTime = DateTime.Now.ToLocalTime();
            }
            else
            {
                return;
            }
            // At most one of the two branches below runs, according to the newly confirmed state,
            // and only if the alert's detail type covers that direction.
            if (userInfo.MovingStatus == true)
            {
                if (currentAlertInfo[alertindex].AlertDetailType == "Start/end moving" || currentAlertInfo[alertindex].AlertDetailType == "Start moving")
                {
                    string endtext = " : PHONE MOVING STARTED!";
                    myNotificationSender.SendNotification(userInfo.UserName, currentAlertInfo[alertindex].AlertMainType, currentAlertInfo[alertindex].AlertDetailType, endtext, 0, userInfo.LastSeen, userInfo.Latitude, userInfo.Longitude);
                    myLocationReceiver.SetNotificationStatus(currentAlertInfo[alertindex].AlertUser, "Moving started ", "");
                }
            }
            if (userInfo.MovingStatus == false)
            {
                if (currentAlertInfo[alertindex].AlertDetailType == "End moving" || currentAlertInfo[alertindex].AlertDetailType == "Start/end moving")
                {
                    string endtext = " : PHONE MOVING STOPPED!";
                    myNotificationSender.SendNotification(userInfo.UserName, currentAlertInfo[alertindex].AlertMainType, currentAlertInfo[alertindex].AlertDetailType, endtext, 0, userInfo.LastSeen, userInfo.Latitude, userInfo.Longitude);
                    myLocationReceiver.SetNotificationStatus(currentAlertInfo[alertindex].AlertUser, "Moving stopped ", "");
                }
            }
        }

        /// <summary>
        /// Same confirmation scheme as ProcessMoveAlert, applied to InUse, InUseStatus and
        /// InUseChangeTime with the phone-use detail types.
        /// </summary>
        private void ProcessActivityAlert(UserInfo userInfo, int alertindex)
        {
            if (userInfo.InUse == userInfo.InUseStatus)
            {
                userInfo.InUseChangeTime = DateTime.Now.ToLocalTime();
                return;
            }
            // AlertTimeLimit is again read as minutes.
            TimeSpan diff = new TimeSpan(0, 0, currentAlertInfo[alertindex].AlertTimeLimit, 0, 0);
            if (DateTime.Now.ToLocalTime() - userInfo.InUseChangeTime > diff)
            {
                userInfo.InUseStatus = userInfo.InUse;
                userInfo.InUseChangeTime = DateTime.Now.ToLocalTime();
            }
            else
            {
                return;
            }
            // Only the branch matching the newly confirmed InUseStatus can send, so each confirmed
            // change produces at most one notification.
            if (userInfo.InUseStatus == true)
            {
                if (currentAlertInfo[alertindex].AlertDetailType == "Start use" || currentAlertInfo[alertindex].AlertDetailType == "Start/end use")
                {
                    string endtext = " : PHONE USE STARTED!";
                    myNotificationSender.SendNotification(userInfo.UserName, currentAlertInfo[alertindex].AlertMainType, currentAlertInfo[alertindex].AlertDetailType, endtext, 0, userInfo.LastSeen, userInfo.Latitude, userInfo.Longitude);
                    myLocationReceiver.SetNotificationStatus(currentAlertInfo[alertindex].AlertUser, "Phone use started ", "");
                }
            }
            if (userInfo.InUseStatus == false)
            {
                if (currentAlertInfo[alertindex].AlertDetailType == "End use" || currentAlertInfo[alertindex].AlertDetailType == "Start/end use")
                {
                    string endtext = " : PHONE USE STOPPED!";
                    myNotificationSender.SendNotification(userInfo.UserName, currentAlertInfo[alertindex].AlertMainType, currentAlertInfo[alertindex].AlertDetailType, endtext, 0, userInfo.LastSeen, userInfo.Latitude, userInfo.Longitude);
                    myLocationReceiver.SetNotificationStatus(currentAlertInfo[alertindex].AlertUser, "Phone use stopped ", "");
                }
            }
        }
        /// <summary>
        /// Returns true if any loaded "Button/shake alert" belongs to the given user. It returns
        /// false before the first successful LoadAlerts.
        /// </summary>
        public bool IsWaveAlertActive(string username)
        {
            for(int i=0; i<alertListSize; i++)
            {
                if (currentAlertInfo[i].AlertMainType == "Button/shake alert" && currentAlertInfo[i].AlertUser == username)
                {
                    return true;
                }
            }
            return false;
        }   
    }
}
