// Stands in for Xamarin.Essentials' device half (the served package throws for device calls off-device):
// only the members zenneTo calls. Position, battery and accelerometer are values a phone stand-in or test sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Does nothing here; Xamarin.Essentials keeps the activity passed in for its later device
    /// calls.
    /// </summary>
    public static class Platform { public static void Init(object activity, object bundle) { } }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string n) { name = n; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public bool Equals(DevicePlatform o) => name == o.name;
        public override bool Equals(object o) => o is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        /// <summary>
        /// Settable here, Android 10 by default; in Xamarin.Essentials it is read-only and comes
        /// from the device.
        /// </summary>
        public static Version Version { get; set; } = new Version(10, 0);
        public static string VersionString => Version.ToString();
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public enum DistanceUnits { Kilometers }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public Location(Location l) : this(l.Latitude, l.Longitude) { Altitude = l.Altitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }

        public double CalculateDistance(Location to, DistanceUnits units) => CalculateDistance(this, to, units);

        // great-circle (haversine) distance on a sphere of the Earth's mean radius
        public static double CalculateDistance(Location a, Location b, DistanceUnits units)
        {
            double R = 6371.0, d = Math.PI / 180;
            double dLat = (b.Latitude - a.Latitude) * d, dLon = (b.Longitude - a.Longitude) * d;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(a.Latitude * d) * Math.Cos(b.Latitude * d) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }

    public static class Geolocation
    {
        // the phone's current position; set by the phone stand-in or a test (null = no fix)
        public static Location Location { get; set; }
        /// <summary>
        /// Gives a copy of the set position at once, with none of the permission request or device
        /// reading that Xamarin.Essentials makes.
        /// </summary>
        public static Task<Location> GetLocationAsync() => Task.FromResult(Location == null ? null : new Location(Location));
    }

    public static class Geocoding
    {
        // reads "latitude, longitude" from the address; no location otherwise
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var list = new List<Location>();
            var p = (address ?? "").Split(',');
            if (p.Length == 2 && double.TryParse(p[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(p[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
                list.Add(new Location(lat, lon));
            return Task.FromResult<IEnumerable<Location>>(list);
        }
    }

    public static class Battery
    {
        // 0.0 .. 1.0; set by the phone stand-in or a test
        public static double ChargeLevel { get; set; } = 1.0;
    }

    public enum BrowserLaunchMode { SystemPreferred }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        public static Task OpenAsync(string uri, BrowserLaunchMode mode)
        {
            // Only prints the address, and the launch mode is ignored; Xamarin.Essentials opens
            // the address in a browser.
            Console.WriteLine("[phone] browser opens: " + uri);
            return Task.CompletedTask;
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class OpenFileRequest { public ReadOnlyFile File { get; set; } }

    public static class Launcher
    {
        // every address or file path opened, for tests (a new phone clears it)
        public static List<string> Opened { get; } = new List<string>();
        public static Task OpenAsync(string uri)
        {
            // Records and prints the address instead of handing it to the system, as
            // Xamarin.Essentials does.
            Opened.Add(uri);
            Console.WriteLine("[phone] launcher opens: " + uri);
            return Task.CompletedTask;
        }
        public static Task OpenAsync(OpenFileRequest request)
        {
            Opened.Add(request.File?.FullPath);
            Console.WriteLine("[phone] launcher opens file: " + request.File?.FullPath);
            return Task.CompletedTask;
        }
    }

    public enum SensorSpeed { Game }

    public readonly struct AccelerometerData
    {
        public AccelerometerData(double x, double y, double z) { Acceleration = new Vector3((float)x, (float)y, (float)z); }
        public Vector3 Acceleration { get; }
    }

    public class AccelerometerChangedEventArgs : EventArgs
    {
        public AccelerometerChangedEventArgs(AccelerometerData reading) { Reading = reading; }
        public AccelerometerData Reading { get; }
    }

    public static class Accelerometer
    {
        public static bool IsMonitoring { get; private set; }
        public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;
        public static event EventHandler ShakeDetected;
        public static void Start(SensorSpeed speed)
        {
            if (IsMonitoring) throw new InvalidOperationException("Accelerometer has already been started.");
            IsMonitoring = true;
        }
        public static void Stop() { IsMonitoring = false; }
        // a new phone (Handset.Boot): the old phone's listeners go with it
        public static void Reset() { ReadingChanged = null; ShakeDetected = null; IsMonitoring = false; }

        // test hook: a shake, delivered only while monitoring
        public static void Shake()
        {
            if (IsMonitoring) ShakeDetected?.Invoke(null, EventArgs.Empty);
        }

        // test hook: one reading (in g), delivered only while monitoring
        public static void Read(double x, double y, double z)
        {
            // A reading never raises ShakeDetected here, whereas Xamarin.Essentials derives shakes
            // from the readings.
            if (IsMonitoring) ReadingChanged?.Invoke(null, new AccelerometerChangedEventArgs(new AccelerometerData(x, y, z)));
        }
    }
}
