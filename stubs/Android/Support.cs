// Stand-in for the Android support library parts the app calls (Xamarin.Android.Support.Compat / Core.Utils):
// HtmlCompat.FromHtml (the text with its tags taken out) and NotificationCompat.Builder.
using System.Net;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Text;
using Java.Lang;

namespace Android.Support.V4.Text
{
    public static class HtmlCompat
    {
        public const int FromHtmlModeLegacy = 0;

        /// <summary>
        /// Unlike Android's styled Spanned, this returns plain text: tags are removed and entities
        /// decoded, so tags such as br give no line break.
        /// </summary>
        public static ISpanned FromHtml(string source, int flags) => new Spanned(WebUtility.HtmlDecode(Regex.Replace(source, "<[^>]*>", "")));

        class Spanned : ISpanned
        {
            readonly string text;
            public Spanned(string text) { this.text = text; }
            public override string ToString() => text;
        }
    }
}

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetContentText(ICharSequence text) { n.Text = text.ToString(); return this; }
            /// <summary>
            /// These setters ignore their arguments; only the title, text and channel reach the
            /// notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetSound(Net.Uri sound) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Notification Build() => n;
        }
    }
}
