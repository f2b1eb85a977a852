namespace zenneTo.Messages
{
    public class DirectoryResponseMessage
    {
        public string Directory { get; set; }
    }
}
