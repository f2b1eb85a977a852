namespace zenneTo.Messages
{
    public class VideoFetchStartMessage
    {
        public string UserName { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
