namespace zenneTo.Messages
{
    public class StartTickServiceMessage { }
}
