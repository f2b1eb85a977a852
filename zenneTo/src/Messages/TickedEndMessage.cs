namespace zenneTo.Messages
{
    public class TickedEndMessage { }
}
