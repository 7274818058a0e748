/*
 * Checks app start on a fresh data folder and the screens that follow it. The first start creates
 * the notification channel, asks for permission, registers the device with the hub and loads the
 * start URL with ForceNewDeviceRegistration set to True. Later starts on the same folder skip the
 * permission request and pass False. The tests also cover failed loads with the retry screen,
 * renderer crashes, native logging to the page, quitting, and the rating prompt that the startup
 * counter in Settings controls.
 */
using AndroidHost;
using App.Helpers;

namespace App.Tests;

public class StartTests : DeviceTest
{
    /// <summary>
    /// A regex, so its dots are escaped; RegistrationId must be 40 hex digits, the length of the
    /// hash, and each test appends the expected flag itself.
    /// </summary>
    private const string StartUrl = @"web view loads https://mobile\.fensarex\.com\?mobileApp=Android&SDK=34&VersionCode=1&VersionName=1\.0"
                                    + "&RegistrationId=[0-9a-f]{40}&NotificationPlatform=FcmV1&ForceNewDeviceRegistration=";

    [Fact]
    public void Start_RegistersTheDeviceAndLoadsTheStartUrl()
    {
        Assert.Contains("notification channel 'FensarexChannelId': Fensarex (Notificatie Kanaal)", Shown);
        Assert.Contains("permission request android.permission.POST_NOTIFICATIONS: allowed", Shown);
        Assert.Contains(Shown, l => l.StartsWith("hub fensarex-mobile: installation created (FcmV1")
                                    && l.EndsWith("Pixel_8_stand-in, Phone, Google, 14"));
        Assert.Matches(StartUrl + "True$", Assert.Single(Shown, l => l.StartsWith("web view loads")));
        // The web view is only shown as the last step of the start.
        Assert.Equal("screen: web view shown", Shown[^1]);

        // Shown starts over with each Host.Start, which is why only one load line is found after
        // the second start.
        Host.Start(DataFolder);

        Assert.Matches(StartUrl + "False$", Assert.Single(Shown, l => l.StartsWith("web view loads")));
        // The permission was already answered, so the second start does not ask again.
        Assert.DoesNotContain(Shown, l => l.StartsWith("permission request"));
    }

    [Fact]
    public void LoadResult_FailedLoadShowsRetry_AndRetryLoadsAgain()
    {
        Environment.SetEnvironmentVariable("ANDROID_NETWORK", "off");
        // The variable is cleared in finally so that later starts in other tests have network
        // again.
        try { Host.Start(DataFolder); }
        finally { Environment.SetEnvironmentVariable("ANDROID_NETWORK", null); }

        Assert.StartsWith("screen: web view hidden | label \"Er is geen Internetverbinding", Shown[^1]);
        Assert.EndsWith("| button \"Ja\"", Shown[^1]);

        Send("online");
        Thread.Sleep(600);
        var retried = Send("retry");

        Assert.Contains(retried, l => l.StartsWith("web view loads https://mobile.fensarex.com"));
        Assert.Equal("screen: web view shown", retried[^1]);
        // Navigating to about:blank also counts as a failed load and brings the retry screen back.
        Assert.StartsWith("screen: web view hidden | label \"Er is geen Internetverbinding", Send("follow about:blank")[^1]);
    }

    [Fact]
    public void RenderProcessGone_ReloadsTheApp()
    {
        // After the web view's renderer dies, the start URL is loaded again with its parameters.
        Assert.Contains(Send("crash"), l => l.StartsWith("web view loads https://mobile.fensarex.com?mobileApp=Android"));
    }

    [Fact]
    public void NativeLog_ReachesThePage()
    {
        var log = Page(Send("""{"type":"finishTransaction","transactionId":"unknown"}"""), "if (typeof window.onLogNative");
        // A finish for an unknown transaction fails, and that error is passed to the page at Error
        // level with the exception text.
        Assert.Contains("window.onLogNative('Error', 'InAppBillingPurchaseException trying to finish transaction for unknown FinalizeFailed', 'Plugin.InAppBilling.InAppBillingPurchaseException: No paid purchase unknown", log);
    }

    [Fact]
    public void LeavingThePage_QuitsTheApp()
    {
        Assert.Equal("app closed", Send("quit")[^1]);
        Assert.True(AndroidDevice.Quit);
    }

    [Theory]
    [InlineData("Ja", true, 10)]
    [InlineData("Nee", true, 10)]
    [InlineData("Misschien later", false, 0)]
    public void RatingPopup_EveryTenthStart(string answer, bool never, int count)
    {
        // A fresh start shows no rating prompt, because the counter is still low.
        Assert.DoesNotContain(Shown, l => l.StartsWith("action sheet"));
        // The start below takes the counter from 9 to 10, which is what brings up the prompt.
        Settings.StartupCount = 9;
        Host.Start(DataFolder);
        Assert.Contains("action sheet 'Beoordeel de app' [Ja | Nee | Misschien later]", Shown);

        var answered = Send($"answer {answer}");

        // Only Ja opens the store page for the app.
        Assert.Equal(answer == "Ja", answered.Contains("activity started: android.intent.action.VIEW http://play.google.com/store/apps/details?id=com.fensarex.mobile"));
        Assert.Equal(never, Settings.DontShowRateAppPopup);
        // Ja and Nee leave the counter at 10 but set the never flag; Misschien later resets it to
        // 0 so that counting starts over.
        Assert.Equal(count, Settings.StartupCount);
    }
}
