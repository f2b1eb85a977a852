// Stands in for Octane.Xamarin.Forms.VideoPlayer: a view holding its source; it plays nothing.
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public enum FillMode { ResizeAspect, ResizeAspectFill, Resize }

    public class VideoSource
    {
        public string Uri { get; set; }
        public static implicit operator VideoSource(string source) => new VideoSource { Uri = source };
    }

    public class VideoPlayer : View
    {
        public bool AutoPlay { get; set; }
        public FillMode FillMode { get; set; }
        public VideoSource Source { get; set; }
    }
}
