// Stand-in for Mono.Android's Android.App: activities and services (created and driven through their lifecycle by the
// phone, Phone.Handset), the application context, the manifest attributes, pending intents, AlarmManager on a real
// timer, and notifications that the phone prints and keeps.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using Phone;

namespace Android.App
{
    public class Application : Context
    {
        /// <summary>The application context of the phone booted last.</summary>
        public static Android.Content.Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        bool closed;

        /// <summary>
        /// Only OnCreate (with a null bundle) and OnStart run here; Android goes on to OnResume as
        /// well.
        /// </summary>
        internal void Create() { OnCreate(null); OnStart(); }

        internal void Close()
        {
            if (closed) return;
            closed = true;
            Handset.Activities.Remove(this);
            if (Handset.CurrentActivity == this) Handset.CurrentActivity = null;
            OnStop();
            OnDestroy();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>Back with nothing to go back to: the activity ends.</summary>
        public virtual void OnBackPressed()
        {
            Handset.Print("activity closed: " + GetType().Name);
            Close();
        }

        public void FinishAffinity() => Handset.FinishApp();

        /// <summary>The user answers the permission dialog the way the phone's permissions stand.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = Array.ConvertAll(permissions, CheckSelfPermission);
            Handset.Print("permission request: " + string.Join(", ", permissions) + " -> " + string.Join(", ", results));
            Handset.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    public abstract class Service : Context
    {
        Notification foreground;

        public virtual void OnCreate() { }
        public abstract StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId);
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        public virtual void OnTaskRemoved(Intent rootIntent) { }

        public void StartForeground(int id, Notification notification)
        {
            foreground = notification;
            Handset.Show(notification);
        }

        public void StopForeground(bool removeNotification)
        {
            Handset.Print("foreground stopped: " + GetType().Name);
            if (removeNotification && Handset.Pressable == foreground) Handset.Pressable = null;
        }
    }

    public enum Result { }
    public enum StartCommandResult { RedeliverIntent = 3 }
    public enum StartCommandFlags { }
    [Flags] public enum PendingIntentFlags { UpdateCurrent = 0x8000000, NoCreate = 0x20000000 }
    public enum AlarmType { ElapsedRealtimeWakeup = 2 }
    public enum NotificationImportance { Default = 3, Max = 5 }
    public enum NotificationPriority { Max = 2 }
    public enum NotificationVisibility { Public = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    /// <summary>An intent kept to be sent later; the same request code and intent give the same PendingIntent.</summary>
    public sealed class PendingIntent
    {
        readonly bool activity;
        readonly int requestCode;
        public Intent Intent { get; }

        PendingIntent(bool activity, int requestCode, Intent intent) { this.activity = activity; this.requestCode = requestCode; Intent = intent; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        static PendingIntent Get(bool activity, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // A match compares only the kind, request code, component and action. Android's
            // Intent.filterEquals also compares data, type and categories, so intents that differ
            // only in those share one PendingIntent here but not on a device.
            var kept = Handset.PendingIntents.Find(p => p.activity == activity && p.requestCode == requestCode
                && p.Intent.Component == intent.Component && p.Intent.Action == intent.Action);
            // UpdateCurrent is never read. A PendingIntent that is found keeps its first Intent
            // object, and the new intent's data is dropped, whereas Android fills the new intent's
            // extras into the existing one.
            if (kept != null || (flags & PendingIntentFlags.NoCreate) != 0) return kept;
            kept = new PendingIntent(activity, requestCode, intent);
            Handset.PendingIntents.Add(kept);
            return kept;
        }

        public void Send()
        {
            if (activity) Handset.StartActivity(Intent);
            else Handset.Broadcast(Intent);
        }
    }

    /// <summary>Repeating alarms on real timers; each firing sends its PendingIntent.</summary>
    public class AlarmManager
    {
        readonly Dictionary<PendingIntent, Timer> timers = new Dictionary<PendingIntent, Timer>();

        /// <summary>The pending intents with an alarm set.</summary>
        public IReadOnlyCollection<PendingIntent> Alarms { get { lock (timers) return new List<PendingIntent>(timers.Keys); } }

        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            Cancel(operation);
            lock (timers)
                timers[operation] = new Timer(_ => operation.Send(), null, System.Math.Max(0, triggerAtMillis - SystemClock.ElapsedRealtime()), intervalMillis);
            Handset.Print("alarm set: every " + intervalMillis / 1000 + " s");
        }

        public void Cancel(PendingIntent operation)
        {
            lock (timers)
                if (timers.Remove(operation, out var timer)) timer.Dispose();
        }

        internal void CancelAll()
        {
            foreach (var p in Alarms) Cancel(p);
        }
    }

    public class NotificationChannel
    {
        /// <summary>
        /// This stub keeps only the id. Android also keeps the name and importance on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
        public string Description { get; set; }
    }

    public class NotificationManager
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Handset.Channels.Add(channel.Id);
        /// <summary>
        /// The id is ignored here, so a second Notify with the same id is not tied to the first.
        /// Android would update the notification shown under that id instead.
        /// </summary>
        public void Notify(int id, Notification notification) => Handset.Show(notification);
    }

    public class Notification
    {
        public string ChannelId, Title, Text;
        public List<Action> Actions = new List<Action>();

        public class Action
        {
            public string Title;
            public PendingIntent Intent;
        }

        public class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            /// <summary>
            /// This stub drops the visibility, icons, priority and ongoing flag, and the built
            /// Notification carries none of them. Android keeps them on the notification.
            /// </summary>
            public Builder SetVisibility(NotificationVisibility visibility) => this;
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder AddAction(int icon, ICharSequence title, PendingIntent intent)
            {
                n.Actions.Add(new Action { Title = title.ToString(), Intent = intent });
                return this;
            }
            public Notification Build() => n;
        }
    }
}
