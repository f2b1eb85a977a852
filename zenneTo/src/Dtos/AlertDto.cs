/*
 * A plain data record for an alert: the group code and password, two user names, a place name, a
 * main type and a detail type, battery and time limits, and an id with two reserved strings.
 */
namespace zenneTo.Dtos
{
    public class AlertDto
    {
        public string GroupCode { get; set; }
        public string GroupPassword { get; set; }
        public string UserName { get; set; }
        public string AlertUser { get; set; }
        public string RandomId { get; set; }
        public string Reserved1 { get; set; }
        public string Reserved2 { get; set; }
        public int AlertBatteryLimit { get; set; }
        public string PlaceName { get; set; }
        public string AlertMainType { get; set; }
        public int AlertTimeLimit { get; set; }
        public string AlertDetailType { get; set; }
    }
}
