using System;
using System.Threading.Tasks;
using zenneTo.Models;
using zenneTo.Messages;
using SQLite;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace zenneTo
{
    class NotificationSender
    {
        private SQLiteAsyncConnection _connection;
        private Exception ex2;
        public NotificationSender(SQLiteAsyncConnection connection)
        {
            _connection = connection;
        }
        public void SendNotification(string username, string alertmaintype,string alertdetailtype, string message1, int alerttype, DateTime alerttime, double latitude, double longitude)
        {
            string message;
            int majorVersion = 0;
            switch (DeviceInfo.Platform)
            {
                case var platform when platform == DevicePlatform.Android:
                    {
                        majorVersion = DeviceInfo.Version.Major;
                    }
                    break;
            }
            AlertLog newAlert = new AlertLog();
            message = username + message1;
            newAlert.AlertUser = username;
            newAlert.AlertMainType = alertmaintype;
            newAlert.AlertDetailType = alertdetailtype;
            newAlert.Text1 = message;
            newAlert.Time = alerttime;
            newAlert.Latitude = latitude;
            newAlert.Longitude = longitude;
            //add newAlert to database
            AddAlertToDb(newAlert);
            //assigned only for android platform
            if ((DeviceInfo.Platform == DevicePlatform.Android) && (majorVersion >= 8))
            {
                //send notification to alertpage
                MessagingCenter.Send<NotificationMessage>(new NotificationMessage() { Message=message, AlertType =alerttype}, "NotificationMessage");
            }
            else
            {
                //send local notification
                if (alerttype==0)
                {
                    Plugin.LocalNotifications.CrossLocalNotifications.Current.Show("zenneTo Notification", message);
                }
                else
                {
                    Plugin.LocalNotifications.CrossLocalNotifications.Current.Show("zenneTo Alert!!", message);
                }
            }
        }
        async void AddAlertToDb(AlertLog newAlert1)
        {
            bool returnResult = false;
            int tries = 0;
            while (!returnResult && tries < 10)
            {
                //tracks queries that happen and retry a while if database is currently doing some task
                tries++;
                try
                {
                    await _connection.InsertAsync(newAlert1);
                    returnResult = true;
                }
                catch(Exception ex)
                {
                    ex2 = ex;
                    returnResult = false;
                    await Task.Delay(100);
                }
                
            }
        }
    }
    
}
