/*
 * Carries the group credentials with one position report. ReadLocations matches reports to members
 * by UserName and treats Latitude and Longitude both 0 as having no position.
 */
using System;

namespace zenneTo.Dtos
{
    // a phone's report (POST SetLocation), and each member's latest report (GET GetLocations)
    public class LocationDto
    {
        public string GroupCode { get; set; }
        public string GroupPassword { get; set; }
        public string UserName { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public int Battery { get; set; }
        public bool Moving { get; set; }
        public bool InUse { get; set; }
        /// <summary>
        /// ReadLocations raises a press only when this is set and PressTime is later than the
        /// PressTime stored at the previous read.
        /// </summary>
        public bool PressAlert { get; set; }
        public string AlertType { get; set; }
        public bool GpsOk { get; set; }
        public DateTime Time { get; set; }
        public DateTime PressTime { get; set; }
    }
}
