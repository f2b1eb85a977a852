// Stands in for Xamarin.Forms.Maps: a Map view that keeps its pins, Pin, Position, MapSpan,
// Distance, and a Geocoder that writes "latitude, longitude" back for a position.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street }
    public enum PinType { Place }

    public readonly struct Position
    {
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public readonly struct Distance
    {
        /// <summary>
        /// The length is dropped and every Distance is the same, unlike in Xamarin.Forms.Maps.
        /// </summary>
        public static Distance FromMeters(double meters) => default;
    }

    public class MapSpan
    {
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan();
    }

    public class Pin : Element
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public object MarkerId { get; set; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool IsShowingUser { get; set; }
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        /// <summary>
        /// Does nothing here; the real map moves its view to the region.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) { }
    }

    public class Geocoder
    {
        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position) =>
            Task.FromResult<IEnumerable<string>>(new[] { string.Format(CultureInfo.InvariantCulture, "{0}, {1}", position.Latitude, position.Longitude) });
    }
}
