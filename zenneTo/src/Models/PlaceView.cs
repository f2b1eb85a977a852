namespace zenneTo.Models
{
    // a list row
    public class PlaceView
    {
        public string Description { get; set; }
        public bool IsSelected { get; set; }
        public bool SwitchVisible { get; set; }
    }
}
