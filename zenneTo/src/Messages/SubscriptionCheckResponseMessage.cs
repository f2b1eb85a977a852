namespace zenneTo.Messages
{
    public class SubscriptionCheckResponseMessage
    {
        public string Response { get; set; }
    }
}
