using Xamarin.Forms;

namespace zenneTo.Models
{
    public class Place
    {
        public string PlaceName { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Range { get; set; }
        public string RandomId { get; set; }
        public bool EnterAlert { get; set; }
        public bool LeaveAlert { get; set; }
        public string BackColor { get; set; }
        public ImageSource Image { get; set; }
        public string PlaceAddress { get; set; }
        public string PlaceDetails { get; set; }
    }
}
