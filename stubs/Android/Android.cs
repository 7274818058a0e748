// Stand-in for the Android platform (Mono.Android): the members the app calls, doing the device's work.
using System.Reflection;
using System.Xml.Linq;
using AndroidHost;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }
}

namespace Android.Provider { }

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }

    public enum LaunchMode { SingleTask = 2 }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>Reads the app's own values/strings.xml by the resource's name.</summary>
        public string GetString(int id)
        {
            // This stub finds the id among the generated String fields and reads the matching
            // entry from an embedded strings.xml. A missing name throws InvalidOperationException,
            // unlike Android, which throws Resources.NotFoundException.
            var name = typeof(_Microsoft.Android.Resource.Designer.ResourceConstant.String)
                .GetFields().FirstOrDefault(f => (int)f.GetValue(null)! == id)?.Name;
            using var stream = typeof(Resources).Assembly.GetManifestResourceStream("values.strings.xml")!;
            return XDocument.Load(stream).Root!.Elements("string").FirstOrDefault(e => (string?)e.Attribute("name") == name)?.Value
                ?? throw new InvalidOperationException($"Resources$NotFoundException: String resource ID #0x{id:x}");
        }
    }
}

namespace Android.Content
{
    public enum ActivityFlags { ClearTop = 0x4000000 }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public Res.Resources Resources { get; } = new();

        public virtual void StartActivity(Intent intent) => AndroidDevice.StartActivity(intent);

        /// <summary>
        /// Only the notification name gives a service here, as a new NotificationManager on each
        /// call; any other name gives null, unlike Android, which also returns its other system
        /// services.
        /// </summary>
        public object? GetSystemService(string name) => name == NotificationService ? new Android.App.NotificationManager() : null;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        private readonly List<string> categories = new();
        private string? type;
        private Intent? chosen;
        private string? title;

        public Intent() { }

        public Intent(string action, Net.Uri? uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context context, Type type) => Component = type;

        public string? Action { get; }
        public Net.Uri? Data { get; set; }
        public Type? Component { get; }
        /// <summary>
        /// Flags are dropped in this stub, unlike Android, which stores them on the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent SetType(string mimeType) { type = mimeType; return this; }

        public static Intent CreateChooser(Intent target, string title)
            => new("android.intent.action.CHOOSER") { chosen = target, title = title };

        public override string ToString()
            => chosen != null ? $"chooser '{title}' for {chosen}"
               : string.Join(" ", new[] { Action ?? Component?.Name, Data?.ToString(), type, string.Join(",", categories) }.Where(s => !string.IsNullOrEmpty(s)));
    }

    public class DialogClickEventArgs : EventArgs { }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private readonly System.Uri? parsed;

        private Uri(string text)
        {
            this.text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out parsed);
        }

        public static Uri Parse(string text) => new(text);

        public string? Scheme => parsed?.Scheme;
        public string? Host => string.IsNullOrEmpty(parsed?.Host) ? null : parsed.Host;
        public string Path => parsed?.AbsolutePath ?? "";

        public override string ToString() => text;
    }
}

namespace Android.Net.Http
{
    public class SslError(string url)
    {
        public string Url { get; } = url;
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, S = 31 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidDevice.SdkInt;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string?> values = new();

        public void PutString(string key, string? value) => values[key] = value;
        public string? GetString(string key) => values.GetValueOrDefault(key);
    }

    public class Message
    {
        public Bundle Data { get; } = new();
        public Java.Lang.Object? Obj { get; set; }
        internal Handler? Target { get; set; }

        public void SendToTarget() => Target?.Send(this);
    }

    public class Handler : Java.Lang.Object
    {
        public Message ObtainMessage() => new() { Target = this };

        public virtual void HandleMessage(Message msg) { }

        internal void Send(Message msg) => AndroidDevice.Post(() => HandleMessage(msg));
    }
}

namespace Android.Views
{
    public enum WindowManagerFlags { ForceNotFullscreen = 0x800 }

    public class View : Java.Lang.Object
    {
        public View(Content.Context context) => Context = context;

        public Content.Context Context { get; }
        public bool LongClickable { get; set; }
        public ViewGroup.LayoutParams? LayoutParameters { get; set; }
        internal IOnLongClickListener? LongClickListener { get; private set; }

        public void SetOnLongClickListener(IOnLongClickListener? listener) => LongClickListener = listener;

        public interface IOnLongClickListener
        {
            bool OnLongClick(View? v);
        }
    }

    public class ViewGroup
    {
        public class LayoutParams
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height) { }
        }
    }

    public class Window
    {
        /// <summary>
        /// Window flags are ignored here, unlike Android, which applies them.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }

        public void SetStatusBarColor(Graphics.Color color) => AndroidDevice.Show($"status bar colour {color}");

        public void SetNavigationBarColor(Graphics.Color color) => AndroidDevice.Show($"navigation bar colour {color}");
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(byte R, byte G, byte B, byte A)
    {
        public override string ToString() => $"#{R:X2}{G:X2}{B:X2}";
    }

    public class Bitmap(string name) : Java.Lang.Object
    {
        public string Name { get; } = name;
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Gives a bitmap that holds only the drawable's field name and no image data, unlike
        /// Android, which decodes the image.
        /// </summary>
        public static Bitmap DecodeResource(Content.Res.Resources resources, int id)
            => new(typeof(_Microsoft.Android.Resource.Designer.ResourceConstant.Drawable).GetFields()
                .First(f => (int)f.GetValue(null)! == id).Name);
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public enum Result { Canceled = 0, Ok = -1 }

    public enum NotificationImportance { Default = 3 }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000, OneShot = 0x40000000 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string? Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
        public string[]? Categories { get; set; }
        public string? DataScheme { get; set; }
        public string? DataHost { get; set; }
        public string? DataPathPrefix { get; set; }
        public string? DataPathPattern { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : Context
    {
        protected Application(nint handle, Runtime.JniHandleOwnership transfer) => Context = this;

        public static Context Context { get; private set; } = null!;

        public virtual void OnCreate() { }
    }

    public class Service : Context { }

    public class Activity : Context
    {
        public Views.Window Window { get; } = new();

        protected virtual void OnCreate(Bundle? savedInstanceState) => AndroidDevice.Foreground = this;

        protected virtual void OnNewIntent(Intent? intent) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data) { }

        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed() => AndroidDevice.Show("back: the app goes to the background");

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Nothing is launched here; the stub only records this activity and the request code
            // so a later result can reach it. Android starts the target activity.
            AndroidDevice.Show($"activity started for result: {intent}");
            AndroidDevice.ResultActivity = this;
            AndroidDevice.ResultRequestCode = requestCode;
        }

        internal void Create(Bundle? savedInstanceState) => OnCreate(savedInstanceState);
        internal void NewIntent(Intent intent) => OnNewIntent(intent);
        internal void Result(int requestCode, Result resultCode, Intent? data) => OnActivityResult(requestCode, resultCode, data);
        internal void Destroy() => OnDestroy();
    }

    public class Notification
    {
        public required string ChannelId { get; init; }
        public string? Title { get; init; }
        public string? Text { get; init; }
        public PendingIntent? ContentIntent { get; init; }
    }

    public class NotificationChannel
    {
        /// <summary>
        /// The importance is dropped here, unlike Android, which keeps it on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) => (Id, Name) = (id, name);

        public string Id { get; }
        public string Name { get; }
        public string? Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context) => new();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            AndroidDevice.Channels[channel.Id] = channel;
            AndroidDevice.Show($"notification channel '{channel.Id}': {channel.Name}{(channel.Description is null ? "" : $" ({channel.Description})")}");
        }

        public void Notify(int id, Notification notification)
        {
            if (AndroidDevice.SdkInt >= 26 && !AndroidDevice.Channels.ContainsKey(notification.ChannelId))
            {
                AndroidDevice.Show($"notification dropped: no channel '{notification.ChannelId}'");
                return;
            }
            AndroidDevice.Show($"notification on '{notification.ChannelId}': {notification.Title}: {notification.Text} (tap opens {notification.ContentIntent?.Intent})");
        }
    }

    public class PendingIntent
    {
        public required Intent Intent { get; init; }

        /// <summary>
        /// The context, request code and flags are ignored and the intent is just wrapped. Android
        /// uses the request code to tell pending intents apart and the flags to set how they
        /// behave.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new() { Intent = intent };
    }
}
