namespace zenneTo.Messages
{
    // key "DataBaseMessage"
    public class DataBaseReadyMessage
    {
        public string DatabaseStatus { get; set; }
    }
}
