// Stand-in for Google Play services' Maps (Xamarin.GooglePlayServices.Maps): a MapView whose GoogleMap keeps the
// markers, circles and polylines drawn on it, and takes the user's long press and marker taps.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Phone;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView
    {
        public MapView(Context context) { }
        public GoogleMap Map { get; } = new GoogleMap();

        /// <summary>Hands the map to the callback on the main thread.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Handset.Post(() => callback.OnMapReady(Map));
    }

    public class GoogleMap
    {
        IOnMapLongClickListener longClickListener;
        public List<Marker> Markers { get; } = new List<Marker>();
        public List<Circle> Circles { get; } = new List<Circle>();
        public List<Polyline> Polylines { get; } = new List<Polyline>();
        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public interface IOnMapLongClickListener
        {
            void OnMapLongClick(LatLng point);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public void SetOnMapLongClickListener(IOnMapLongClickListener listener) => longClickListener = listener;

        public Marker AddMarker(MarkerOptions options)
        {
            var m = new Marker(this, options.Position, options.Title, options.Icon);
            Markers.Add(m);
            Handset.Print($"map: marker {m.Title} at {m.Position}" + (m.Icon != null ? " icon " + m.Icon.Bitmap.Name : ""));
            return m;
        }

        public Circle AddCircle(CircleOptions options)
        {
            var c = new Circle(this, options);
            Circles.Add(c);
            Handset.Print($"map: circle {c.Radius} m at {c.Center}");
            return c;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var p = new Polyline(options);
            Polylines.Add(p);
            Handset.Print($"map: line of {p.Points.Count} points");
            return p;
        }

        /// <summary>The user presses the map long at a point.</summary>
        public void LongPress(LatLng point) => longClickListener?.OnMapLongClick(point);

        /// <summary>The user taps a marker.</summary>
        public void Tap(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => $"({Latitude}, {Longitude})";
    }

    public class BitmapDescriptor
    {
        internal BitmapDescriptor(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image);
    }

    public class MarkerOptions
    {
        internal LatLng Position;
        internal string Title;
        internal BitmapDescriptor Icon;
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker
    {
        readonly Maps.GoogleMap map;
        internal Marker(Maps.GoogleMap map, LatLng position, string title, BitmapDescriptor icon) { this.map = map; Position = position; Title = title; Icon = icon; }
        public LatLng Position { get; }
        public string Title { get; }
        public BitmapDescriptor Icon { get; }
        /// <summary>
        /// This does nothing in this stub. On Android it opens the marker's info window.
        /// </summary>
        public void ShowInfoWindow() { }
        public void Remove() => map.Markers.Remove(this);
    }

    public class CircleOptions
    {
        internal LatLng Center;
        internal double Radius;
        public CircleOptions InvokeCenter(LatLng center) { Center = center; return this; }
        public CircleOptions InvokeRadius(double radius) { Radius = radius; return this; }
        /// <summary>
        /// This stub ignores the fill colour, stroke colour and stroke width. Android draws the
        /// circle with them.
        /// </summary>
        public CircleOptions InvokeFillColor(int color) => this;
        public CircleOptions InvokeStrokeColor(int color) => this;
        public CircleOptions InvokeStrokeWidth(float width) => this;
    }

    public class Circle
    {
        readonly Maps.GoogleMap map;
        internal Circle(Maps.GoogleMap map, CircleOptions o) { this.map = map; Center = o.Center; Radius = o.Radius; }
        public LatLng Center { get; }
        public double Radius { get; }
        public void Remove() => map.Circles.Remove(this);
    }

    public class PolylineOptions
    {
        internal readonly List<LatLng> Points = new List<LatLng>();
        /// <summary>
        /// The colour is dropped in this stub. Android draws the line in it.
        /// </summary>
        public PolylineOptions InvokeColor(int color) => this;
        public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
    }

    public class Polyline
    {
        internal Polyline(PolylineOptions o) { Points = new List<LatLng>(o.Points); }
        public List<LatLng> Points { get; }
    }
}
