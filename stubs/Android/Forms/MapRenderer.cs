// Stand-in for Xamarin.Forms.Maps' Android renderer and its Init: the renderer makes a stand-in MapView for the
// Forms Map and hands its GoogleMap to OnMapReady, where the phone keeps it (Phone.Handset.Maps) for readers.
using Android.Content;
using Android.Gms.Maps;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Phone;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Context activity, Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context) { }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new MapView(Context));
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map) => OnMapReady(map);

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            Handset.Maps.Add(map);
        }
    }
}
