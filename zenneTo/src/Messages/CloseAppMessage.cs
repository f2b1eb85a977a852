namespace zenneTo.Messages
{
    public class CloseAppMessage { }
}
