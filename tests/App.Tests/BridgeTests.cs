/*
 * Tests the bridge that turns JSON messages from the page into native actions, by sending each
 * message through the shared device host and checking only the lines the device shows in reply.
 * Each message is routed by its "type" field: status bar colour, the app's settings screen, or a
 * local notification. A message without a type, with an unknown type, or missing a field that its
 * type needs produces no visible effect at all.
 */
using App.Platforms.Android;
using Microsoft.Maui.Graphics;

namespace App.Tests;

public class BridgeTests : DeviceTest
{
    [Fact]
    public void SetColor_SetsTheStatusBar_HeaderColourWhenEmpty()
    {
        // White is light, so the status bar gets dark icons; an empty colour falls back to the
        // dark header colour #0B2545, which gets light icons.
        Assert.Equal(["status bar colour #FFFFFF", "status bar style DarkContent"], Send("""{"type":"setColor","color":"#FFFFFF"}"""));
        Assert.Equal(["status bar colour #0B2545", "status bar style LightContent"], Send("""{"type":"setColor","color":""}"""));
    }

    [Fact]
    public void IsColorCloseToBlack_DarkColoursYes_LightColoursNo()
    {
        // The same dark header colour used as the empty-colour fallback must count as near black,
        // or its status bar would get dark icons.
        Assert.True(MainActivity.IsColorCloseToBlack(Color.FromArgb("#0B2545")));
        Assert.False(MainActivity.IsColorCloseToBlack(Colors.White));
    }

    [Fact]
    public void ShowSettings_OpensTheAppsSettings()
    {
        // The settings intent targets this app's own package, so the page can send the user to the
        // permission screen.
        Assert.Contains("activity started: android.settings.APPLICATION_DETAILS_SETTINGS package:com.fensarex.mobile",
            Send("""{"type":"showSettings"}"""));
    }

    [Fact]
    public void ShowNotification_PostsOnAnExistingChannel()
    {
        // The notification title is the app name, the message follows it, and tapping it opens
        // MainActivity.
        Assert.Equal(["notification on 'Fensarex': Fensarex: Hallo (tap opens MainActivity)"],
            Send("""{"type":"showNotification","message":"Hallo"}"""));
    }

    /// <summary>
    /// The buy and price messages here have their product but lack another field: the product id,
    /// the package id or the subscription flag.
    /// </summary>
    [Theory]
    [InlineData("""{"color":"#FFFFFF"}""")]
    [InlineData("""{"type":"buyMarketAccess"}""")]
    [InlineData("""{"type":"buySubscription","name":"fensarex.unlimited.monthly"}""")]
    [InlineData("""{"type":"getIapPrice","name":"fensarex.marketaccess.basic"}""")]
    [InlineData("""{"type":"unknownAction"}""")]
    public void HandleMessage_IgnoresMessagesWithoutTypeOrRequiredField(string message)
    {
        // Send returns only lines added after the message, so an empty list means nothing was
        // shown.
        Assert.Empty(Send(message));
    }
}
