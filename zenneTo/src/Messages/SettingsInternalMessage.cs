namespace zenneTo.Messages
{
    public class SettingsInternalMessage
    {
        public string Status { get; set; }
    }
}
