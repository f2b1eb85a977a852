// Stand-in for the phone itself (Android's half): its main thread (a queue run by one thread under a single-threaded
// SynchronizationContext), the app's processes (activities, services, receivers, pending intents), system
// broadcasts, permissions and what the phone shows. Used by stubs/Start and tests only; the Forms half is in Forms/.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Phone
{
    public static partial class Handset
    {
        /// <summary>Where everything the phone shows is printed, each line prefixed "[phone] ".</summary>
        public static Action<string> Log = Console.WriteLine;
        public static string DataDir { get; private set; }
        /// <summary>Every notification shown, as "title: text".</summary>
        public static List<string> Notifications { get; private set; } = new List<string>();
        /// <summary>Exceptions nothing caught on the main thread (on a phone: the app's crash).</summary>
        public static List<Exception> Errors { get; private set; } = new List<Exception>();
        public static Activity CurrentActivity { get; internal set; }
        public static bool Finished { get; private set; }
        public static event Action AppFinished;

        static MainLoop main;
        static readonly HashSet<string> revoked = new HashSet<string>();
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();
        internal static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<PendingIntent> PendingIntents = new List<PendingIntent>();
        internal static readonly HashSet<string> Channels = new HashSet<string>();
        internal static AlarmManager Alarms;
        internal static PowerManager Power;
        internal static NotificationManager Notifier;
        internal static Notification Pressable;
        static int startId;
        static bool installed;

        static partial void OnBoot();

        /// <summary>A fresh phone: HOME = dataDir (so MyDocuments, where the app keeps its SQLite file, is dataDir/Documents),
        /// a new application context and main thread, nothing running, no position fix, a full battery.</summary>
        public static void Boot(string dataDir)
        {
            main?.Stop();
            Alarms?.CancelAll();
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", DataDir);
            Notifications = new List<string>();
            Errors = new List<Exception>();
            revoked.Clear(); Receivers.Clear(); Services.Clear(); Activities.Clear(); PendingIntents.Clear(); Channels.Clear();
            CurrentActivity = null; Pressable = null; Finished = false; AppFinished = null;
            Plugin.InAppBilling.InAppBillingImplementation.Purchases.Clear();
            Xamarin.Essentials.Accelerometer.Reset();
            Xamarin.Essentials.Geolocation.Location = null; Xamarin.Essentials.Battery.ChargeLevel = 1.0;
            Xamarin.Essentials.Launcher.Opened.Clear();
            Alarms = new AlarmManager(); Power = new PowerManager(); Notifier = new NotificationManager();
            Application.Context = new Application();
            main = new MainLoop();
            Print("boot " + DataDir);
            OnBoot();
        }

        internal static void Print(string text) => Log("[phone] " + text);

        public static void Post(Action action) => main.Post(_ => action(), null);

        public static Task Run(Action action) => Run(() => { action(); return true; });

        public static Task<T> Run<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        public static Task Run(Func<Task> func)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () => { try { await func(); done.SetResult(true); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        /// <summary>Evaluates cond on the main thread until it is true (a throwing cond counts as false).</summary>
        public static bool WaitFor(Func<bool> cond, int timeoutMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                bool ok;
                try
                {
                    if (Thread.CurrentThread == main.Thread) ok = cond();
                    else { var t = Run(cond); ok = t.Wait(Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds)) && t.Result; }
                }
                catch (Exception) { ok = false; }
                if (ok) return true;
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
        }

        public static void Revoke(string permission) => revoked.Add(permission);
        internal static bool IsGranted(string permission) => !revoked.Contains(permission);

        public static void ScreenOn() => SystemBroadcast(Intent.ActionScreenOn);
        public static void ScreenOff() => SystemBroadcast(Intent.ActionScreenOff);
        public static void Shutdown() => SystemBroadcast(Intent.ActionShutdown);
        public static void BootCompleted() => SystemBroadcast(Intent.ActionBootCompleted);

        /// <summary>The user shakes the phone hard: the sensor detects a shake six times in a row.</summary>
        public static Task Shake() => Run(() => { for (var i = 0; i < 6; i++) Xamarin.Essentials.Accelerometer.Shake(); });

        /// <summary>The user removes the app from the recent tasks: its activities end, each running service gets OnTaskRemoved.</summary>
        public static void SwipeAway() => Post(() =>
        {
            Print("app removed from recent tasks");
            var root = Activities.Count > 0 ? new Intent(Application.Context, Activities[0].GetType()) : null;
            foreach (var a in Activities.ToList()) a.Close();
            foreach (var s in Services.Values.ToList()) s.OnTaskRemoved(root);
        });

        static void SystemBroadcast(string action)
        {
            Print("system: " + action);
            Broadcast(new Intent(action));
        }

        /// <summary>The user presses the back button.</summary>
        public static Task PressBack() => Run(() => (CurrentActivity ?? throw new InvalidOperationException("no activity is shown")).OnBackPressed());

        /// <summary>The user presses an action button of the last notification shown that has one (the foreground service's).</summary>
        public static void PressNotificationAction(int index = 0)
        {
            var action = Pressable.Actions[index];
            Print("notification action pressed: " + action.Title);
            action.Intent.Send();
        }

        internal static void Show(Notification n)
        {
            if (!Channels.Contains(n.ChannelId))
            {
                Print("notification dropped, no channel " + n.ChannelId + ": " + n.Title);
                return;
            }
            Notifications.Add(n.Title + ": " + n.Text);
            Print("notification: " + n.Title + ": " + n.Text);
            if (n.Actions.Count > 0) Pressable = n;
        }

        internal static void StartActivity(Intent intent)
        {
            var type = intent.Component;
            if (type == null)
            {
                Print("open " + intent.Action + (intent.Data != null ? " " + intent.Data : ""));
                return;
            }
            Post(() =>
            {
                var running = Activities.FirstOrDefault(a => a.GetType() == type);
                if (running != null && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == Android.Content.PM.LaunchMode.SingleTask)
                {
                    Print("activity to front: " + type.Name);
                    CurrentActivity = running;
                    return;
                }
                var activity = (Activity)Activator.CreateInstance(type, true);
                Activities.Add(activity);
                CurrentActivity = activity;
                Print("activity started: " + type.Name);
                activity.Create();
            });
        }

        internal static void StartService(Intent intent) => Post(() =>
        {
            if (!Services.TryGetValue(intent.Component, out var service))
            {
                service = (Service)Activator.CreateInstance(intent.Component, true);
                Services[intent.Component] = service;
                Print("service started: " + intent.Component.Name);
                service.OnCreate();
            }
            else Print("service already running: " + intent.Component.Name);
            service.OnStartCommand(intent, 0, ++startId);
        });

        internal static void StopService(Intent intent) => Post(() =>
        {
            if (Services.Remove(intent.Component, out var service))
            {
                Print("service stopped: " + intent.Component.Name);
                service.OnDestroy();
            }
        });

        /// <summary>FinishAffinity: the app's activities end and the app is finished.</summary>
        internal static void FinishApp() => Post(() =>
        {
            foreach (var a in Activities.ToList()) a.Close();
            Finished = true;
            Print("app finished");
            AppFinished?.Invoke();
        });

        /// <summary>Delivers a broadcast on the main thread: an explicit intent to a new receiver of its class; an
        /// implicit one to the registered receivers and to those the app declares with [IntentFilter] for its action.</summary>
        internal static void Broadcast(Intent intent)
        {
            var context = Application.Context;
            if (intent.Component != null)
            {
                Post(() => ((BroadcastReceiver)Activator.CreateInstance(intent.Component, true)).OnReceive(context, intent));
                return;
            }
            var targets = Receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var type in AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
                targets.Add((BroadcastReceiver)Activator.CreateInstance(type, true));
            foreach (var receiver in targets)
                Post(() => receiver.OnReceive(context, intent));
        }

        /// <summary>The types of the installed app: every assembly beside the program that is built on this stand-in.</summary>
        internal static IEnumerable<Type> AppTypes()
        {
            if (!installed)
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch (Exception) { }
            installed = true;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "Mono.Android")))
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types) yield return t;
            }
        }

        sealed class MainLoop : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
            volatile bool stopped;
            public readonly Thread Thread;

            public MainLoop()
            {
                Thread = new Thread(Loop) { IsBackground = true, Name = "phone main thread" };
                Thread.Start();
            }

            void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in queue.GetConsumingEnumerable())
                {
                    if (stopped) return;
                    try { callback(state); }
                    catch (Exception e) { Errors.Add(e); Print("unhandled on main thread: " + e); }
                }
            }

            public void Stop() { stopped = true; queue.CompleteAdding(); }

            public override void Post(SendOrPostCallback d, object state)
            {
                try { queue.Add((d, state)); } catch (InvalidOperationException) { } // a phone switched off takes no more work
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread) d(state);
                else Run(() => d(state)).Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
