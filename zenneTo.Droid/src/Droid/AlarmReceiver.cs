/*
 * Turns each alarm broadcast into a TickedMessage published on the Xamarin.Forms MessagingCenter
 * under the key "TickedMessage", so shared Forms code can react to alarm ticks.
 */
using Android.App;
using Android.Content;
using Android.OS;
using zenneTo.Messages;
using Xamarin.Forms;

namespace zenneTo.Droid
{
    /// <summary>
    /// Receiver for the alarm
    /// </summary>
    [BroadcastReceiver]
    class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (Xamarin.Forms.MessagingCenter.Instance == null)
                return;
            // Coordinates and speed are fixed at zero; only the "Android" tag marks where the tick
            // came from.
            TickedMessage _TickedMessage = new TickedMessage()
            {
                Message = "Android",
                Latitude = 0.0,
                Longitude = 0.0,
                Altitude = 0.0,
                Speed = 0.0
            };
            MessagingCenter.Send<TickedMessage>(_TickedMessage, "TickedMessage");
        }

    }
}
