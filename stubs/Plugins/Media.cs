// Stands in for Xam.Plugin.Media (Plugin.Media): the phone's camera app recording a video. The "recording" is a small
// MP4-shaped file this stand-in writes (an ftyp box, then a free box saying when and how long), at once, under the app's
// own Movies folder ($HOME/files/Movies) in the options' Directory with the options' Name.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class MediaImplementation
    {
        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "files", "Movies", options.Directory ?? "");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, options.Name ?? "VID_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".mp4");
            var note = Encoding.ASCII.GetBytes("recorded " + DateTime.UtcNow.ToString("o") + ", " + options.DesiredLength.TotalSeconds + " s");
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(new byte[] { 0, 0, 0, 24 }); file.Write(Encoding.ASCII.GetBytes("ftypisom")); file.Write(new byte[] { 0, 0, 2, 0 });
                file.Write(Encoding.ASCII.GetBytes("isommp41"));
                var size = 8 + note.Length;
                file.Write(new[] { (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size }); file.Write(Encoding.ASCII.GetBytes("free")); file.Write(note);
            }
            Console.WriteLine("[phone] camera recorded video: " + path);
            return Task.FromResult(new MediaFile(path));
        }
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}

namespace Plugin.Media.Abstractions
{
    public class StoreVideoOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public TimeSpan DesiredLength { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
    }
}
