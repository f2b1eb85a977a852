/*
 * Centre and radius of the one circle a CustomMap shows.
 */
using Xamarin.Forms.Maps;

namespace zenneTo
{
    public class CustomCircle
    {
        public Position Position { get; set; }
        public double Radius { get; set; }   // metres
    }
}
