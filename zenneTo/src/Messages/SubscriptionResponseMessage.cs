namespace zenneTo.Messages
{
    public class SubscriptionResponseMessage
    {
        public string Response { get; set; }
        public string Sender { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }
}
