// Stands in for Octane.Xamarin.Forms.VideoPlayer: a view that takes a source and plays nothing.
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public enum FillMode { ResizeAspectFill }

    public class VideoSource
    {
        public static implicit operator VideoSource(string source) => new VideoSource();
    }

    public class VideoPlayer : View
    {
        public bool AutoPlay { get; set; }
        public FillMode FillMode { get; set; }
        public VideoSource Source { get; set; }
    }
}
