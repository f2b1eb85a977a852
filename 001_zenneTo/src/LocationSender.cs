using Xamarin.Essentials;

namespace zenneTo
{
    // placeholder until the [tracking] work lands
    public class LocationSender
    {
        public Location GetMyLocation()
        {
            return new Location();
        }
    }
}
