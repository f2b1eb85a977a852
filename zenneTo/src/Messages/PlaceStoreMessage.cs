namespace zenneTo.Messages
{
    public class PlaceStoreMessage
    {
        public string Name { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public int Range { get; set; }
        public string Address { get; set; }
    }
}
