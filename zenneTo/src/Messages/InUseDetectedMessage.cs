namespace zenneTo.Messages
{
    public class InUseDetectedMessage
    {
        public bool InUseDetected { get; set; }
        public System.DateTime InUseStartTime { get; set; }
    }
}
