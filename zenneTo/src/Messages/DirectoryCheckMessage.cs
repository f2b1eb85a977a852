namespace zenneTo.Messages
{
    public class DirectoryCheckMessage
    {
        public string System { get; set; }
    }
}
