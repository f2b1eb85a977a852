using System;

namespace zenneTo.Models
{
    // a group member's latest state
    public class UserInfo
    {
        public string UserName { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public string MySymbol { get; set; }
        public int Battery { get; set; }
        public bool BatteryAlertActive { get; set; }
        public DateTime LastSeen { get; set; }
        public bool PressAlert { get; set; }
        public string AlertType { get; set; }
        public bool Moving { get; set; }
        public bool MovingStatus { get; set; }
        public DateTime MovingChangeTime { get; set; }
        public bool InUse { get; set; }
        public bool InUseStatus { get; set; }
        public DateTime InUseChangeTime { get; set; }
        public string Address { get; set; }
        public string MoveStatus { get; set; }
        public bool gpsProblem { get; set; }
        public bool LastSeenAlertShown { get; set; }
        public string LastAlertType { get; set; }
        public DateTime AlertTime { get; set; }
        public string LastNotificationType { get; set; }
        public string GPSText { get; set; }
        public string BatteryText { get; set; }
    }
}
