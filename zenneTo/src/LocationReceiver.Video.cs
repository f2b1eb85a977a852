using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using zenneTo.Messages;
using zenneTo.Models;

namespace zenneTo
{
    // A video alert from another member: at each fetch tick its video is asked for until it is there, then kept in the
    // Movies folder, logged as a "Movie" AlertLog row (Text1 = the file) and notified as a press alert
    partial class LocationReceiver
    {
        List<VideoFetchStartMessage> myVideoFetches = new List<VideoFetchStartMessage>();
        string myMovieDirectory;

        void OrderVideoMessages()
        {
            MessagingCenter.Subscribe<VideoFetchStartMessage>(this, "VideoFetchStartMessage", (message) =>
            {
                myVideoFetches.Add(message);
                MessagingCenter.Send(new VideoFetchTimerStartMessage(), "VideoFetchTimerStartMessage");
            });
            MessagingCenter.Subscribe<DirectoryResponseMessage>(this, "DirectoryResponseMessage", (message) =>
            {
                myMovieDirectory = message.Directory;
            });
            MessagingCenter.Subscribe<VideoFetchTimerMessage>(this, "VideoFetchTimerMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() => FetchVideos());
            });
        }

        async void FetchVideos()
        {
            foreach (VideoFetchStartMessage fetch in myVideoFetches.ToList())
            {
                // Off the list while it is asked for, so that a run from another timer's tick leaves it alone
                if (!myVideoFetches.Remove(fetch))
                {
                    continue;
                }
                bool fetched = false;
                try
                {
                    HttpResponseMessage response = await client.GetAsync(myUrl + "GetVideo/" + Uri.EscapeDataString(mySystemInfo.GroupCode) + "/" + Uri.EscapeDataString(mySystemInfo.GroupPassword) + "/" + Uri.EscapeDataString(fetch.UserName));
                    if (!response.IsSuccessStatusCode)
                    {
                        continue;
                    }
                    fetched = true;
                    DateTime time = DateTime.Parse(response.Headers.GetValues("X-Time").First(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
                    MessagingCenter.Send(new DirectoryCheckMessage { System = "Android" }, "DirectoryCheckMessage");
                    string path = Path.Combine(myMovieDirectory, fetch.UserName + "_" + time.ToString("yyyyMMdd_HHmmss") + ".mp4");
                    File.WriteAllBytes(path, await response.Content.ReadAsByteArrayAsync());
                    await _connection.InsertAsync(new AlertLog { AlertUser = fetch.UserName, AlertMainType = "Movie", AlertDetailType = "Video", Text1 = path, Time = time, Latitude = fetch.Latitude, Longitude = fetch.Longitude });
                    new NotificationSender(_connection).SendNotification(fetch.UserName, "Button/shake alert", "Video", " : VIDEO ALERT RECEIVED!!!", 1, time, fetch.Latitude, fetch.Longitude);
                    SetPressAlert(fetch.UserName);
                }
                catch (Exception ex)
                {
                    ex2 = ex;
                }
                finally
                {
                    // Not there yet: asked for again at the next tick
                    if (!fetched)
                    {
                        myVideoFetches.Add(fetch);
                    }
                }
            }
        }
    }
}
