namespace zenneTo.Messages
{
    // key "MainPage"
    public class MainPageMessage
    {
        public bool AtMainPage { get; set; }
    }
}
