// Stand-in for Xamarin.Forms' Android platform: a headless Forms platform. Forms.Init installs the platform services
// (main-thread dispatcher, timers, a ticker so animations finish), the activity loads and starts the app, pages get
// OnAppearing/OnDisappearing as navigation changes, DisplayAlert/DisplayActionSheet are printed and wait for an
// answer (Phone.Handset.Answer), and renderers named by [assembly: ExportRenderer] are created for a shown page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Phone;

namespace Xamarin.Forms
{
    public static class Forms
    {
        internal static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();
        internal static Context Context;

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HeadlessResources>();
            Renderers.Clear();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var a in asm.GetCustomAttributesData().Where(a => a.AttributeType == typeof(ExportRendererAttribute)))
                    Renderers[(Type)a.ConstructorArguments[0].Value] = (Type)a.ConstructorArguments[1].Value;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { }
    }

    class HeadlessResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class HeadlessTicker : Ticker
    {
        Timer _timer;
        protected override void EnableTimer() => _timer = new Timer(_ => Handset.Post(() => SendSignals(16)), null, 16, 16);
        protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Handset.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => Handset.Post(action);
        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            => size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, NamedSize.Title => 24, _ => 14 };
        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => await new HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// This stub throws. Xamarin.Forms on Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// This stub only writes a log line. On Android, Forms hands the URI to another app to
        /// open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Handset.Log("[phone] open " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Handset.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }
        public void QuitApplication() => Handset.Log("[phone] quit");
        /// <summary>
        /// Every view measures as 100 x 40 here, whatever the constraints. The Android platform
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.Current = application;
            Handset.App = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started || _application == null)
                return;
            _started = true;
            _application.SendStart();
            Handset.Post(Handset.ShowMainPage);
        }

        /// <summary>Forms takes the back press first (the shown page, then its navigation pops); unhandled, the activity ends.</summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Handset.HidePage();
        }
    }

    /// <summary>
    /// This stub carries only NewElement. The Xamarin.Forms class also has OldElement, so renderers
    /// that read it cannot be run against this stub unchanged.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement newElement) { NewElement = newElement; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View
    {
        protected ViewRenderer(Context context) { Context = context; }
        protected Context Context { get; }
        public TNativeView Control { get; private set; }
        protected void SetNativeControl(TNativeView control) => Control = control;

        public void SetElement(VisualElement element) => OnElementChanged(new ElementChangedEventArgs<TView>((TView)element));

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
    }
}

namespace Phone
{
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;

    /// <summary>A DisplayAlert or DisplayActionSheet waiting for its answer.</summary>
    public class Dialog
    {
        public string Title, Message;
        public List<string> Buttons = new List<string>();
        internal Action<string> Answer;
    }

    public static partial class Handset
    {
        static int _mainThreadId;
        static readonly List<Dialog> _dialogs = new List<Dialog>();
        static readonly HashSet<Element> _rendered = new HashSet<Element>();
        static Page _shownPage;

        public static Application App { get; internal set; }
        public static bool IsMainThread => System.Environment.CurrentManagedThreadId == _mainThreadId;
        public static List<global::Android.Gms.Maps.GoogleMap> Maps { get; } = new List<global::Android.Gms.Maps.GoogleMap>();
        public static IReadOnlyList<Rg.Plugins.Popup.Pages.PopupPage> Popups => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;

        /// <summary>The page the user sees (it got OnAppearing), below any popups.</summary>
        public static Page ShownPage => _shownPage;

        public static Page CurrentPage
        {
            get
            {
                var page = App?.MainPage;
                return page is NavigationPage nav ? nav.CurrentPage : page;
            }
        }

        public static Dialog PendingDialog { get { lock (_dialogs) return _dialogs.FirstOrDefault(); } }

        /// <summary>Answers the first waiting dialog with the text of one of its buttons.</summary>
        public static void Answer(string button)
        {
            Dialog dialog;
            lock (_dialogs) { dialog = _dialogs.FirstOrDefault() ?? throw new InvalidOperationException("no dialog is waiting"); _dialogs.RemoveAt(0); }
            Log("[phone] answered: " + button);
            Post(() => dialog.Answer(button));
        }

        static partial void OnBoot()
        {
            Post(() => _mainThreadId = System.Environment.CurrentManagedThreadId);
            var center = MessagingCenter.Instance;
            var subscriptions = center.GetType().GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(center);
            subscriptions.GetType().GetMethod("Clear").Invoke(subscriptions, null);
            lock (_dialogs) _dialogs.Clear();
            _rendered.Clear();
            Maps.Clear();
            _shownPage = null;
            App = null;
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(typeof(Handset), Page.AlertSignalName, (page, args) =>
                Show(new Dialog { Title = args.Title, Message = args.Message, Buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList(), Answer = b => args.SetResult(b == args.Accept) }));
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(typeof(Handset), Page.ActionSheetSignalName, (page, args) =>
                Show(new Dialog { Title = args.Title, Buttons = args.Buttons.Append(args.Destruction).Append(args.Cancel).Where(b => b != null).ToList(), Answer = args.SetResult }));
        }

        static void Show(Dialog dialog)
        {
            lock (_dialogs) _dialogs.Add(dialog);
            Log($"[phone] dialog: {dialog.Title}: {dialog.Message} [{string.Join(" | ", dialog.Buttons)}]");
        }

        /// <summary>Shows the app's main page and follows its navigation from then on.</summary>
        internal static void ShowMainPage()
        {
            if (App.MainPage is NavigationPage nav)
            {
                nav.Pushed += (s, e) => PageChanged();
                nav.Popped += (s, e) => { Left(e.Page); PageChanged(); };
                nav.PoppedToRoot += (s, e) => { foreach (var p in ((PoppedToRootEventArgs)e).PoppedPages) Left(p); PageChanged(); };
            }
            PageChanged();
        }

        static void PageChanged()
        {
            var page = CurrentPage;
            if (page == _shownPage)
                return;
            _shownPage?.SendDisappearing();
            _shownPage = page;
            Log("[phone] page shown: " + page.GetType().Name);
            page.IsPlatformEnabled = true; // else Page.DisplayAlert holds its dialog back
            page.SendAppearing();
            Render(page);
        }

        /// <summary>A page off the stack is no longer platform-enabled (its dialogs wait), and is rendered anew if pushed again.</summary>
        static void Left(Page page)
        {
            page.IsPlatformEnabled = false;
            _rendered.RemoveWhere(e => { for (var p = e; p != null; p = p.Parent) if (p == page) return true; return false; });
        }

        /// <summary>The activity is gone: no page is shown.</summary>
        internal static void HidePage()
        {
            _shownPage?.SendDisappearing();
            _shownPage = null;
        }

        /// <summary>An element of a page by its x:Name: the page's name scope, else the field its XAML made for it.</summary>
        public static T Named<T>(Element page, string name) where T : class
            => page.FindByName<T>(name) ?? page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page) as T;

        /// <summary>The first element of type T, the given one or below it, that match accepts.</summary>
        public static T Find<T>(Element element, Func<T, bool> match) where T : Element
            => element is T t && match(t) ? t : element.LogicalChildren.Select(c => Find(c, match)).FirstOrDefault(x => x != null);

        /// <summary>Creates the exported renderers for the elements of a shown page.</summary>
        public static void Render(Element element)
        {
            for (var type = element.GetType(); type != null; type = type.BaseType)
                if (Forms.Renderers.TryGetValue(type, out var rendererType) && _rendered.Add(element))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, Forms.Context);
                    renderer.SetElement((VisualElement)element);
                }
            foreach (var child in element.LogicalChildren.ToList())
                Render(child);
        }
    }
}
