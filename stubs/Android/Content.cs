// Stand-in for Mono.Android's Android.Content (Context, Intent, BroadcastReceiver, IntentFilter), Android.Content.PM,
// Android.Content.Res and Android.Util: a context hands every request to the phone (Phone.Handset).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Phone;

namespace Android.Content
{
    public class Context
    {
        public const string PowerService = "power", AlarmService = "alarm", NotificationService = "notification";
        static readonly Resources resources = new Resources();

        public Context ApplicationContext => Application.Context;
        /// <summary>
        /// This stub gives a fixed string whatever app runs. On Android the name comes from the
        /// installed package.
        /// </summary>
        public string PackageName => "jaltelio.zenneTo2";
        public Resources Resources => resources;

        public object GetSystemService(string name) => name switch
        {
            PowerService => Handset.Power,
            AlarmService => Handset.Alarms,
            NotificationService => Handset.Notifier,
            _ => null
        };

        public Permission CheckSelfPermission(string permission) => Handset.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        public void StartActivity(Intent intent)
        {
            // As Android 9 and later: outside an activity, a start needs a task of its own
            if (!(this is Activity) && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new InvalidOperationException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            Handset.StartActivity(intent);
        }
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void StartService(Intent service) => Handset.StartService(service);
        public void StartForegroundService(Intent service) => Handset.StartService(service);
        public void StopService(Intent service) => Handset.StopService(service);
        public void SendBroadcast(Intent intent) => Handset.Broadcast(intent);
        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Handset.Receivers.Add((receiver, filter));
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string ActionShutdown = "android.intent.action.ACTION_SHUTDOWN";
        public const string ActionReboot = "android.intent.action.REBOOT";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLockedBootCompleted = "android.intent.action.LOCKED_BOOT_COMPLETED";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }

        /// <summary>The class an explicit intent names.</summary>
        public Type Component { get; }
        public string Action { get; set; }
        public Net.Uri Data { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public ActivityFlags Flags { get; private set; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        /// <summary>
        /// This stub drops categories and extras, so a receiver or activity cannot read them back
        /// from the intent as it could on Android.
        /// </summary>
        public Intent AddCategory(string category) => this;
        public Intent PutExtra(string name, bool value) => this;
    }

    [Flags]
    public enum ActivityFlags { ReorderToFront = 0x20000, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        internal readonly List<string> Actions = new List<string>();
        public void AddAction(string action) => Actions.Add(action);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public bool DirectBootAware { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    [Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    public enum LaunchMode { SingleTask = 2 }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>A 1080 x 1920 screen at density 3 (360 x 640 dp).</summary>
    public class DisplayMetrics
    {
        public int WidthPixels => 1080;
        public int HeightPixels => 1920;
        public float Density => 3f;
    }
}
