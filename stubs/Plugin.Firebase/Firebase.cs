// Stand-in for Plugin.Firebase (Core, CloudMessaging) and Firebase.Messaging (not served here): the device's
// FCM token, made once and kept in the device's data, and the messaging service the system starts.
using Android.App;
using AndroidHost;

namespace Plugin.Firebase.Core.Platforms.Android
{
    public static class CrossFirebase
    {
        internal static bool Initialized;

        /// <summary>
        /// Only sets a flag and ignores the activity in this stub. The real plugin initializes the
        /// Firebase app there.
        /// </summary>
        public static void Initialize(Activity activity) => Initialized = true;
    }
}

namespace Plugin.Firebase.CloudMessaging
{
    public class FirebaseCloudMessaging
    {
        public Task CheckIfValidAsync() => AndroidDevice.Later(() =>
            Core.Platforms.Android.CrossFirebase.Initialized ? true : throw new InvalidOperationException("Firebase is not initialized"));

        public Task<string> GetTokenAsync() => AndroidDevice.Later(() =>
        {
            var token = AndroidDevice.Load<string?>("fcm-token.json", null);
            if (token != null) return token;
            if (!AndroidDevice.Online) throw new IOException("SERVICE_NOT_AVAILABLE");
            token = $"{Guid.NewGuid():N}:APA91b{Guid.NewGuid():N}{Guid.NewGuid():N}";
            AndroidDevice.Save("fcm-token.json", token);
            return token;
        });
    }

    public static class CrossFirebaseCloudMessaging
    {
        public static FirebaseCloudMessaging Current { get; } = new();
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage(string? body, IDictionary<string, string> data)
    {
        public IDictionary<string, string> Data { get; } = data;

        public Notification? GetNotification() => body == null ? null : new Notification(body);

        public class Notification(string body)
        {
            public string Body { get; } = body;
        }
    }
}
