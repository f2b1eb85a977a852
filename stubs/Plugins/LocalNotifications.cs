// Stands in for Xam.Plugin.LocalNotifications: a notification is printed and kept.
using System;
using System.Collections.Generic;

namespace Plugin.LocalNotifications
{
    public class LocalNotifications
    {
        public void Show(string title, string body)
        {
            CrossLocalNotifications.Shown.Add(title + ": " + body);
            Console.WriteLine("[phone] notification: " + title + ": " + body);
        }
    }

    public static class CrossLocalNotifications
    {
        public static readonly List<string> Shown = new List<string>();   // every notification shown, "title: body"
        public static LocalNotifications Current { get; } = new LocalNotifications();
    }
}
