namespace zenneTo.Messages
{
    // key "OKResultMessage"
    public class OkMessage
    {
        public string Type { get; set; }
        public int Status { get; set; }
    }
}
