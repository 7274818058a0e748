/*
 * Single-task launcher activity that receives https app links for several site hosts. On creation
 * it initializes platform services, notification channels and Firebase. Each later incoming link
 * is forwarded as a DeepLinkEvent over the weak-reference messenger. It also keeps one pending
 * callback for activities started through its own StartActivity overload; that callback runs once
 * and is cleared, or is dropped when a ReloadAppEvent arrives.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.Firebase.Core.Platforms.Android;
using Android.Views;
using App.Messaging;
using App.Partials;
using App.Resources.Android;
using IntentFilterAttribute = Android.App.IntentFilterAttribute;
using Platform = Microsoft.Maui.ApplicationModel.Platform;

namespace App.Platforms.Android;

// The first three hosts match only paths starting with /openapp, while the two release hosts match
// any path. AutoVerify asks Android to verify these hosts as app links.
[IntentFilter(
    new[] { Intent.ActionView },
    Categories = new[]
        { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataScheme = "https",
    DataHost = "game-site.example",
    DataPathPrefix = "/openapp",
    AutoVerify = true)]
[IntentFilter(
    new[] { Intent.ActionView },
    Categories = new[]
        { Intent.CategoryDefault, Intent.CategoryBrowsable, },
    DataScheme = "https",
    DataHost = "mobile.game-site.example",
    DataPathPrefix = "/openapp",
    AutoVerify = true)]
[IntentFilter(
    new[] { Intent.ActionView },
    Categories = new[]
        { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataScheme = "https",
    DataHost = "www.game-site.example",
    DataPathPrefix = "/openapp",
    AutoVerify = true)]
[IntentFilter(
    new[] { Intent.ActionView },
    Categories = new[]
    {
        Intent.CategoryDefault, 
        Intent.CategoryBrowsable
    },
    DataScheme = "https",
    DataHost = "release.game-site.example",
    DataPathPrefix = "/",
    DataPathPattern = ".*",
    AutoVerify = true)]
[IntentFilter(
    [Intent.ActionView],
    Categories = new[]
    {
        Intent.CategoryDefault,
        Intent.CategoryBrowsable,
    },
    DataScheme = "https",
    DataHost = "release-mobile.game-site.example",
    DataPathPrefix = "/",
    DataPathPattern = ".*",
    AutoVerify = true)]

[Activity(Theme = "@style/MainTheme",
    MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
public class MainActivity : MauiAppCompatActivity
{
    // Only one callback is held at a time. Starting another activity through StartActivity before
    // a result arrives replaces the earlier callback.
    private Action<int, Result, Intent> resultCallback;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        Platform.Init(this, savedInstanceState);
        Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
        
        CreateNotificationChannel();

        try
        {
            // A Firebase failure is logged and swallowed, so the activity still starts without it.
            CrossFirebase.Initialize(this);
        }
        catch (Exception ex)
        {
            Logger.LogError("Firebase intialization failed", ex);
        }

        WeakReferenceMessenger.Default.Register<ReloadAppEvent>(this, (r, m) =>
        {
            // Clearing the callback on reload means a result that arrives afterwards is not handed
            // to code registered before the reload.
            resultCallback = null;
        });
    }
    
    public static bool IsColorCloseToBlack(Color color)
    {
        // Channels run from 0 to 1 and the weights sum to 1, so white scores 1. Pure red scores
        // 0.2989 and counts as close to black. A grey of 0.5 on every channel scores exactly 0.5
        // and does not.
        var luminance = 0.2989 * color.Red + 0.5866 * color.Green + 0.1145 * color.Blue;
        return luminance < 0.5;
    }

    private void CreateNotificationChannel()
    {
        // Notification channels exist only from Android 8.0 (API 26); on older versions this step
        // does nothing.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            var channel1 = new NotificationChannel(Resources.GetString(AppResources.ChannelId),
                Resources.GetString(AppResources.AppName),
                NotificationImportance.Default) { Description = Resources.GetString(AppResources.NotificationChannelDescription) };
            var channel2 = new NotificationChannel(Resources.GetString(AppResources.SecondaryChannelId),
                Resources.GetString(AppResources.SecondaryChannelName),
                NotificationImportance.Default);

            notificationManager.CreateNotificationChannel(channel1);
            notificationManager.CreateNotificationChannel(channel2);
        }
    }

    internal void StartActivity(Intent intent, int requestCode,
        Action<int, Result, Intent> resultCallback)
    {
        this.resultCallback = resultCallback;
        StartActivityForResult(intent, requestCode);
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        // The callback runs for any request code and is cleared afterwards, so it fires at most
        // once per StartActivity call.
        if (resultCallback != null)
        {
            resultCallback(requestCode, resultCode, data);
            resultCallback = null;
        }
    }

    protected override void OnNewIntent(Intent intent)
    {
        base.OnNewIntent(intent);
        // With single-task launch mode, a link opened while the activity already exists arrives
        // here rather than through OnCreate. Empty link data sends nothing.
        string? url = intent.Data?.ToString();
        if (!string.IsNullOrWhiteSpace(url))
        {
            WeakReferenceMessenger.Default.Send(new DeepLinkEvent(url));
        }
    }
}

[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(nint handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp()
    {
        return MauiProgram.CreateMauiApp();
    }
}
