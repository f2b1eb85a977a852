/*
 * A map Pin that also carries a symbol string and a name.
 */
using Xamarin.Forms.Maps;

namespace zenneTo
{
    public class CustomPin : Pin
    {
        public string MySymbol { get; set; }
        public string MyName { get; set; }
    }
}
