/*
 * Hosts the Android side of a Xamarin.Forms app. It turns Forms messages into native work
 * (permission checks, foreground-service control, notifications, billing and timers) and posts the
 * results back as messages. MainActivity starts Forms in OnCreate, then on its first OnStart asks
 * for location and battery exemptions, subscribes to the messages and creates the notification
 * channel. The fields foregroundStarted, atMainPage and startServiceIntent are shared between
 * those handlers, OnBackPressed and the service messages. The receivers restart the foreground
 * service and relay screen and shutdown events, and SQLiteDb supplies the database connection
 * registered through the assembly Dependency attribute.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Text;
using Android.Support.V4.App;
using Android.Media;
using Android.Text;
using Android.Net;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Platform;
using Xamarin.Forms.Platform.Android;
using zenneTo.Messages;
using zenneTo.DependencyServices;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Plugin.LocalNotifications;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Application = Android.App.Application;
using Exception = System.Exception;
using Trace = System.Diagnostics.Trace;
using Rg.Plugins.Popup;
[assembly: Dependency(typeof(zenneTo.Droid.SQLiteDb))]

namespace zenneTo.Droid
{
    /// <summary>
    /// SingleTask keeps one instance of this activity in its task. The orientation and screen-size
    /// flags stop rotation from recreating it, so OnCreate does not run again and the flags below
    /// keep their values.
    /// </summary>
    [Activity(Name = "jaltelio.zenneTo2.MainActivity", Label = "zenneTo", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : FormsAppCompatActivity
    {
        private Exception ex2;

        /// <summary>
        /// Set from MainPage messages and read by OnBackPressed; when true, Back is swallowed.
        /// </summary>
        Boolean atMainPage;
        /// <summary>
        /// Guards the PrepareForegroundMessage handler so the foreground service is started at most
        /// once per activity instance.
        /// </summary>
        Boolean foregroundStarted;
        /// <summary>
        /// Kept so the ForeGroundStoppedMessage handler can pass the same intent to StopService.
        /// </summary>
        Intent startServiceIntent;
        Intent stopServiceIntent;

        /// <summary>
        /// Makes the one-time work in OnStart run once per instance; OnCreate resets it to false.
        /// </summary>
        private Boolean allStarted;

        public const string ACTION_START_SERVICE = "zenneTo.action.START_SERVICE";
        public const string ACTION_STOP_SERVICE = "zenneTo.action.STOP_SERVICE";

        /// <summary>
        /// Shared by CreateNotificationChannel and SendNotification; on API 26 and later,
        /// notifications built with this id need the channel to exist.
        /// </summary>
        private static readonly string CHANNEL_ID = "location_notification";
        internal static readonly string COUNT_KEY = "count";

        int videoSize;

        protected override void OnCreate(Bundle bundle)
        {
            // Popup and Forms must be initialised before LoadApplication constructs App and its
            // pages.
            base.OnCreate(bundle);
            Rg.Plugins.Popup.Popup.Init(this, bundle);
            global::Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);

            int Dwidth = Resources.DisplayMetrics.WidthPixels;
            int Dheight = Resources.DisplayMetrics.HeightPixels;
            float scalefactor = Resources.DisplayMetrics.Density;
            // Converts pixels to density-independent units for App, and does it before App is
            // constructed. Example: 1080 px wide at density 2.75 gives (1080 - 0.5) / 2.75 ≈
            // 392.5.
            App.ScreenWidth = ((Dwidth - 0.5f) / scalefactor);
            App.ScreenHeight = ((Dheight - 0.5f) / scalefactor);

            LoadApplication(new App());
            Xamarin.Essentials.Platform.Init(this, bundle);

            foregroundStarted = false;
            atMainPage = true;
            allStarted = false;

            // Lets plugins that need the current activity, such as billing and permissions, find
            // this one.
            CrossCurrentActivity.Current.Activity = this;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Every RequestPermissions call in this class uses request code 1, and the results are
            // passed to the Permissions plugin here.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // OnStart runs on every return to the foreground, so without this the subscriptions
            // below would be registered again and the channel recreated.
            if (allStarted)
            {
                return;
            }

            if (CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
            {
                // The request is asynchronous, so OnStart carries on without waiting for the
                // user's answer.
                RequestPermissions(new string[] { Android.Manifest.Permission.AccessCoarseLocation }, 1);
            }

            PowerManager pm = (PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService);
            // The exemption check uses a fixed package name, while the settings request below
            // builds its URI from the runtime package name.
            bool isWhiteListing = pm.IsIgnoringBatteryOptimizations("jaltelio.zenneTo2");
            string packageName = Android.App.Application.Context.PackageName;

            if (!isWhiteListing)
            {
                Intent intent = new Intent();
                // NewTask is needed because the activity is started from the application context,
                // not from this activity.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
                intent.SetData(Android.Net.Uri.Parse("package:" + packageName));
                Android.App.Application.Context.StartActivity(intent);
            }

            WireUpLongRunningTask();
            CreateNotificationChannel();

            allStarted = true;
        }


        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public static void SetAlarmForBackgroundServices(Context context)
        {
            var alarmIntent = new Intent(context.ApplicationContext, typeof(AlarmReceiver));

            // NoCreate returns null when a matching broadcast PendingIntent already exists. The
            // alarm is therefore scheduled only on the first call, and later calls do nothing.
            var pending = PendingIntent.GetBroadcast(context.ApplicationContext, 0, alarmIntent, PendingIntentFlags.NoCreate);

            if (pending == null)
            {
                var pendingIntent = PendingIntent.GetBroadcast(context.ApplicationContext, 0, alarmIntent, 0);
                var alarmManager = (AlarmManager)context.GetSystemService(AlarmService);
                // ElapsedRealtimeWakeup fires by time since boot and wakes the device. The first
                // broadcast goes to AlarmReceiver now, then every 60000 ms (one minute).
                alarmManager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime(), 60000, pendingIntent);
            }
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // The channel is created with Max importance. Android keeps a channel's settings once
            // created, so changes here may not reach installs that already have the channel.
            var name = "zenneto_channel";
            var description = "Location notifications";
            var channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.Max)
            {
                Description = description
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        void WireUpLongRunningTask()
        {
            // Each handler is keyed by this activity as subscriber and by the message string;
            // senders must use exactly these strings or the handler will not run.
            MessagingCenter.Subscribe<PrepareForegroundMessage>(this, "PrepareForegroundMessage", (message) =>
            {
                if (!foregroundStarted)
                {
                    startServiceIntent = new Intent(this, typeof(ForegroundService));
                    startServiceIntent.SetAction(ACTION_START_SERVICE);
                    // From API 26 a background start needs StartForegroundService, and the service
                    // must then call StartForeground itself.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        StartForegroundService(startServiceIntent);
                    }
                    else
                    {
                        StartService(startServiceIntent);
                    }
                    foregroundStarted = true;
                }
            });

            MessagingCenter.Subscribe<StopLongRunningTaskMessage>(this, "StopLongRunningTaskMessage", (message) =>
            {
            });

            // Billing runs on the main thread and only for the four product ids listed; any other
            // SubType is ignored with no reply.
            MessagingCenter.Subscribe<SubscriptionMessage>(this, "SubscriptionMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (message.SubType == "zenneto_sub" || message.SubType == "zenneto_sub2" || message.SubType == "zenneto_sub2021" || message.SubType == "zenneto_gold")
                    {
                        Subscribe(message.SubType, message.Sender);
                    }
                });
            });


            MessagingCenter.Subscribe<AndroidSettingsQueryMessage>(this, "AndroidSettingsQueryMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // ResponseSent decides whether CheckSettings posts a status reply or only
                    // requests permissions.
                    CheckSettings(message.ResponseSent);
                });
            });

            MessagingCenter.Subscribe<AndroidCameraSettingsQueryMessage>(this, "AndroidCameraSettingsQueryMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CameraSettings();
                });
            });

            MessagingCenter.Subscribe<AndroidStorageSettingsQueryMessage>(this, "AndroidStorageSettingsQueryMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    StorageSettings();
                });
            });

            MessagingCenter.Subscribe<MainPageMessage>(this, "MainPage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // This decides whether OnBackPressed swallows the Back key.
                    if (message.AtMainPage)
                    {
                        atMainPage = true;
                    }
                    else
                    {
                        atMainPage = false;
                    }
                });
            });

            MessagingCenter.Subscribe<CloseAppMessage>(this, "CloseAppMessage", (message) =>
            {
                // Sends the user to the home screen first, then waits one second on the calling
                // thread before FinishAffinity closes this activity and the ones below it in the
                // task.
                Intent startMain = new Intent(Intent.ActionMain);
                startMain.AddCategory(Intent.CategoryHome);
                startMain.SetFlags(ActivityFlags.NewTask);
                StartActivity(startMain);
                SystemClock.Sleep(1000);
                FinishAffinity();
            });

            MessagingCenter.Subscribe<NotificationMessage>(this, "NotificationMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SendNotification(message.Message, message.AlertType);
                });
            });

            MessagingCenter.Subscribe<ForeGroundStoppedMessage>(this, "ForeGroundStoppedMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Stops the service with the intent saved when PrepareForegroundMessage
                    // started it.
                    StopService(startServiceIntent);
                });
            });

            MessagingCenter.Subscribe<SubscriptionCheckMessage>(this, "SubscriptionCheckMessage", (message) =>
            {
                SubCheck();
            });

            MessagingCenter.Subscribe<DirectoryCheckMessage>(this, "DirectoryCheckMessage", (message) =>
            {
                // Replies with the public Movies folder path only when the request names Android;
                // any other value gets no reply.
                if (message.System == "Android")
                {
                    var directory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMovies).AbsolutePath;
                    MessagingCenter.Send(new DirectoryResponseMessage { Directory = directory }, "DirectoryResponseMessage");
                }
            });

            MessagingCenter.Subscribe<CameraTimerMessage>(this, "CameraTimerMessage", (message) =>
            {
                VideoTimer();
            });

            MessagingCenter.Subscribe<VideoFetchTimerStartMessage>(this, "VideoFetchTimerStartMessage", (message) =>
            {
                VideoFetchTimer();
            });

            MessagingCenter.Subscribe<StartupTimerStartMessage>(this, "StartupTimerStartMessage", (message) =>
            {
                StartupTimer();
            });
        }

        void SendNotification(String message1, int alert_type)
        {
            Notification notification;
            // Alert type 1 gets red bold HTML text, the alert icon and maximum priority; any other
            // value gets plain text and the normal icon.
            if (alert_type == 1)
            {
                // The legacy HTML mode turns the span and strong tags into styled text.
                ISpanned message = HtmlCompat.FromHtml("<span style=color:red><strong>" + message1 + "</strong>",HtmlCompat.FromHtmlModeLegacy);
                
                notification = new NotificationCompat.Builder(this, CHANNEL_ID)
                .SetContentTitle("ZenneTo Alert!!")
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.ic_alert)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Ringtone))
                .SetPriority(((int)NotificationPriority.Max))
                .SetAutoCancel(true)
                .Build();
            }
            else
            {
                notification = new NotificationCompat.Builder(this, CHANNEL_ID)
                .SetContentTitle("ZenneTo Notification")
                .SetContentText(message1)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Ringtone))
                .SetAutoCancel(true)
                .SetSmallIcon(Resource.Drawable.ic_notification)
                .Build();
            }

            var notificationManager = GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;
            // Every notification uses id 1, so a new one replaces the one still showing rather
            // than stacking.
            notificationManager.Notify(1, notification);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Purchase flows report back through activity results, so they must reach the billing
            // plugin for PurchaseAsync to finish.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }


        public void CheckSettings(Boolean response)
        {
            Boolean gpsStatus = false;

            if (CheckSelfPermission(Android.Manifest.Permission.ForegroundService) != Permission.Granted)
            {
                // Requested at every call when not granted; the outcome does not change the reply
                // below.
                RequestPermissions(new string[] { Android.Manifest.Permission.ForegroundService }, 1);
            }

            if (CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
            {
                // The value is read before any permission dialog is answered, so a grant made now
                // only shows up in a later call.
                gpsStatus = true;
            }
            else
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.AccessCoarseLocation }, 1);
            }

            string packageName = "jaltelio.zenneTo2";
            PowerManager powerManager = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
            bool ignoringBatteryOptimizations = powerManager.IsIgnoringBatteryOptimizations(packageName);
    
            // When response is false the method only triggers permission requests and sends
            // nothing.
            if (response)
            {
                if (!ignoringBatteryOptimizations)
                {
                    // The error message carries no fields. The status message is sent only when
                    // the app is exempt from battery optimisation, and then BatteryStatus and
                    // ForegroundStatus are fixed to true.
                    MessagingCenter.Send<AndroidSettingsErrorMessage>(new AndroidSettingsErrorMessage(), "AndroidSettingsErrorMessage");
                }
                else
                {
                    MessagingCenter.Send<AndroidSettingsStatusMessage>(new AndroidSettingsStatusMessage { GPSStatus = gpsStatus, BatteryStatus = true, ForegroundStatus = true }, "AndroidSettingsStatusMessage");
                }
            }
        }

        private void StorageSettings()
        {
            Boolean externalstorageStatus = false;

            if (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                externalstorageStatus = true;
            }
            else
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.WriteExternalStorage }, 1);
            }

            // Reports the state at call time; a permission granted in the dialog is not reflected
            // until the next query.
            MessagingCenter.Send<AndroidStorageSettingsStatusMessage>(new AndroidStorageSettingsStatusMessage { ExternalstorageStatus = externalstorageStatus }, "AndroidStorageSettingsStatusMessage");
        }


        private void CameraSettings()
        {
            Boolean cameraStatus = false;
            Boolean audioStatus = false;

            // Camera and microphone are checked and requested one at a time, and both flags go out
            // in a single status message.
            if (CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Granted)
            {
                cameraStatus = true;
            }
            else
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, 1);
            }

            if (CheckSelfPermission(Android.Manifest.Permission.RecordAudio) == Permission.Granted)
            {
                audioStatus = true;
            }
            else
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.RecordAudio }, 1);
            }

            MessagingCenter.Send<AndroidCameraSettingsStatusMessage>(new AndroidCameraSettingsStatusMessage { CameraStatus = cameraStatus, AudioStatus = audioStatus }, "AndroidCameraSettingsStatusMessage");
        }

        public override void OnBackPressed()
        {
            // Back does nothing on the main page; on other pages the default back navigation runs.
            if (atMainPage)
            {
                return;
            }
            else
            {
                base.OnBackPressed();
            }
        }

        public async void SubCheck()
        {
            bool connectionError = false;

            // Ends as "Active" when any of the four product ids is among the subscription
            // purchases, "Ended" when none is, and "Error" when connecting or querying fails.
            string subStatus = "";

            var billing = CrossInAppBilling.Current;

            try
            {
                if (!await billing.ConnectAsync(ItemType.Subscription).ConfigureAwait(true))
                {
                    connectionError = true;
                }
                else
                {
                    var purchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.Abstractions.ItemType.Subscription).ConfigureAwait(true);

                    // Example: purchases that hold only an unrelated product id filter to zero
                    // matches, which gives "Ended".
                    if ((purchases.Where(x => x.ProductId == "zenneto_sub" || x.ProductId == "zenneto_sub2" || x.ProductId == "zenneto_sub2021" || x.ProductId == "zenneto_gold" )).Count() == 0)
                    {
                        subStatus = "Ended";
                    }
                    else
                    {
                        subStatus = "Active";
                    }
                }
            }
            catch (Exception ex)
            {
                ex2 = ex;

                connectionError = true;
            }
            finally
            {
                // Disconnects only when the connection worked and the query threw nothing; after a
                // failure the billing connection is not closed here.
                if (connectionError == false)
                {
                    await billing.DisconnectAsync().ConfigureAwait(true);
                }
            }

            if (connectionError == true)
            {
                subStatus = "Error";
            }

            // The reply goes out on every path, so a caller waiting for
            // SubscriptionCheckResponseMessage always gets one.
            MessagingCenter.Send<SubscriptionCheckResponseMessage>(new SubscriptionCheckResponseMessage
            {
                Response = subStatus
            }, "SubscriptionCheckResponseMessage");
        }


        /// <summary>
        /// Connects, reports "No connection" if that fails, and reports "Purchase done" with fixed
        /// ProductId and token if a matching subscription already exists. Otherwise it starts a
        /// purchase and replies with the result or "Error". The sender is echoed in each reply so
        /// the caller can match it.
        /// </summary>
        public async void Subscribe(String subtype, String sender)
        {
            string productId = subtype;
            var billing = CrossInAppBilling.Current;

            Boolean connected = false;

            try
            {
                connected = await billing.ConnectAsync(ItemType.InAppPurchase);
            }
            catch (Exception ex)
            {
                ex2 = ex;
                connected = false;
            }

            if (!connected)
            {
                MessagingCenter.Send<SubscriptionResponseMessage>(new SubscriptionResponseMessage
                {
                    Response = "No connection",
                    Sender = sender

                }, "SubscriptionResponseMessage");

                return;
            }

            // Waits three seconds after connecting before the purchase query.
            await Task.Delay(3000);

            Boolean doDelete = false;

            try
            {
                var purchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.Abstractions.ItemType.Subscription);

                // A match ends the method through the early return below, so the purchase block
                // and its finally disconnect are not reached.
                if ((purchases.Where(x => x.ProductId == "zenneto_sub" || x.ProductId == "zenneto_sub2" || x.ProductId == "zenneto_sub2021" || x.ProductId == "zenneto_gold")).Count() != 0)
                {
                    doDelete = true;
                    MessagingCenter.Send<SubscriptionResponseMessage>(new SubscriptionResponseMessage
                    {
                        Response = "Purchase done",
                        ProductId = "zenneto_sub",
                        PurchaseToken = "Abcsd12",
                        Sender = sender

                    }, "SubscriptionResponseMessage");
                }
            }
            catch (Exception ex)
            {
                // An error during the query is stored but does not stop the purchase attempt.
                ex2 = ex;
            }

            if (doDelete == true)
            {
                return;
            }

            try
            {
                var result = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.Subscription, productId).ConfigureAwait(true);

                // A null result triggers one more purchase attempt; if that also returns null, no
                // reply message is sent.
                if (result == null)
                {
                    result = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.Subscription, productId).ConfigureAwait(true);
                }
                if (result != null)
                {
                    MessagingCenter.Send<SubscriptionResponseMessage>(new SubscriptionResponseMessage
                    {
                        Response = "Purchase done",
                        ProductId = result.ProductId,
                        PurchaseToken = result.PurchaseToken,
                        Sender = sender

                    }, "SubscriptionResponseMessage");
                }

            }
            catch (Exception ex)
            {
                SubscriptionResponseMessage fail = new SubscriptionResponseMessage();

                fail.Response = "Error";
                // The failure reply has no ProductId, and its token is a single space.
                fail.PurchaseToken = " ";
                fail.Sender = sender;

                ex2 = ex;
                MessagingCenter.Send<SubscriptionResponseMessage>(fail, "SubscriptionResponseMessage");

            }
            finally
            {
                // Runs on both success and failure of the purchase attempt.
                await CrossInAppBilling.Current.DisconnectAsync().ConfigureAwait(true);
            }

        }

        async void VideoTimer()
        {
            // Posts one CameraCounterMessage a second after each CameraTimerMessage, so the
            // receiver must ask again to keep counting.
            await Task.Delay(1000);
            MessagingCenter.Send(new CameraCounterMessage { }, "CameraCounterMessage");
        }

        async void VideoFetchTimer()
        {
            // Messages go out at 10, 20, 40 and 70 seconds after the start, since the gaps are 10,
            // 10, 20 and 30 seconds.
            await Task.Delay(10000);
            MessagingCenter.Send(new VideoFetchTimerMessage { }, "VideoFetchTimerMessage");
            await Task.Delay(10000);
            MessagingCenter.Send(new VideoFetchTimerMessage { }, "VideoFetchTimerMessage");
            await Task.Delay(20000);
            MessagingCenter.Send(new VideoFetchTimerMessage { }, "VideoFetchTimerMessage");
            await Task.Delay(30000);
            MessagingCenter.Send(new VideoFetchTimerMessage { }, "VideoFetchTimerMessage");
        }

        async void StartupTimer()
        {
            // Three ticks with zeroed coordinates, at 0, 5 and 10 seconds, marked "Android" as
            // their source.
            MessagingCenter.Send(new TickedMessage { Message = "Android", Latitude = 0, Longitude = 0, Altitude = 0, Speed = 0 }, "TickedMessage");
            await Task.Delay(5000);
            MessagingCenter.Send(new TickedMessage { Message = "Android", Latitude = 0, Longitude = 0, Altitude = 0, Speed = 0 }, "TickedMessage");
            await Task.Delay(5000);
            MessagingCenter.Send(new TickedMessage { Message = "Android", Latitude = 0, Longitude = 0, Altitude = 0, Speed = 0 }, "TickedMessage");

        }
    }

    /// <summary>
    /// Starts ForegroundService with the same action string MainActivity uses, using the foreground
    /// start on API 26 and later.
    /// </summary>
    [BroadcastReceiver]
    class RestartReceiver : BroadcastReceiver
    {
        public const string ACTION_START_SERVICE = "zenneTo.action.START_SERVICE";

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                Intent startServiceIntent = new Intent(context, typeof(ForegroundService));
                startServiceIntent.SetAction(ACTION_START_SERVICE);
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    context.StartForegroundService(startServiceIntent);
                }
                else
                {
                    context.StartService(startServiceIntent);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Creating an instance registers the receiver at once; nothing in the class unregisters it.
    /// </summary>
    public class ScreenListener
    {
        private Context mContext;
        private ScreenBroadcastReceiver mScreenReceiver;
        /// <summary>
        /// Static, so every new instance sets the count back to 0 for all instances.
        /// </summary>
        private static int totalCtr;

        public ScreenListener(Context context)
        {
            mContext = context;
            mScreenReceiver = new ScreenBroadcastReceiver();
            totalCtr = 0;
            RegisterListener();
        }

        /** registerListener */

        private void RegisterListener()
        {
            IntentFilter filter = new IntentFilter();
            filter.AddAction(Intent.ActionScreenOn);
            filter.AddAction(Intent.ActionScreenOff);
            // Screen on and off broadcasts reach only receivers registered at runtime, which is
            // why this uses RegisterReceiver and not a manifest entry.
            mContext.RegisterReceiver(mScreenReceiver, filter);
        }

        private class ScreenBroadcastReceiver : BroadcastReceiver
        {
            private String action = null;

            /// <summary>
            /// Screen-on posts a DisplayOnMessage with "On" and screen-off one with "Off"; other
            /// actions post nothing.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                action = intent.Action;
                if (Intent.ActionScreenOn == action)
                {
                    MessagingCenter.Send<DisplayOnMessage>(new DisplayOnMessage { DisplayStatus = "On" }, "DisplayOnMessage");
                }
                if (Intent.ActionScreenOff == action)
                {
                    MessagingCenter.Send<DisplayOnMessage>(new DisplayOnMessage { DisplayStatus = "Off" }, "DisplayOnMessage");
                }
            }
        }
    }

    /// <summary>
    /// Not exported, and filtered to the system shutdown and reboot actions, so only those
    /// broadcasts reach it.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    [IntentFilter(new[] { Intent.ActionShutdown, Intent.ActionReboot })]
    public class ShutdownReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            String action = intent.Action;
            if (Intent.ActionReboot == action || Intent.ActionShutdown == action)
            {
                MessagingCenter.Send<SystemShutdownMessage>(new SystemShutdownMessage(), "SystemShutdownMessage");
            }
        }
    }

    /// <summary>
    /// Resolved through the assembly Dependency attribute at the top of the file as the platform
    /// ISQLiteDb.
    /// </summary>
    public class SQLiteDb : ISQLiteDb
    {
        public SQLite.SQLiteAsyncConnection GetConnection()
        {
            // The database file sits in the app's personal folder. The second argument to
            // SQLiteAsyncConnection asks sqlite-net to store DateTime values as ticks, and each
            // call returns a new connection object.
            var databasePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "s234.db5");
            return new SQLite.SQLiteAsyncConnection(databasePath, true);
        }
    }

}
