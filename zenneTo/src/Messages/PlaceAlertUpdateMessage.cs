namespace zenneTo.Messages
{
    // key "PlaceAlertMessage"
    public class PlaceAlertUpdateMessage
    {
        public string Name { get; set; }
    }
}
