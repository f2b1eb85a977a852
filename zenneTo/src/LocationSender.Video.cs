using System;
using System.IO;
using System.Net.Http;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using zenneTo.Messages;

namespace zenneTo
{
    // The video alert: a press with camera, audio and storage granted records a short video, keeps it in the Movies
    // folder, uploads it and goes as a "Video" press alert; without them it goes as a plain press alert
    public partial class LocationSender
    {
        bool myCameraStatus;
        string myMovieDirectory;

        void PressAlert()
        {
            MessagingCenter.Send(new AndroidCameraSettingsQueryMessage(), "AndroidCameraSettingsQueryMessage");
        }

        void OrderVideoMessages()
        {
            MessagingCenter.Subscribe<AndroidCameraSettingsStatusMessage>(this, "AndroidCameraSettingsStatusMessage", (message) =>
            {
                myCameraStatus = message.CameraStatus && message.AudioStatus;
                MessagingCenter.Send(new AndroidStorageSettingsQueryMessage(), "AndroidStorageSettingsQueryMessage");
            });
            MessagingCenter.Subscribe<AndroidStorageSettingsStatusMessage>(this, "AndroidStorageSettingsStatusMessage", (message) =>
            {
                if (myCameraStatus && message.ExternalstorageStatus)
                {
                    MessagingCenter.Send(new DirectoryCheckMessage { System = "Android" }, "DirectoryCheckMessage");
                    MessagingCenter.Send(new CameraTimerMessage(), "CameraTimerMessage");
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => SendLocation(true, ""));
                }
            });
            MessagingCenter.Subscribe<DirectoryResponseMessage>(this, "DirectoryResponseMessage", (message) =>
            {
                myMovieDirectory = message.Directory;
            });
            MessagingCenter.Subscribe<CameraCounterMessage>(this, "CameraCounterMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() => RecordVideo());
            });
        }

        async void RecordVideo()
        {
            string alertType = "";
            try
            {
                await CrossMedia.Current.Initialize();
                MediaFile video = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions { Directory = "zenneTo", Name = "zenneTo_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".mp4", DesiredLength = TimeSpan.FromSeconds(10) });
                if (video != null)
                {
                    string path = Path.Combine(myMovieDirectory, Path.GetFileName(video.Path));
                    using (Stream source = video.GetStream())
                    using (FileStream target = File.Create(path))
                    {
                        await source.CopyToAsync(target);
                    }
                    string url = myUrl + "SetVideo/" + Uri.EscapeDataString(mySystemInfo.GroupCode) + "/" + Uri.EscapeDataString(mySystemInfo.GroupPassword) + "/" + Uri.EscapeDataString(mySystemInfo.UserName);
                    HttpResponseMessage response = await client.PostAsync(url, new ByteArrayContent(File.ReadAllBytes(path)));
                    alertType = response.IsSuccessStatusCode ? "Video" : "";
                }
            }
            catch (Exception ex)
            {
                ex2 = ex;
            }
            SendLocation(true, alertType);
        }
    }
}
