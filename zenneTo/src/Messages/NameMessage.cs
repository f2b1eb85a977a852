namespace zenneTo.Messages
{
    public class NameMessage
    {
        public string Name { get; set; }
        public string Info { get; set; }
    }
}
