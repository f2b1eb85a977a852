namespace zenneTo.Messages
{
    public class SubscriptionCheckMessage { }
}
