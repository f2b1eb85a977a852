/*
 * Xamarin.Forms page that loads its compiled XAML layout, then lets callers hand a path to its
 * vplayer element.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace zenneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPlayer : ContentPage
    {
        public VideoPlayer()
        {
            // Builds the XAML-declared elements, so vplayer exists only after this runs and
            // SetParameters must follow construction.
            InitializeComponent();
        }

        public void SetParameters(string path)
        {
            vplayer.Source = path;
        }
    }
}
