namespace zenneTo.Messages
{
    public class SubscriptionMessage
    {
        public string Sender { get; set; }
        public string SubType { get; set; }
    }
}
