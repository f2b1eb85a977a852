namespace zenneTo.Messages
{
    public class DisplayOnMessage
    {
        public string DisplayStatus { get; set; }
    }
}
