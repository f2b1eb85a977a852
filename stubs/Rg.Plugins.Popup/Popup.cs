// Stands in for Rg.Plugins.Popup: PopupPage, PopupNavigation (a popup stack callers can read), Popup.Init.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// This does nothing, whereas the library's Init sets up its platform popup support.
    /// </summary>
    public static class Popup { public static void Init(object context, object bundle) { } }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : Xamarin.Forms.ContentPage { }
}

namespace Rg.Plugins.Popup.Extensions
{
    // the namespace zenneTo imports; it calls no extension from it
    public static class PopupExtensions { }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();
        readonly List<PopupPage> stack = new List<PopupPage>();
        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        /// <summary>
        /// This only records the page and raises its Appearing; nothing is drawn and animate is
        /// ignored.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            Console.WriteLine("[phone] popup shown: " + page.GetType().Name);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0) return Task.FromException(new IndexOutOfRangeException("No Page in PopupStack"));
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            Console.WriteLine("[phone] popup closed: " + page.GetType().Name);
            page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}
