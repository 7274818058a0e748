/*
 * Web view client that sends every navigation out of the web view. Each URL is handed to Android
 * as a view intent, and returning true cancels the load inside the view.
 */
using App.CrossPlatformControls;
using App.Partials;
using Android.Content;
using Android.Webkit;
using Uri = Android.Net.Uri;
using WebView = Android.Webkit.WebView;

namespace App.Platforms.Android.WebViews;

public class AdvertisementWebViewClient : WebViewClient
{
    private readonly CrossPlatformWebView customWebView;
    private readonly Context context;

    public AdvertisementWebViewClient(CrossPlatformWebView webView, Context context)
    {
        customWebView = webView;
        this.context = context;
    }

    public override bool ShouldOverrideUrlLoading(WebView view, string url)
    {
        return HandleUrlOverride(view, url);
    }


    public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
    {
        // A request without a URL is left for the web view to load normally.
        if (request.Url == null)
        {
            return false;
        }

        var url = request.Url.ToString();

        return HandleUrlOverride(view, url);
    }

    private bool HandleUrlOverride(WebView view, string url)
    {
        try
        {
            var intent = new Intent(Intent.ActionView, Uri.Parse(url));

            context.StartActivity(intent);

            return true;
        }
        catch (Exception e)
        {
            // If no app accepts the intent or the URL cannot be used, the error is logged.
            // Returning false then lets the web view load the URL itself.
            Logger.LogError($"Failed to handle url override for {url}", e);

            return false;
        }
    }
}
