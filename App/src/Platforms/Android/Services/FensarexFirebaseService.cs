/*
 * Handles Firebase Cloud Messaging callbacks. A new registration token is broadcast as a
 * NewTokenEvent over the weak-reference messenger. A message with a notification payload is shown
 * as a local notification that reopens MainActivity when tapped. Messages without that payload
 * produce nothing.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using App.Messaging;
using App.Resources.Android;
using CommunityToolkit.Mvvm.Messaging;
using Firebase.Messaging;
using RemoteMessage = Firebase.Messaging.RemoteMessage;
using Resource = App.Resource;

namespace App.Platforms.Android.Services;

[Service(Exported = false, Name = "App.Platforms.Android.Services.FensarexFirebaseService")]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
public class FensarexFirebaseService : FirebaseMessagingService
{
    public override void OnNewToken(string token)
    {
        WeakReferenceMessenger.Default.Send(new NewTokenEvent(token));
    }

    public override void OnMessageReceived(RemoteMessage remoteMessage)
    {
        var notification = remoteMessage.GetNotification();
        if (notification == null)
        {
            return;
        }

        SendNotification(notification.Body, remoteMessage.Data);
    }

    void SendNotification(string messageBody, IDictionary<string, string> data)
    {
        var intent = new Intent(this, typeof(MainActivity));
        // ClearTop brings an existing MainActivity to the front by closing activities above it,
        // rather than stacking a new copy.
        intent.AddFlags(ActivityFlags.ClearTop);

        PendingIntent pendingIntent;
        // From Android 12 (API 31) a pending intent must declare its mutability, so Immutable is
        // added there. OneShot allows the intent to be sent only once.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
        {
            pendingIntent = PendingIntent.GetActivity(this, 0, intent,
                PendingIntentFlags.Immutable | PendingIntentFlags.OneShot);
        }
        else
        {
            pendingIntent = PendingIntent.GetActivity(this, 0, intent,
                PendingIntentFlags.OneShot);
        }

        // Posts to the channel that MainActivity creates on Android 8.0 and later. The body
        // appears both as the collapsed text and as expandable big text.
        var notificationBuilder = new NotificationCompat.Builder(this, Resources.GetString(AppResources.ChannelId))
            .SetContentTitle(Resources.GetString(AppResources.AppName))
            .SetSmallIcon(Resource.Drawable.ic_fensarex)
            .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_fensarex))
            .SetStyle(new NotificationCompat.BigTextStyle()
                .BigText(messageBody))
            .SetContentText(messageBody)
            .SetAutoCancel(true)
            .SetContentIntent(pendingIntent);

        var notificationManager = NotificationManager.FromContext(this);
        // The fixed id 0 makes each new notification replace the previous one instead of adding
        // another.
        notificationManager?.Notify(0, notificationBuilder.Build());
    }
}
