namespace zenneTo.Models
{
    public class Alert
    {
        public string AlertMainType { get; set; }
        public string PlaceName { get; set; }
        public string AlertDetailType { get; set; }
        public int AlertTimeLimit { get; set; }
        public int AlertBatteryLimit { get; set; }
        public string RandomId { get; set; }
        public string AlertUser { get; set; }
        public string UserName { get; set; }
    }
}
