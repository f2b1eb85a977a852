namespace zenneTo.Messages
{
    public class InternalStatusMessage
    {
        public string Status { get; set; }
    }
}
