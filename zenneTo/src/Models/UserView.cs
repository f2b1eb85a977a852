using Xamarin.Forms;

namespace zenneTo.Models
{
    // a list row
    public class UserView
    {
        public string UserName { get; set; }
        public string GeneralInfo { get; set; }
        public string Address { get; set; }
        public bool MonitorUser { get; set; }
        public string BackColor { get; set; }
        public ImageSource Image { get; set; }
        public double Latitude { get; set; }
    }
}
