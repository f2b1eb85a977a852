/*
 * The constructor subscribes to TickedMessage, and each tick runs ReadLocations on the main
 * thread. ReadLocations fetches the users and their reports, then rebuilds Users and reuses the
 * UserInfo objects that already exist. It keeps the last report time, press time and place of each
 * member in three dictionaries and passes each member to AlertController. After that it stores new
 * LocationLogs, advances LastLocationRead and geocodes the members who moved. Each read ends with
 * TickedEndMessage, also when the fetch fails. The Set methods stamp alert and notification text
 * onto a member they find by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using zenneTo.Dtos;
using zenneTo.Messages;
using zenneTo.Models;

namespace zenneTo
{
    // Reads the group's reports on each tick: keeps one UserInfo per member, logs new positions and runs the alerts
    partial class LocationReceiver
    {
        /// <summary>
        /// Endpoint names such as "GetUsers/" are appended directly, so this needs its trailing
        /// separator.
        /// </summary>
        string myUrl;
        SQLiteAsyncConnection _connection;
        SystemInfo mySystemInfo;
        AlertController myAlertController;
        HttpClient client;
        /// <summary>
        /// A key here marks a member as already read since start, and that decides whether logging,
        /// press alerts and place changes compare against earlier values.
        /// </summary>
        Dictionary<string, DateTime> myReportTimes = new Dictionary<string, DateTime>();
        Dictionary<string, DateTime> myPressTimes = new Dictionary<string, DateTime>();
        /// <summary>
        /// The place from the last read, which is passed as previousPlace on the next read so the
        /// controller can see a member arrive or leave.
        /// </summary>
        Dictionary<string, string> myPlaces = new Dictionary<string, string>();
        /// <summary>
        /// Holds the most recently caught exception, which is kept here rather than rethrown.
        /// </summary>
        Exception ex2;

        /// <summary>
        /// Replaced by a new list on each read, but members still in the group keep the same
        /// UserInfo instance, so anyone holding a UserInfo sees the updates.
        /// </summary>
        public List<UserInfo> Users = new List<UserInfo>();
        /// <summary>
        /// Raised after every read that gets past the network fetch, even when storing the logs or
        /// geocoding failed.
        /// </summary>
        public event Action UsersUpdated;

        public LocationReceiver(string url, SQLiteAsyncConnection connection, SystemInfo systeminfo, AlertController controller)
        {
            myUrl = url;
            _connection = connection;
            mySystemInfo = systeminfo;
            myAlertController = controller;
            client = new HttpClient();
            MessagingCenter.Subscribe<TickedMessage>(this, "TickedMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() => ReadLocations());
            });
            // Also subscribes the video-fetch messages that FetchVideos handles.
            OrderVideoMessages();
        }

        /// <summary>
        /// Nothing changes until both fetches succeed; on failure, Users and the dictionaries keep
        /// their old contents.
        /// </summary>
        public async void ReadLocations()
        {
            List<UserDto> userList;
            List<LocationDto> reports;
            try
            {
                // Escaped so that a code or password containing '/' or a space stays a single path
                // segment.
                string group = Uri.EscapeDataString(mySystemInfo.GroupCode) + "/" + Uri.EscapeDataString(mySystemInfo.GroupPassword);
                userList = JsonConvert.DeserializeObject<List<UserDto>>(await client.GetStringAsync(myUrl + "GetUsers/" + group));
                reports = JsonConvert.DeserializeObject<List<LocationDto>>(await client.GetStringAsync(myUrl + "GetLocations/" + group + "/" + Uri.EscapeDataString(mySystemInfo.UserName)));
            }
            catch (Exception ex)
            {
                ex2 = ex;
                MessagingCenter.Send(new TickedEndMessage(), "TickedEndMessage");
                return;
            }

            List<UserInfo> oldUsers = Users;
            Users = new List<UserInfo>();
            List<LocationLog> newLogs = new List<LocationLog>();
            List<UserInfo> moved = new List<UserInfo>();
            foreach (UserDto dto in userList)
            {
                // A new member starts with Altitude -1 and "No reports yet", and keeps these until
                // a report arrives.
                UserInfo user = oldUsers.Find(u => u.UserName == dto.UserName) ?? new UserInfo { UserName = dto.UserName, Altitude = -1, MoveStatus = "No reports yet" };
                user.MySymbol = dto.MySymbol;
                Users.Add(user);
                LocationDto report = reports.Find(r => r.UserName == dto.UserName);
                // A member without a report keeps the values from earlier reads and skips alert
                // processing.
                if (report == null)
                {
                    continue;
                }
                bool known = myReportTimes.ContainsKey(user.UserName);
                // A report at (0,0) still updates battery, motion and time, but it is not logged,
                // geofenced or counted as a move.
                bool hasPosition = report.Latitude != 0 || report.Longitude != 0;
                if (hasPosition && (report.Latitude != user.Latitude || report.Longitude != user.Longitude))
                {
                    moved.Add(user);
                }
                // set from the report on every read (pages such as AlertHistoryList write into these objects)
                user.Latitude = report.Latitude;
                user.Longitude = report.Longitude;
                user.Altitude = report.Altitude;
                user.Battery = report.Battery;
                user.Moving = report.Moving;
                user.InUse = report.InUse;
                user.gpsProblem = !report.GpsOk;
                user.LastSeen = report.Time.ToLocalTime();
                // logged once: newer than the last logged (at the first read after a start: than the stored LastLocationRead)
                if (hasPosition && user.LastSeen > (known ? myReportTimes[user.UserName] : mySystemInfo.LastLocationRead))
                {
                    newLogs.Add(new LocationLog { UserName = user.UserName, LocalTime = user.LastSeen, Latitude = user.Latitude, Longitude = user.Longitude });
                }
                // Stored whether or not a log was added. Example: with LastLocationRead at 10:00,
                // a report from 10:05 is logged at the first read, and the same report at the next
                // tick is not, because 10:05 > 10:05 fails.
                myReportTimes[user.UserName] = user.LastSeen;
                // a press is raised once: when its time is newer than the one seen last (not at the first read)
                if (report.PressAlert && known && report.PressTime > myPressTimes[user.UserName])
                {
                    user.PressAlert = true;
                    user.AlertType = report.AlertType;
                }
                // Stored at the first read as well, so a press already waiting at start is never
                // raised.
                myPressTimes[user.UserName] = report.PressTime;

                // Without a position the place stays what it was; at the first read it is "".
                string currentPlace = hasPosition ? myAlertController.CheckGeofences(new Location(user.Latitude, user.Longitude), user.UserName) : (known ? myPlaces[user.UserName] : "");
                // At the first read previousPlace equals currentPlace, so the controller sees no
                // arrival or departure.
                string previousPlace = known ? myPlaces[user.UserName] : currentPlace;
                myPlaces[user.UserName] = currentPlace;
                myAlertController.MainAlertProcessor(user, currentPlace, previousPlace, hasPosition);
                // PressAlert is true only while MainAlertProcessor runs for this read.
                user.PressAlert = false;

                // For example, last seen 10:00 and now 10:16 sets the flag.
                user.LastSeenAlertShown = DateTime.Now - user.LastSeen > TimeSpan.FromMinutes(15);
                // Example: "Moving, phone in use, at Home".
                user.MoveStatus = (user.Moving ? "Moving" : "Not moving") + (user.InUse ? ", phone in use" : "") + (currentPlace != "" ? ", at " + currentPlace : "");
                user.GPSText = report.GpsOk ? "GPS OK" : "No GPS position";
                user.BatteryText = user.Battery + " %";
            }

            try
            {
                // If this throws, LastLocationRead does not advance, but myReportTimes already
                // has, so these reports are not logged again during this run.
                await _connection.InsertAllAsync(newLogs);
                if (newLogs.Count > 0)
                {
                    // The old value is included in the Max, so LastLocationRead never moves back.
                    mySystemInfo.LastLocationRead = newLogs.Select(l => l.LocalTime).Append(mySystemInfo.LastLocationRead).Max();
                    await _connection.UpdateAsync(mySystemInfo);
                }
                foreach (UserInfo user in moved)
                {
                    // Only members whose coordinates changed are looked up, and the first address
                    // or null is taken; a failure stops the lookups for the members after it.
                    user.Address = (await new Geocoder().GetAddressesForPositionAsync(new Position(user.Latitude, user.Longitude))).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                ex2 = ex;
            }
            UsersUpdated?.Invoke();
            MessagingCenter.Send(new TickedEndMessage(), "TickedEndMessage");
        }

        public void SetBatteryAlert(string userName)
        {
            // userName must be in Users; otherwise user is null and the next line throws.
            UserInfo user = Users.Find(u => u.UserName == userName);
            user.LastAlertType = "Battery alert";
            user.AlertTime = DateTime.Now;
        }

        public void SetPressAlert(string userName)
        {
            UserInfo user = Users.Find(u => u.UserName == userName);
            user.LastAlertType = "Button/shake alert";
            user.AlertTime = DateTime.Now;
        }

        public void SetNotificationStatus(string alertUser, string text, string placeName)
        {
            UserInfo user = Users.Find(u => u.UserName == alertUser);
            // The text, then the place name, two spaces and the current local time in the current
            // culture's format.
            user.LastNotificationType = text + placeName + "  " + DateTime.Now.ToString();
        }
    }
}
