// The start's part of Android: it boots the stand-in device, creates MainApplication and MainActivity as
// Android does, and hands each event to the app's own entry point, then shows the screen.
using Android.App;
using Android.Content;
using Android.Webkit;
using App.CrossPlatformControls;
using App.Platforms.Android;
using App.Platforms.Android.Services;
using Firebase.Messaging;
using Microsoft.Maui.Handlers;
using Application = Microsoft.Maui.Controls.Application;

namespace AndroidHost;

public static class Host
{
    public const string Events = """
        events, one a line:
          {"type":...}          the page sends a bridge message (the JSON itself)
          link URL              a link intent arrives from outside the app
          follow URL            the page follows a link
          window URL            the page opens a window on a link
          popup URL             the page opens a window not on a link, which then navigates to URL
          upload                the page's file input is used; then: choose URI | cancel
          ssl URL               a certificate error for URL; then the dialog is answered
          answer TEXT           answer the dialog or action sheet on screen with the button TEXT
          crash                 the web view's render process dies
          back                  the back button
          retry                 the retry button is tapped
          offline | online      the device's network goes off / on
          token TOKEN           Firebase hands a new push token
          push TEXT             a push message with body TEXT arrives
          longpress [text]      a long press (in a text field with "text")
          quit                  the person closes the app
        """;

    private static MainActivity activity = null!;
    private static string? screen;

    /// <summary>Starts the app in a new process (the plug-ins' static state starts empty, as in one).</summary>
    public static void Start(string? dataFolder = null)
    {
        AndroidDevice.Boot(dataFolder);
        screen = null;
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Reset();
        Plugin.Firebase.Core.Platforms.Android.CrossFirebase.Initialized = false;
        Plugin.InAppBilling.InAppBillingImplementation.OnAndroidPurchasesUpdated = null;
        Plugin.InAppBilling.CrossInAppBilling.Dispose();
        AndroidDevice.Run(() =>
        {
            // The activity is created with a null bundle and gets only OnCreate, whereas Android
            // goes on to call OnStart and OnResume.
            new MainApplication(0, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            activity = new MainActivity();
            activity.Create(null);
        });
        ShowScreen();
    }

    public static void Send(string line)
    {
        AndroidDevice.Run(() => Handle(line.Trim()));
        ShowScreen();
    }

    private static Page? Page => Application.Current?.Windows.FirstOrDefault()?.Page;

    private static Android.Webkit.WebView View
        => ((WebViewHandler)Page!.FindByName<CrossPlatformWebView>("webview").Handler!).PlatformView;

    private static void Handle(string line)
    {
        var space = line.IndexOf(' ');
        var (name, argument) = space < 0 ? (line, "") : (line[..space], line[(space + 1)..].Trim());
        switch (name)
        {
            case "link": AndroidDevice.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(argument))); break;
            case "follow": View.Follow(argument); break;
            case "window": View.Touch(HitTestResult.SrcAnchorType, argument); View.OpenWindow(null); break;
            case "popup": View.Touch(HitTestResult.UnknownType, null); View.OpenWindow(argument); break;
            case "upload": View.ShowFileChooser(); break;
            // The chosen URI goes straight back, with Ok and the recorded request code, to the
            // activity that last asked. No picker app is shown.
            case "choose": AndroidDevice.ResultActivity?.Result(AndroidDevice.ResultRequestCode, Result.Ok, new Intent { Data = Android.Net.Uri.Parse(argument) }); break;
            case "cancel": AndroidDevice.ResultActivity?.Result(AndroidDevice.ResultRequestCode, Result.Canceled, null); break;
            case "ssl": View.CertificateError(argument); break;
            case "answer": AndroidDevice.Answer(argument); break;
            case "crash": View.RenderProcessGone(); break;
            case "back": activity.OnBackPressed(); break;
            case "retry": Tap(Page!.FindByName<Button>("retryButton")); break;
            case "offline": AndroidDevice.Online = false; AndroidDevice.Show("device offline"); break;
            case "online": AndroidDevice.Online = true; AndroidDevice.Show("device online"); break;
            case "token": AndroidDevice.Save("fcm-token.json", argument); new FensarexFirebaseService().OnNewToken(argument); break;
            case "push": new FensarexFirebaseService().OnMessageReceived(new RemoteMessage(argument, new Dictionary<string, string>())); break;
            case "longpress": View.Touch(argument == "text" ? HitTestResult.EditTextType : HitTestResult.UnknownType, null); View.LongPress(); break;
            // Closing calls only OnDestroy, without the OnPause and OnStop that Android runs
            // first.
            case "quit": activity.Destroy(); break;
            default:
                if (line.StartsWith('{')) View.PageCalls("ReactXamarinCommunication", "HandleMessage", line);
                else AndroidDevice.Show($"unknown event '{line}'\n{Events}");
                break;
        }
    }

    private static void Tap(Button button)
    {
        if (button.IsVisible) ((IButton)button).Clicked();
        else AndroidDevice.Show("no such button on screen");
    }

    /// <summary>Shows the page's label, retry button and web view whenever they change.</summary>
    private static void ShowScreen()
    {
        var page = Page;
        if (page == null) return;
        var label = page.FindByName<Label>("infoLabel");
        var retry = page.FindByName<Button>("retryButton");
        var now = $"screen: web view {(page.FindByName<CrossPlatformWebView>("webview").IsVisible ? "shown" : "hidden")}"
                  + (label.IsVisible && !string.IsNullOrEmpty(label.Text) ? $" | label \"{label.Text.ReplaceLineEndings(" ")}\"" : "")
                  + (retry.IsVisible ? $" | button \"{retry.Text}\"" : "");
        if (now != screen) AndroidDevice.Show(screen = now);
    }
}
