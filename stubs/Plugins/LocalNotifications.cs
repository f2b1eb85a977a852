// Stands in for Xam.Plugin.LocalNotifications: a notification is printed.
using System;

namespace Plugin.LocalNotifications
{
    public class LocalNotifications
    {
        public void Show(string title, string body)
        {
            // This only prints; unlike the plugin, it shows no notification.
            Console.WriteLine("[phone] notification: " + title + ": " + body);
        }
    }

    public static class CrossLocalNotifications
    {
        public static LocalNotifications Current { get; } = new LocalNotifications();
    }
}
