namespace zenneTo.Messages
{
    public class SystemShutdownMessage { }
}
