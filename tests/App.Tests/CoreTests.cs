/*
 * Checks the pure helpers without starting a device: the hash used for registration ids, the
 * JavaScript snippets that commands build for the page, and the URL prefix per environment.
 */
using App.Core.DeviceRegistration;
using App.Core.ReactInterop;
using App.Core.ReactInterop.Enums;
using App.Helpers;

namespace App.Tests;

public class CoreTests
{
    [Fact]
    public void Hasher_IsSha1Hex_AndEmptyForBlank()
    {
        // The lowercase hex SHA-1 digest of "abc", 40 characters long.
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hasher.Hash("abc"));
        // Whitespace-only input yields an empty string rather than a digest.
        Assert.Equal("", Hasher.Hash(" "));
    }

    [Fact]
    public void Commands_EscapeQuotesInTheirScripts()
    {
        // A single quote is escaped as \' so that the text stays inside the single-quoted
        // JavaScript string.
        Assert.Equal(@"console.error('it\'s');", new ConsoleCommand { Message = "it's" }.Evaluate());
        Assert.Equal(@"window.showReactNotification('it\'s',true);", new ShowReactNotificationCommand { Message = "it's", IsSuccess = true }.Evaluate());
        // The message contains a quote and a platform newline, and the exception message also
        // contains a quote.
        var log = new LogNativeCommand { LogLevel = LogLevel.Debug, Message = $"a'b{Environment.NewLine}c", Exception = new Exception("x'y") }.Evaluate();
        // The newline becomes a space and the exception is written as type plus message, both
        // escaped; the typeof guard makes the script do nothing when the page defines no handler.
        Assert.Equal(@"if (typeof window.onLogNative === ""function"") window.onLogNative('Debug', 'a\'b c', 'System.Exception: x\'y');", log);
    }

    [Fact]
    public void PurchaseSubscriptionCommand_WithoutPackageIdSendsMinusOne()
    {
        // With PackageId left unset, the last argument is -1.
        Assert.Equal("window.onPurchaseSubscription('i', 'p', 't', 0, -1);",
            new PurchaseSubscriptionCommand { Id = "i", ProductId = "p", Token = "t", InAppBIllingPurchaseState = 0 }.Evaluate());
    }

    [Fact]
    public void Urls_PrefixTheEnvironmentExceptLive()
    {
        // LIVE adds nothing to the scheme; any other environment name is put in front of the host
        // with a trailing dash.
        Assert.Equal("https://", Urls.GetUrlPrefix("LIVE"));
        Assert.Equal("https://acc-", Urls.GetUrlPrefix("acc"));
    }
}
