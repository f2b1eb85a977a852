namespace zenneTo.Messages
{
    public class ForeGroundStoppedMessage { }
}
