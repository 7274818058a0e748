/*
 * Checks how the embedded web view handles what the page does: navigation, popups, file upload,
 * certificate errors, the back button and long presses. Each test sends one device event and
 * compares the lines shown for it, so the tests depend on the exact text and order of those lines.
 */
namespace App.Tests;

public class WebViewTests : DeviceTest
{
    [Fact]
    public void LinksInThePage_OtherHostsAndOpenExternalLeave_FensarexLoads_MailtoOpensMail()
    {
        // A link to another host leaves the app through a VIEW intent.
        Assert.Contains("activity started: android.intent.action.VIEW https://www.example.org/", Send("follow https://www.example.org/"));
        // On the app's own host, openexternal=true in the query still sends the link outside the
        // app.
        Assert.Contains("activity started: android.intent.action.VIEW https://mobile.fensarex.com/x?openexternal=true",
            Send("follow https://mobile.fensarex.com/x?openexternal=true"));
        // Other pages on the app's own host load inside the web view.
        Assert.Contains("web view loads https://mobile.fensarex.com/page2", Send("follow https://mobile.fensarex.com/page2"));
        // A host that only ends with the app's domain name is treated as a different host and
        // leaves the app.
        Assert.Contains("activity started: android.intent.action.VIEW https://evilfensarex.com/", Send("follow https://evilfensarex.com/"));
        // mailto links open in the mail app, and the web view does not load them.
        Assert.Equal(["activity started: android.intent.action.VIEW mailto:info@fensarex.com", "  -> opened outside the app (mail app)"],
            Send("follow mailto:info@fensarex.com"));
    }

    [Fact]
    public void PopupWindows_OnALinkOpenExternally_OtherwiseThePopupsNavigationDoes()
    {
        // A new window opened on a link goes straight to an external VIEW intent.
        Assert.Contains("activity started: android.intent.action.VIEW https://ads.example/a", Send("window https://ads.example/a"));
        var popup = Send("popup https://ads.example/b");
        // For a popup, the window opens first and only its first navigation is sent outside the
        // app.
        Assert.Equal(["page: popup window opened", "activity started: android.intent.action.VIEW https://ads.example/b"], popup[..2]);
    }

    [Fact]
    public void FileUpload_TheChosenFileOrNothingReachesThePage()
    {
        // Upload asks for any openable file through a chooser and waits for its result.
        Assert.Equal(["activity started for result: chooser 'Kies bestand' for android.intent.action.GET_CONTENT */* android.intent.category.OPENABLE"],
            Send("upload"));
        Assert.Equal(["page file input receives: content://media/1"], Send("choose content://media/1"));
        Send("upload");
        // Cancelling still answers the file input with an empty result, so it does not wait
        // forever.
        Assert.Equal(["page file input receives: nothing"], Send("cancel"));
    }

    [Fact]
    public void SslError_YesProceedsAndRemembersTheHost_NoQuits()
    {
        Assert.Equal(["dialog 'Waarschuwing': Er is een fout in het SSL certificaat [Ja | Nee]"], Send("ssl https://bad.fensarex.com/x"));
        // Ja lets the page continue and remembers the host.
        Assert.Equal(["page proceeds to https://bad.fensarex.com/x despite the certificate error"], Send("answer Ja"));
        // A later certificate error on that remembered host proceeds without asking again.
        Assert.Equal(["page proceeds to https://bad.fensarex.com/y despite the certificate error"], Send("ssl https://bad.fensarex.com/y"));

        Send("ssl https://other.fensarex.com/");
        // Another host asks again, and Nee closes the app.
        Assert.Equal("app closed", Send("answer Nee")[^1]);
    }

    [Fact]
    public void BackButton_GoesBack_UnlessThePreviousPageIsBlank()
    {
        Send("follow https://mobile.fensarex.com/page2");
        // Going back from page2 loads the start URL again.
        Assert.StartsWith("web view loads https://mobile.fensarex.com?mobileApp=Android", Send("back")[0]);

        Send("follow about:blank");
        Send("follow https://mobile.fensarex.com/page3");
        // When the page before is about:blank, back moves the app to the background instead of
        // going to the blank page.
        Assert.Equal(["back: the app goes to the background"], Send("back"));
    }

    [Fact]
    public void LongPress_OnlyInTextFields()
    {
        Assert.Equal(["long press: text selection menu"], Send("longpress text"));
        // Outside text fields a long press does nothing, so no selection menu appears over the
        // page.
        Assert.Equal(["long press: nothing happens"], Send("longpress"));
    }
}
