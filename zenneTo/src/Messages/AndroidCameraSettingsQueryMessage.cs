namespace zenneTo.Messages
{
    public class AndroidCameraSettingsQueryMessage { }
}
