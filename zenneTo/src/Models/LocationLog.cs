using System;

namespace zenneTo.Models
{
    // SQLite table: positions read for the group
    public class LocationLog
    {
        public string UserName { get; set; }
        public DateTime LocalTime { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
