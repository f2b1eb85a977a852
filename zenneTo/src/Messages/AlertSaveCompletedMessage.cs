namespace zenneTo.Messages
{
    public class AlertSaveCompletedMessage { }
}
