namespace zenneTo.Messages
{
    public class CameraCounterMessage { }
}
