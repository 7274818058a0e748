/*
 * Takes Android messages whose data bundle carries a link and opens that link outside the app with
 * a view intent started from the main activity. The link is looked up under "url", then ExtraData,
 * then "src", stopping at the first non-blank value. A missing, blank or unparsable link is
 * dropped without logging.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using AndroidX.Core.View;
using App.Partials;
using App.Resources;
using App.Services;
using Microsoft.Maui.ApplicationModel;

namespace App.Platforms.Android.Helpers;

public class WebViewHandler : Handler
{
    private readonly MainActivity? mainActivity;
    public const string ExtraDataKey = "ExtraData";

    public WebViewHandler(MainActivity? mainActivity)
    {
        this.mainActivity = mainActivity;
    }

    public override void HandleMessage(Message? msg)
    {
        // Without an activity there is nothing to start the intent from, so the message is
        // ignored.
        if (mainActivity == null || msg?.Data == null)
            return;

        var url = msg.Data.GetString("url");

        if (string.IsNullOrWhiteSpace(url))
        {
            url = msg.Data.GetString(ExtraDataKey);
        }
        if (string.IsNullOrWhiteSpace(url))
        {
            url = msg.Data.GetString("src");
        }

        // A link is accepted if either check succeeds: it is well-formed as a relative or absolute
        // URI, or it parses as an absolute URI.
        if (string.IsNullOrWhiteSpace(url) || (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute)&& !Uri.TryCreate(url, UriKind.Absolute, out _)))
        {
            return;
        }

        try
        {
            var uri = global::Android.Net.Uri.Parse(url);

            if (uri != null)
            {
                // Use the current activity context to start the intent
                Intent intent = new Intent(Intent.ActionView, uri);
                mainActivity.StartActivity(intent);
            }
        }
        catch (Exception e)
        {
            // Failures while parsing or starting the intent are logged and never rethrown to the
            // handler's looper.
            Logger.LogError($"Failed to handle message {url}", e);
        }
    }
}
