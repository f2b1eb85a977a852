/*
 * Relaunches MainActivity after the device starts up, by receiving boot broadcasts and starting
 * the activity as a new task.
 */
using System;
using Android.Content;
using Android.OS;
using Android.App;
using Android.Support.V4.App;
using Android.Runtime;
using zenneTo.Messages;
using Xamarin.Forms;
using zenneTo.Droid;

[assembly: Dependency(typeof(BootReceiver))]
namespace zenneTo.Droid 
{
    [BroadcastReceiver(Enabled = true, Exported = false, DirectBootAware = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted, "android.intent.action.QUICKBOOT_POWERON", Intent.ActionLockedBootCompleted })]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string intentAction = intent.Action;
            // Locked boot completed passes the filter but is skipped here, so only a full or quick
            // boot starts the app.
            if (Intent.ActionBootCompleted == intentAction || "android.intent.action.QUICKBOOT_POWERON" == intentAction)
            {

                context = Android.App.Application.Context;
                Intent i = new Intent(context, typeof(MainActivity));
                // NewTask is required because the activity is started from a receiver rather than
                // from another activity.
                i.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(i);
            }
            
        }
    }
}
