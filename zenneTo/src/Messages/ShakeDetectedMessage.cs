namespace zenneTo.Messages
{
    // key "ShakeDetected"
    public class ShakeDetectedMessage
    {
        public string Status { get; set; }
    }
}
