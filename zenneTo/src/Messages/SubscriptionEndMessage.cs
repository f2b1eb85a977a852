namespace zenneTo.Messages
{
    public class SubscriptionEndMessage { }
}
