// Stand-in for the rest of Mono.Android that the app calls: Android.OS (Bundle, Build, PowerManager and wake locks,
// SystemClock, Environment), Android.Runtime, Android.Manifest, Android.Provider, Android.Net, Android.Media,
// Android.Graphics (a Bitmap is the drawable resource it was decoded from), Android.Text, Java.Lang and Java.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Phone;

namespace Android.OS
{
    public class Bundle { }
    public interface IBinder { }

    public enum BuildVersionCodes { O = 26, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 10.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public enum WakeLockFlags { Partial = 1 }

    public class PowerManager
    {
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock(tag);

        /// <summary>The app is on the battery optimisation whitelist.</summary>
        public bool IsIgnoringBatteryOptimizations(string packageName) => true;

        /// <summary>A reference-counted wake lock: held while acquired more often than released.</summary>
        public class WakeLock
        {
            readonly string tag;
            int count;
            internal WakeLock(string tag) { this.tag = tag; }

            public bool IsHeld => count > 0;

            public void Acquire()
            {
                if (count++ == 0) Handset.Print("wake lock held: " + tag);
            }

            public void Release()
            {
                if (count == 0) throw new InvalidOperationException("WakeLock under-locked " + tag);
                if (--count == 0) Handset.Print("wake lock released: " + tag);
            }
        }
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime() => System.Environment.TickCount64;
        public static void Sleep(long ms) => System.Threading.Thread.Sleep((int)ms);
    }

    public static class Environment
    {
        public const string DirectoryMovies = "Movies";

        /// <summary>A folder of the phone's shared storage, under its data folder.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = Path.Combine(Handset.DataDir, "storage", type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Updates the ids of library resources; the app's ids are its own, so there is nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1 }

    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/ringtone");
    }
}

namespace Android.Graphics
{
    /// <summary>A decoded drawable: its resource name.</summary>
    public class Bitmap
    {
        internal Bitmap(string name) { Name = name; }
        public string Name { get; }
    }

    public static class BitmapFactory
    {
        static Dictionary<int, string> names;

        /// <summary>Decodes a drawable of the app's Resource.Drawable; an unknown id is an error, as on the phone.</summary>
        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            names ??= Handset.AppTypes().Where(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Where(f => f.FieldType == typeof(int))
                .GroupBy(f => (int)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);
            if (!names.TryGetValue(id, out var name)) throw new ArgumentException("Resource not found: 0x" + id.ToString("x"));
            return new Bitmap(name);
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }
}

namespace Java.Lang
{
    public interface ICharSequence { }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}
