namespace zenneTo.Messages
{
    public class CameraTimerMessage { }
}
