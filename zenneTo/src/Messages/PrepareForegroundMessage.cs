namespace zenneTo.Messages
{
    public class PrepareForegroundMessage { }
}
