namespace zenneTo.Messages
{
    public class VideoFetchTimerMessage { }
}
