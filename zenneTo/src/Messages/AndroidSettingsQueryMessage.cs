namespace zenneTo.Messages
{
    public class AndroidSettingsQueryMessage
    {
        public bool ResponseSent { get; set; }
    }
}
