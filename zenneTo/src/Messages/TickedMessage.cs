namespace zenneTo.Messages
{
    public class TickedMessage
    {
        public string Message { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Speed { get; set; }
    }
}
