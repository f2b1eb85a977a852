using Xamarin.Forms;

namespace zenneTo
{
    // placeholder until the [main] work lands
    public partial class TrackerMainPage : ContentPage
    {
        public TrackerMainPage()
        {
        }
    }
}
