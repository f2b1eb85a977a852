using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using zenneTo.Dtos;
using zenneTo.Messages;
using zenneTo.Models;

namespace zenneTo
{
    // Posts this phone's report (position, battery, movement, phone use, alert press) to the service on each tick
    public partial class LocationSender
    {
        string myUrl;
        SystemInfo mySystemInfo;
        HttpClient client;
        Location myLocation;
        DateTime myLocationTime;
        bool myGpsStatus;
        bool myInUse;
        bool myMoving;
        string myMode;
        Exception ex2;

        public LocationSender(string url, SQLiteAsyncConnection connection, SystemInfo systeminfo)
        {
            myUrl = url;
            mySystemInfo = systeminfo;
            client = new HttpClient();
            myGpsStatus = true;
            OrderMessages();
            OrderVideoMessages();
        }

        // a fresh copy: AlertController.CheckGeofences writes into the object it gets
        public Location GetMyLocation()
        {
            if (myLocation == null)
            {
                return new Location();
            }
            return new Location(myLocation.Latitude, myLocation.Longitude);
        }

        void OrderMessages()
        {
            MessagingCenter.Subscribe<TickedMessage>(this, "TickedMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() => SendLocation(false, ""));
            });
            MessagingCenter.Subscribe<ShakeDetectedMessage>(this, "ShakeDetected", (message) =>
            {
                Device.BeginInvokeOnMainThread(() => PressAlert());
            });
            MessagingCenter.Subscribe<InUseDetectedMessage>(this, "InUseDetectedMessage", (message) =>
            {
                myInUse = message.InUseDetected;
            });
            MessagingCenter.Subscribe<AndroidSettingsStatusMessage>(this, "AndroidSettingsStatusMessage", (message) =>
            {
                myGpsStatus = message.GPSStatus;
            });
        }

        public async void SendLocation(bool pressAlert, string alertType)
        {
            try
            {
                // Settings' Reserved1: [0] tracking, [1] only alerts (read each time, it may change on another phone)
                string users = await client.GetStringAsync(myUrl + "GetUsers/" + Uri.EscapeDataString(mySystemInfo.GroupCode) + "/" + Uri.EscapeDataString(mySystemInfo.GroupPassword));
                myMode = JsonConvert.DeserializeObject<List<UserDto>>(users).Find(u => u.UserName == mySystemInfo.UserName)?.Reserved1;
            }
            catch (Exception ex)
            {
                ex2 = ex;
            }
            bool tracking = myMode == null || myMode.Length != 3 || myMode[0] == '1';
            bool onlyAlerts = !tracking && myMode[1] == '1';

            Location location = null;
            try
            {
                location = await Geolocation.GetLocationAsync();
            }
            catch (Exception ex)
            {
                ex2 = ex;
            }
            if (location != null)
            {
                // moving when faster than 1 m/s since the last fix
                if (myLocation != null)
                {
                    double seconds = Math.Max(1, (DateTime.UtcNow - myLocationTime).TotalSeconds);
                    myMoving = Location.CalculateDistance(myLocation, location, DistanceUnits.Kilometers) * 1000 / seconds > 1;
                }
                myLocation = location;
                myLocationTime = DateTime.UtcNow;
            }
            if (onlyAlerts && !pressAlert)
            {
                return;
            }

            LocationDto report = new LocationDto();
            report.GroupCode = mySystemInfo.GroupCode;
            report.GroupPassword = mySystemInfo.GroupPassword;
            report.UserName = mySystemInfo.UserName;
            report.Altitude = -1;
            if ((tracking || onlyAlerts) && myLocation != null)
            {
                report.Latitude = myLocation.Latitude;
                report.Longitude = myLocation.Longitude;
                report.Altitude = myLocation.Altitude ?? -1;
            }
            report.Battery = (int)Math.Round(Battery.ChargeLevel * 100);
            report.Moving = myMoving;
            report.InUse = myInUse;
            report.PressAlert = pressAlert;
            report.AlertType = alertType;
            report.GpsOk = myGpsStatus && location != null;
            report.Time = DateTime.UtcNow;
            if (!pressAlert)
            {
                myInUse = false;
            }
            try
            {
                string json = JsonConvert.SerializeObject(report);
                await client.PostAsync(myUrl + "SetLocation", new StringContent(json, Encoding.UTF8, "application/json"));
            }
            catch (Exception ex)
            {
                ex2 = ex;
            }
        }
    }
}
