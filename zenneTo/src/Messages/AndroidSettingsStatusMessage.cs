namespace zenneTo.Messages
{
    public class AndroidSettingsStatusMessage
    {
        public bool GPSStatus { get; set; }
        public bool BatteryStatus { get; set; }
        public bool ForegroundStatus { get; set; }
    }
}
