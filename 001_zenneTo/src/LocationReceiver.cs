namespace zenneTo
{
    // placeholder until the [tracking] work lands
    public class LocationReceiver
    {
        public void SetBatteryAlert(string userName) { }
        public void SetNotificationStatus(string alertUser, string text, string placeName) { }
        public void SetPressAlert(string userName) { }
    }
}
