namespace zenneTo.Messages
{
    public class PlaceSavedMessage
    {
        public string Status { get; set; }
    }
}
