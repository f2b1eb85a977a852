namespace zenneTo.Messages
{
    public class StartupTimerStartMessage { }
}
