/*
 * Forwards every broadcast it receives as a ShakeDetectedMessage with status "Android" on
 * MessagingCenter under "ShakeDetected", so Forms subscribers to shake detection also run for this
 * broadcast.
 */
using Android.App;
using Android.Content;
using Android.OS;
using zenneTo.Messages;
using Xamarin.Forms;
using Android.Graphics;
using Android.Media;
using Android.Support.V4.App;

namespace zenneTo.Droid
{
    [BroadcastReceiver]
    internal class AlertPressed : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var _ShakeDetectedMessage = new ShakeDetectedMessage
            {
                Status = "Android"
            };
            MessagingCenter.Send(_ShakeDetectedMessage, "ShakeDetected");
        }
    }
}
