/*
 * Covers what reaches the app from outside the page: deep links, a new push token and push
 * messages. Each one goes through the device host as a single line.
 */
using App.Core.DeviceRegistration;

namespace App.Tests;

public class PushTests : DeviceTest
{
    [Fact]
    public void DeepLink_MatchingIntentLoadsWithTheAppsParameters()
    {
        // A matching link is loaded with the app's platform, SDK and version parameters appended,
        // and its URL is shown with the explicit port.
        Assert.Contains("web view loads https://game-site.example:443/openapp?x=1&mobileApp=Android&SDK=34&VersionCode=1&VersionName=1.0",
            Send("link https://game-site.example/openapp?x=1"));
        // A different path on the same host does not match, so the link is opened outside the app.
        Assert.Contains("  -> opened outside the app", Send("link https://game-site.example/elsewhere"));
    }

    [Fact]
    public void NewPushToken_IsRegisteredWithTheHub()
    {
        // The hub line shows only the start of the token, while the hash of the whole token
        // appears as the installation's id.
        Assert.Contains(Send("token newtoken123"), l => l.StartsWith("hub fensarex-mobile: installation created (FcmV1, newtoken…)")
                                                       && l.Contains(Hasher.Hash("newtoken123")));
    }

    [Fact]
    public void PushMessage_PostsANotificationThatOpensTheApp()
    {
        // Push messages use the channel created at start, not the one used by showNotification.
        Assert.Equal(["notification on 'FensarexChannelId': Fensarex: Nieuw bericht (tap opens MainActivity)"], Send("push Nieuw bericht"));
    }
}
