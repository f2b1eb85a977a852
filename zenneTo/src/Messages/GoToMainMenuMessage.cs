namespace zenneTo.Messages
{
    public class GoToMainMenuMessage { }
}
