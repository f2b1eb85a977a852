using System;

namespace zenneTo.Models
{
    // SQLite table: alerts raised on this phone (AlertMainType "Movie": Text1 is a video file)
    public class AlertLog
    {
        public string AlertUser { get; set; }
        public string AlertMainType { get; set; }
        public string AlertDetailType { get; set; }
        public string Text1 { get; set; }
        public DateTime Time { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
