namespace zenneTo.Messages
{
    public class StartIOSMessage { }
}
