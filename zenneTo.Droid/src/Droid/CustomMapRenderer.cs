/*
 * Draws a CustomMap's data on a native Google map, choosing the drawing by MapShowType: icon
 * markers, range circles, a route polyline with start and end markers, or one circle with a titled
 * marker. OnElementChanged keeps the Forms map and requests the native map; OnMapReady copies the
 * show type and list size, wires the long-click and marker-click handlers and draws once. In
 * circle mode a long press redraws at the pressed point and publishes it as a LocationMessage.
 * Latitudes, Longitudes, PinNames, Symbols and Ranges are read as parallel lists by the same
 * index.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps.Android;
using Android.Graphics;
using zenneTo.Messages;

[assembly: ExportRenderer(typeof(zenneTo.CustomMap), typeof(zenneTo.Droid.CustomMapRenderer))]
namespace zenneTo.Droid
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IOnMapLongClickListener
    {
        /// <summary>
        /// Holds the title of the most recently drawn marker and is also sent as the location name
        /// after a long press.
        /// </summary>
        string pinName;
        double pinLatitude;
        double pinLongitude;
        /// <summary>
        /// Last long-pressed point, used instead of list coordinates when MapView runs with
        /// updating true.
        /// </summary>
        double myLatitude;
        double myLongitude;
        /// <summary>
        /// Only the latest circle and marker are tracked; earlier ones stay on the map.
        /// </summary>
        Circle mapCircle;
        Marker marker;
        bool mapCreated;
        /// <summary>
        /// Radius in meters of the last circle drawn, reported in LocationMessage.
        /// </summary>
        int circleRange;
        /// <summary>
        /// Copied from MapShowType: 0 markers, 1 circles, 2 route, 3 single circle.
        /// </summary>
        int mapType;
        /// <summary>
        /// Count taken from Latitudes; the other lists are indexed up to it as well.
        /// </summary>
        int sizeOfList;
        CustomMap formsMap;

        public CustomMapRenderer(Context context) : base(context)
        {
            mapCircle = null;
            marker = null;
            mapCreated=false;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);
            if(e.NewElement != null)
            {
                formsMap = (CustomMap)e.NewElement;
                // OnMapReady runs once the native map exists, and all drawing waits for it.
                Control.GetMapAsync(this);
            }
        }
        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            NativeMap.SetOnMapLongClickListener(this);
            NativeMap.MarkerClick += OnPinClicked;
            // MapView and the long-click handler use these copies, not the live Forms map.
            mapType = formsMap.MapShowType;
            sizeOfList = formsMap.Latitudes.Count;
            mapType = formsMap.MapShowType;
            // The flag confines the initial drawing to the first ready callback, so a repeat does
            // not add duplicate shapes.
            if(mapCreated==false)
            {
                MapView(false);
                mapCreated = true;
            }

        }
        
        public void OnMapLongClick(LatLng point)
        {
            // Only circle mode responds to long presses.
            if(mapType==1)
            {
                myLatitude = point.Latitude;
                myLongitude = point.Longitude;
                // The previous circle and marker are removed before redrawing at the pressed
                // point.
                if(mapCircle!=null)
                { 
                    mapCircle.Remove();
                }
                if(marker!=null)
                {
                    marker.Remove();
                }
                // Each loop pass centers a circle on the pressed point, so circleRange ends as the
                // last entry's range, e.g. ranges 100 and 250 leave 250.
                MapView(true);
                LocationMessage locationMessage = new LocationMessage()
                {
                    Latitude = point.Latitude,
                    Longitude = point.Longitude,
                    Range = circleRange,
                    Name=pinName
                };
                MessagingCenter.Send(locationMessage, "LocationMessage");
            }   
        }
        /// <summary>
        /// With updating true, modes 0 and 1 use the long-pressed point in place of list
        /// coordinates; modes 2 and 3 always read the lists.
        /// </summary>
        void MapView(bool updating)
        {
            if (mapType == 0)
            {
                for (int i = 0; i < sizeOfList; i++)
                {
                    // Overwritten each pass, so after the loop it holds the last entry's name.
                    pinName = String.Copy(formsMap.PinNames[i]);
                    MarkerOptions markerOptions = new MarkerOptions();
                    if (updating != true)
                    {
                        pinLatitude = formsMap.Latitudes[i];
                        pinLongitude = formsMap.Longitudes[i];
                        string jpgPngString = formsMap.Symbols[i];
                        // The extension is stripped to get the drawable field name read by
                        // reflection, e.g. "flag.png" becomes "flag".
                        jpgPngString = jpgPngString.Replace(".jpg", "").Replace(".png", "");
                        int resID = (int)typeof(Resource.Drawable).GetField(jpgPngString).GetValue(null);
                        Bitmap bitmap = BitmapFactory.DecodeResource(Context.Resources, resID);
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(bitmap));
                    }
                    else
                    {
                        // When updating, markers keep the default icon and sit at the pressed
                        // point.
                        pinLatitude = myLatitude;
                        pinLongitude = myLongitude;
                    }
                    LatLng latLng = new LatLng(pinLatitude, pinLongitude);
                    markerOptions.SetPosition(latLng);
                    markerOptions.SetTitle(pinName);
                    marker = NativeMap.AddMarker(markerOptions);
                    // Google Maps shows one info window at a time, so the last marker's stays
                    // open.
                    marker.ShowInfoWindow();
                }
            }
            if (mapType == 1)
            {
                for (int i = 0; i < sizeOfList; i++)
                {
                    if (updating != true)
                    {
                        pinLatitude = formsMap.Latitudes[i];
                        pinLongitude = formsMap.Longitudes[i];
                    }
                    else
                    {
                        pinLatitude = myLatitude;
                        pinLongitude = myLongitude;
                    }
                    // The radius comes from the entry's range even when the center is the pressed
                    // point.
                    circleRange = formsMap.Ranges[i];
                    LatLng latLng = new LatLng(pinLatitude, pinLongitude);
                    CircleOptions circleOptions = new CircleOptions();
                    circleOptions.InvokeCenter(latLng);
                    circleOptions.InvokeRadius(circleRange);
                    // ARGB 0x66 alpha gives translucent red; stroke width 0 leaves only the fill.
                    circleOptions.InvokeFillColor(0x66FF0000);
                    circleOptions.InvokeStrokeColor(0x66FF0000);
                    circleOptions.InvokeStrokeWidth(0);
                    mapCircle = NativeMap.AddCircle(circleOptions);
                }
            }
            if (mapType == 2)
            {
                // Mode 2 joins every point in list order, then marks the first with red_MarkerS
                // and the last with red_MarkerE; it needs at least one entry.
                PolylineOptions polylineOptions = new PolylineOptions();
                polylineOptions.InvokeColor(0x66FF0000);

                for (int i = 0; i < sizeOfList; i++)
                {

                    polylineOptions.Add(new LatLng(formsMap.Latitudes[i], formsMap.Longitudes[i]));
                }

                NativeMap.AddPolyline(polylineOptions);
                MarkerOptions markerOptions = new MarkerOptions();
                string jpgPngString = "red_MarkerS";
                int resID = (int)typeof(Resource.Drawable).GetField(jpgPngString).GetValue(null);
                Bitmap bitmap = BitmapFactory.DecodeResource(Context.Resources, resID);
                markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(bitmap));
                LatLng latLng = new LatLng(formsMap.Latitudes[0], formsMap.Longitudes[0]);
                markerOptions.SetPosition(latLng);
                markerOptions.SetTitle(pinName);
                marker = NativeMap.AddMarker(markerOptions);

                markerOptions = new MarkerOptions();
                jpgPngString = "red_MarkerE";
                resID = (int)typeof(Resource.Drawable).GetField(jpgPngString).GetValue(null);
                bitmap = BitmapFactory.DecodeResource(Context.Resources, resID);
                markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(bitmap));
                // sizeOfList - 1 is the last entry, e.g. 5 points end at index 4.
                latLng = new LatLng(formsMap.Latitudes[sizeOfList-1], formsMap.Longitudes[sizeOfList-1]);
                markerOptions.SetPosition(latLng);
                markerOptions.SetTitle(pinName);
                marker = NativeMap.AddMarker(markerOptions);
            }
            if(mapType==3)
            {
                // Mode 3 reads only the first entry, placing a circle and a default titled marker
                // at the same center.
                pinLatitude = formsMap.Latitudes[0];
                pinLongitude = formsMap.Longitudes[0];
                circleRange = formsMap.Ranges[0];
                LatLng latLng = new LatLng(pinLatitude, pinLongitude);
                CircleOptions circleOptions = new CircleOptions();
                circleOptions.InvokeCenter(latLng);
                circleOptions.InvokeRadius(circleRange);
                circleOptions.InvokeFillColor(0x66FF0000);
                circleOptions.InvokeStrokeColor(0x66FF0000);
                circleOptions.InvokeStrokeWidth(0);
                mapCircle = NativeMap.AddCircle(circleOptions);

                MarkerOptions markerOptions = new MarkerOptions();
                markerOptions.SetPosition(latLng);
                pinName = String.Copy(formsMap.PinNames[0]);
                markerOptions.SetTitle(pinName);
                marker = NativeMap.AddMarker(markerOptions);
                marker.ShowInfoWindow();

            }
        }
        /// <summary>
        /// Tapping a marker opens its title bubble.
        /// </summary>
        void OnPinClicked(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            e.Marker.ShowInfoWindow();
        }
    }
}
