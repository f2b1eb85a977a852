namespace zenneTo.Messages
{
    public class AndroidStorageSettingsQueryMessage { }
}
