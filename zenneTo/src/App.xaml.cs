/*
 * Builds the root navigation page and, on start, broadcasts a platform-specific message through
 * MessagingCenter: a foreground-preparation message on Android, a start message everywhere else.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zenneTo.Messages;
using Xamarin.Essentials;

namespace zenneTo
{
    public partial class App : Application
    {
        public static double ScreenHeight;
        public static double ScreenWidth;
        public static string MapName;
        DevicePlatform myPlatform;
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage( new TrackerMainPage());
            

            // Read once here so OnStart, which runs after construction, can branch on it.
            myPlatform = DeviceInfo.Platform;
        }

        ~App()
        {
        }

        protected override void OnStart()
        {
            // Handle when your app starts

            if (myPlatform == DevicePlatform.Android)
            {
                PrepareForegroundMessage message = new PrepareForegroundMessage();

                // The Android message is queued to the main thread, so its subscribers run there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<PrepareForegroundMessage>(message, "PrepareForegroundMessage");                
                });
            }
            else
            {
                // Any non-Android platform takes this branch and sends on the calling thread.
                MessagingCenter.Send<StartIOSMessage>(new StartIOSMessage(), "StartIOSMessage");
            }
        }
    }
}
