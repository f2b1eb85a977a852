namespace zenneTo.Messages
{
    public class LocationMessage
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Range { get; set; }
        public string Name { get; set; }
    }
}
