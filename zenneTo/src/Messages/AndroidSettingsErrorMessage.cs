namespace zenneTo.Messages
{
    public class AndroidSettingsErrorMessage { }
}
