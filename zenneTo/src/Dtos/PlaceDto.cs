/*
 * A plain data record for a named place: its address, the group credentials, a user name, the
 * centre coordinates and an integer Range, plus an id and two reserved strings.
 */
namespace zenneTo.Dtos
{
    public class PlaceDto
    {
        public string PlaceName { get; set; }
        public string PlaceAddress { get; set; }
        public string GroupPassword { get; set; }
        public string GroupCode { get; set; }
        public string UserName { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Range { get; set; }
        public string RandomId { get; set; }
        public string Reserved1 { get; set; }
        public string Reserved2 { get; set; }
    }
}
