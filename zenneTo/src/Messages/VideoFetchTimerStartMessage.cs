namespace zenneTo.Messages
{
    public class VideoFetchTimerStartMessage { }
}
