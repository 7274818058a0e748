using Android.Views;
using Android.Webkit;
using View = Android.Views.View;
using WebView = Android.Webkit.WebView;

namespace App.Platforms.Android.Helpers;

public class LongClickListener : Java.Lang.Object, View.IOnLongClickListener
{
    public static readonly Lazy<LongClickListener> Instance = new Lazy<LongClickListener>(() => new LongClickListener());

    public bool OnLongClick(View? view)
    {
        if (view is not WebView webView)
        {
            return true; // Consume the event to disable long-press functionality for non-WebView views
        }

        return webView.GetHitTestResult().Type != HitTestResult.EditTextType; // Allow long-press in text fields only
    }
}
