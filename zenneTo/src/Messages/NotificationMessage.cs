namespace zenneTo.Messages
{
    public class NotificationMessage
    {
        public string Message { get; set; }
        public int AlertType { get; set; }
    }
}
