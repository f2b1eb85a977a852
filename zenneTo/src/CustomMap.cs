/*
 * A Map subclass that carries what a map page draws: pin data, a circle and a route, with
 * MapShowType choosing which one is drawn.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace zenneTo
{
    // MapShowType: 0 pins, 1 movable circles, 2 route, 3 one circle and pin
    public class CustomMap : Map
    {
        /// <summary>
        /// PinNames, Latitudes, Longitudes, Symbols and Ranges are separate lists, and nothing here
        /// keeps their lengths equal.
        /// </summary>
        public List<string> PinNames { get; set; }
        public List<double> Latitudes { get; set; }
        public List<double> Longitudes { get; set; }
        public List<string> Symbols { get; set; }
        public List<int> Ranges { get; set; }
        public int MapShowType { get; set; }
        public List<CustomPin> CustomPins { get; set; }
        public CustomCircle Circle { get; set; }
        public List<Position> RouteCoordinates { get; set; }
    }
}
