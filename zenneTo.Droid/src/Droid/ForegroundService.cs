/*
 * Runs an Android foreground service that keeps an ongoing notification up, watches the
 * accelerometer and passes what it sees to other code through Xamarin.Forms MessagingCenter. Shake
 * events are counted inside a short time window, and a ShakeDetected message goes out only while
 * displayOn is true. The DisplayOnMessage subscription keeps displayOn current. Readings that
 * change beyond a small threshold send an in-use message, at most once every 20 seconds. The
 * static wake lock is shared by all instances and only exists after SetAlarmForBackgroundServices
 * runs, which a StartTickServiceMessage triggers; tick messages then acquire and release it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Support.V4.Text;
using Xamarin.Forms;
using zenneTo.Messages;
using Xamarin.Essentials;
using Android.Runtime;
using zenneTo.Droid;
using Android.Graphics;

namespace zenneTo.Droid
{
	[Service(Name = "jaltelio.zenneTo2.ForegroundService", Enabled = true, Exported = true)]

	public class ForegroundService : Service
	{
		DateTime shakeStarted;
		DateTime testStarted;
		int shakeCounter;
		int totalShakes;
		ScreenListener mScreenListener;

		static PowerManager myPowerManager;
		static PowerManager.WakeLock myWakeLock;
		double accelerationX;
		double accelerationY;
		double accelerationZ;
		DateTime lastInUseSent;

		static Context myContext;
		static PendingIntent myPendingIntent;
		bool displayOn;
		static AlarmManager myAlarmManager;
		bool accelerationInitialized;

		public override void OnCreate()
		{
			base.OnCreate();
			accelerationInitialized = false;
			// Clears the static lock that an earlier call may have created, so the wake lock
			// handlers do nothing until StartTickServiceMessage sets up a new one.
			myWakeLock = null;

			// The channel and StartForeground need API 26 or later; on older versions the service
			// runs without a notification or a ScreenListener.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				NotificationChannel channel = new NotificationChannel("Startti", "Channel", NotificationImportance.Default) { Description = "Foreground Service Channel" };

				var intentNotifClicked = new Intent(ApplicationContext, typeof(AlertPressed));

				//============= Color html text ============
				var htmlString = "<span style=color:red><strong>====== CLICK THIS TO SEND ALERT ======</strong>";
				// Legacy mode parses the span and strong tags into styled text, so the action
				// label shows in bold red.
				ISpanned spanned = HtmlCompat.FromHtml(htmlString, HtmlCompat.FromHtmlModeLegacy);

				//============== LargeIcon ================
				// https://github.com/xamarin/Essentials/issues/317

				var field = typeof(Resource.Drawable).GetField("alert_button");
				// Reads the drawable id through reflection from the static field named
				// alert_button; GetValue takes null because the field is static.
				int resourceId = (int)field.GetValue(null);
				Bitmap bitmap = BitmapFactory.DecodeResource(Resources, resourceId);

				var notificationManager = (NotificationManager)GetSystemService(NotificationService);
				// Tapping the action sends a broadcast to AlertPressed rather than opening an
				// activity; UpdateCurrent reuses any matching PendingIntent and updates its
				// extras.
				var notificationBuilder = new Notification.Builder(this, "Startti")
					 .SetVisibility(NotificationVisibility.Public)
					 .SetContentTitle("ZenneTo")
					 .SetContentText("Tap arrow on right to open send alert")
					 .SetSmallIcon(Resource.Drawable.placeholder1_4x4)
					 .SetPriority((int)NotificationPriority.Max)
					 .AddAction(1, spanned, PendingIntent.GetBroadcast(ApplicationContext, 0, intentNotifClicked, PendingIntentFlags.UpdateCurrent))
					 .SetLargeIcon(bitmap)
					 .SetOngoing(true);

				notificationManager.CreateNotificationChannel(channel);

				var notification = notificationBuilder.Build();

				totalShakes = 0;

				// Id 10000 ties the notification to this service; StopForeground(true) in
				// EndServices takes it down again.
				StartForeground(10000, notification);

				mScreenListener = new ScreenListener(this);
			}

			OrderMessages();

			try
			{
				// Xamarin.Essentials						https://docs.microsoft.com/en-us/xamarin/essentials/accelerometer?tabs=android
				if (!Accelerometer.IsMonitoring)
				{
					// Start is skipped if the sensor is already running, but the handlers below
					// are still attached either way.
					Accelerometer.Start(SensorSpeed.Game);
				}
				Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;
				Accelerometer.ShakeDetected += Accelerometer_OnShaked;
			} catch(Xamarin.Essentials.FeatureNotSupportedException)
			{
			}

			shakeCounter = 0;
			// Setting this a day back puts the first shake outside any window, so that shake opens
			// a new one.
			shakeStarted = DateTime.Now.AddDays(-1);
			// Holds off the first in-use message until 20 seconds after creation.
			lastInUseSent = DateTime.Now;
			displayOn = true;
		}

		public void NotifClicked()
		{
			return;
		}

		public void EndServices()
		{
			Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;
			Accelerometer.ShakeDetected -= Accelerometer_OnShaked;
			Accelerometer.Stop();

			// Passing true also removes the ongoing notification.
			StopForeground(true);
			ReleaseWakeLock();
			myAlarmManager.Cancel(myPendingIntent);
			MessagingCenter.Send(new ForeGroundStoppedMessage(), "ForeGroundStoppedMessage");
		}

		// A service ended without EndServices leaves no handler behind for the next one
		public override void OnDestroy()
		{
			Accelerometer.ReadingChanged -= Accelerometer_ReadingChanged;
			Accelerometer.ShakeDetected -= Accelerometer_OnShaked;
			MessagingCenter.Unsubscribe<DisplayOnMessage>(this, "DisplayOnMessage");
			MessagingCenter.Unsubscribe<TickedMessage>(this, "TickedMessage");
			MessagingCenter.Unsubscribe<TickedEndMessage>(this, "TickedEndMessage");
			MessagingCenter.Unsubscribe<SystemShutdownMessage>(this, "SystemShutdownMessage");
			MessagingCenter.Unsubscribe<StartTickServiceMessage>(this, "StartTickServiceMessage");
			base.OnDestroy();
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			// If the system kills the service, it restarts it and delivers the last intent again.
			return StartCommandResult.RedeliverIntent;
		}

		public override Android.OS.IBinder OnBind(Intent intent)
		{
			return null;
		}

		public static void SetAlarmForBackgroundServices(Android.Content.Context context)
		{
			myContext = context;
			Intent myIntent = new Intent(context.ApplicationContext, typeof(AlarmReceiver));
			myPowerManager = (PowerManager)context.GetSystemService(Context.PowerService);
			// A partial lock keeps the CPU running while the screen may still turn off; it is only
			// created here and not acquired.
			myWakeLock = myPowerManager.NewWakeLock(WakeLockFlags.Partial, "LocationManagerService");

			// EndServices cancels the alarm with this same PendingIntent, request code 0 to
			// AlarmReceiver.
			myPendingIntent = PendingIntent.GetBroadcast(context.ApplicationContext, 0, myIntent, 0);
			myAlarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
			// Fires at once and then every 60,000 ms of elapsed time, waking the device for each
			// broadcast.
			myAlarmManager.SetRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime(), 60 * 1000, myPendingIntent);
		}

		public override void OnTaskRemoved(Intent intent)
		{
			// Runs when the app's task is removed and asks RestartReceiver to bring the service
			// back.
			Intent restartServiceIntent = new Intent(this, typeof(RestartReceiver));
			SendBroadcast(restartServiceIntent);
		}

		private PendingIntent BuildIntentToShowMainActivity()
		{
			var notificationIntent = new Intent(this, typeof(MainActivity));
			notificationIntent.SetAction("zenneTo.action.MAIN_ACTIVITY");
			// SingleTop with ReorderToFront brings an existing MainActivity forward instead of
			// stacking a new one.
			notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ReorderToFront);
			notificationIntent.PutExtra("has_service_been_started", true);

			var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent,PendingIntentFlags.UpdateCurrent);
			return pendingIntent;
		}

		void Accelerometer_OnShaked(object sender, EventArgs e)
		{
			ShakeDetectedMessage message;

			totalShakes++;

			// The window is fixed from the first shake and does not slide. Example: shakes at 0,
			// 200, 400, 600, 800 and 1000 ms make the counter reach 6, so one message is sent and
			// the count goes back to 0. A shake at 1500 ms then starts a new window with the
			// counter at 1.
			var shakeWindowEnd = shakeStarted.AddMilliseconds(1400);

			if (DateTime.Now > shakeWindowEnd)
			{
				shakeCounter = 1;
				shakeStarted = DateTime.Now;
				return;
			}
			else
			{
				shakeCounter++;
				if (shakeCounter > 5)
				{
					if (displayOn)
					{
						message = new ShakeDetectedMessage();
						message.Status = "Android";
						MessagingCenter.Send(message, "ShakeDetected");
					}
					// After a reset to 0, shakes still inside the same window need six more to
					// trigger again.
					shakeCounter = 0;
				}
			}
		}

		void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
		{
			InUseDetectedMessage message;
			AccelerometerData acceleData = e.Reading;
			DateTime inUseResendTime;
			// Applied to each axis separately against the absolute change. Example: X going from
			// 0.01 to 0.07 gives a delta of 0.06, which counts as movement.
			double DEVIATION = 0.050;

			if (accelerationInitialized)
			{
				double deltaX = accelerationX - acceleData.Acceleration.X;
				if (deltaX < 0)
				{ 
					deltaX = 0 - deltaX;
				}

				double deltaY = accelerationY - acceleData.Acceleration.Y;
				if (deltaY < 0)
				{
					deltaY = 0 - deltaY;
				}

				double deltaZ = accelerationZ - acceleData.Acceleration.Z;
				if (deltaZ < 0)
				{
					deltaZ = 0 - deltaZ;
				}

				if (deltaX > DEVIATION || deltaY > DEVIATION || deltaZ > DEVIATION )
				{
					inUseResendTime = lastInUseSent.AddSeconds(20);
					if (DateTime.Now > inUseResendTime)
					{
						message = new InUseDetectedMessage();
						message.InUseDetected = true;
						lastInUseSent = DateTime.Now;
						message.InUseStartTime = lastInUseSent; 
						MessagingCenter.Send(message, "InUseDetectedMessage");
					}
				}
			}
			// The first reading only sets the baseline, so each comparison is between consecutive
			// readings, not against a resting position.
			accelerationInitialized = true;
			accelerationX = acceleData.Acceleration.X;
			accelerationY = acceleData.Acceleration.Y;
			accelerationZ = acceleData.Acceleration.Z;
		}

		// Order the subscribed messages from ForEGround service
		private void OrderMessages()
		{
			MessagingCenter.Subscribe<DisplayOnMessage>(this, "DisplayOnMessage", (message) =>
			{
				// Only the exact strings On and Off change state; any other status leaves
				// displayOn as it was.
				if (message.DisplayStatus == "On")
				{
					displayOn = true;
					ActivateWakeLock();
				}
				if (message.DisplayStatus == "Off")
				{
					displayOn = false;
				}
			});
			MessagingCenter.Subscribe<TickedMessage>(this, "TickedMessage", (message) =>
			{
				ActivateWakeLock();
			});
			MessagingCenter.Subscribe<TickedEndMessage>(this, "TickedEndMessage", (message) =>
			{
				ReleaseWakeLock();
			});
			MessagingCenter.Subscribe<SystemShutdownMessage>(this, "SystemShutdownMessage", (message) =>
			{
				// EndServices releases the lock again, but the IsHeld check makes that second
				// release do nothing.
				ReleaseWakeLock();
				EndServices();
			});
			MessagingCenter.Subscribe<StartTickServiceMessage>(this, "StartTickServiceMessage", (message) =>
			{
				SetAlarmForBackgroundServices(this);
			});
		}

		private void ActivateWakeLock()
		{
			// Held once: each tick end releases it, so a screen turned on does not hold it for good
			if (myWakeLock != null)
			{
				if (!myWakeLock.IsHeld)
				{
					myWakeLock.Acquire();
				}
			}
		}

		private void ReleaseWakeLock()
		{
			// The null check covers the time before SetAlarmForBackgroundServices has run; IsHeld
			// stops a release on a lock that is not held.
			if (myWakeLock != null)
			{
				if (myWakeLock.IsHeld)
				{
					myWakeLock.Release();
				}
			}
		}

	}
}
