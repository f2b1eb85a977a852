namespace zenneTo.Messages
{
    public class AlertListMessage
    {
        public string Status { get; set; }
    }
}
