// Stand-in for the AndroidX libraries the app calls: AppCompat's AlertDialog and Core's NotificationCompat.
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidHost;

namespace AndroidX.Core.View { }

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Style { }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string? text) => this;
        }

        public class Builder(Context context, string channelId)
        {
            private string? title, text;
            private PendingIntent? contentIntent;

            public Builder SetContentTitle(string? value) { title = value; return this; }
            public Builder SetContentText(string? value) { text = value; return this; }
            /// <summary>
            /// Icon, style and auto-cancel settings are dropped here, so the built notification
            /// carries only its channel, title, text and tap intent.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Bitmap? icon) => this;
            public Builder SetStyle(Style style) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { contentIntent = intent; return this; }

            public Notification Build() => new() { ChannelId = channelId, Title = title, Text = text, ContentIntent = contentIntent };
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AlertDialog
    {
        public class Builder(Context context, int themeResId)
        {
            private readonly Dictionary<string, EventHandler<DialogClickEventArgs>> buttons = new();
            private string? title, message;

            public Builder SetTitle(string? value) { title = value; return this; }
            public Builder SetMessage(string? value) { message = value; return this; }
            /// <summary>
            /// Cancelable is ignored in this stub.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[text] = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[text] = handler; return this; }

            public AlertDialog Show()
            {
                var dialog = new AlertDialog();
                AndroidDevice.Ask($"dialog '{title}': {message}", buttons.Keys.ToArray(), b => buttons[b](dialog, new DialogClickEventArgs()));
                return dialog;
            }
        }
    }
}
