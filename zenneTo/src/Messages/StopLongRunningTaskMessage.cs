namespace zenneTo.Messages
{
    public class StopLongRunningTaskMessage { }
}
