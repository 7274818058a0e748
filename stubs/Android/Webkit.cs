// Stand-in for Android's WebView (Android.Webkit): history, load reports to its client, scripts and calls
// between the page and the app, windows opened by the page, file input, certificate errors, long presses.
using System.Reflection;
using Android.Content;
using Android.OS;
using AndroidHost;

namespace Android.Webkit;

public enum ClientError { HostLookup = -2, Timeout = -8 }

public enum HitTestResult { UnknownType = 0, ImageType = 5, SrcAnchorType = 7, EditTextType = 9 }

[AttributeUsage(AttributeTargets.Method)]
public class JavascriptInterfaceAttribute : Attribute { }

public interface IWebResourceRequest
{
    Net.Uri? Url { get; }
}

public interface IValueCallback
{
    void OnReceiveValue(Java.Lang.Object? value);
}

public class WebResourceError(ClientError errorCode)
{
    public ClientError ErrorCode { get; } = errorCode;

    public override string ToString() => ErrorCode.ToString();
}

public class RenderProcessGoneDetail { }

public class SslErrorHandler(string url)
{
    public void Proceed() => AndroidDevice.Show($"page proceeds to {url} despite the certificate error");
}

public class WebSettings
{
    /// <summary>
    /// These settings are only stored. None of them changes how this stub loads or runs pages,
    /// unlike Android's WebView.
    /// </summary>
    public bool LoadWithOverviewMode { get; set; }
    public bool UseWideViewPort { get; set; }
    public bool AllowFileAccess { get; set; }
    public bool JavaScriptEnabled { get; set; }
    public bool DomStorageEnabled { get; set; }
    public int TextZoom { get; set; }
    public bool SupportMultipleWindows { get; private set; }

    public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
}

public class WebHistoryItem(string url)
{
    public string Url { get; } = url;
}

public class WebBackForwardList(List<string> urls, int currentIndex)
{
    public int CurrentIndex { get; } = currentIndex;

    public WebHistoryItem? GetItemAtIndex(int index) => index >= 0 && index < urls.Count ? new(urls[index]) : null;
}

public class WebViewClient : Java.Lang.Object
{
    public virtual void OnPageFinished(WebView view, string url) { }

    public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }

    public virtual bool OnRenderProcessGone(WebView view, RenderProcessGoneDetail detail) => false;

    public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

    public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        => ShouldOverrideUrlLoading(view, request.Url!.ToString());

    public virtual void OnReceivedSslError(WebView view, SslErrorHandler? handler, Net.Http.SslError error) { }
}

public class WebChromeClient : Java.Lang.Object
{
    public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg) => false;

    public virtual bool OnShowFileChooser(WebView? webView, IValueCallback? filePathCallback, FileChooserParams? fileChooserParams) => false;

    public class FileChooserParams
    {
        /// <summary>
        /// Gives a bare GET_CONTENT intent with no category or type, unlike Android, which builds
        /// the intent from the page's accepted types.
        /// </summary>
        public Intent CreateIntent() => new("android.intent.action.GET_CONTENT");
    }
}

public class WebView(Context context) : Views.View(context)
{
    private readonly List<string> history = new();
    private readonly Dictionary<string, Java.Lang.Object> interfaces = new();
    private int current = -1;
    private WebViewClient? client;
    private WebChromeClient? chromeClient;
    private HitTestResult touched = new(global::Android.Webkit.HitTestResult.UnknownType, null);

    public WebSettings Settings { get; } = new();

    public void SetWebViewClient(WebViewClient client) => this.client = client;

    public void SetWebChromeClient(WebChromeClient client) => chromeClient = client;

    public void AddJavascriptInterface(Java.Lang.Object obj, string name) => interfaces[name] = obj;

    public void LoadUrl(string url)
    {
        history.RemoveRange(current + 1, history.Count - current - 1);
        history.Add(url);
        current++;
        Show(url);
    }

    public bool CanGoBack() => current > 0;

    public void GoBack()
    {
        if (!CanGoBack()) return;
        current--;
        Show(history[current]);
    }

    public WebBackForwardList CopyBackForwardList() => new(history.ToList(), current);

    public HitTestResult GetHitTestResult() => touched;

    /// <summary>Fills the message with the link under the finger and sends it to its handler.</summary>
    public void RequestFocusNodeHref(Message msg)
    {
        // Both keys get the touched extra here, unlike Android, which puts the link's title text
        // under title.
        msg.Data.PutString("url", touched.Extra);
        msg.Data.PutString("title", touched.Extra);
        msg.SendToTarget();
    }

    public void EvaluateJavascript(string script, IValueCallback? resultCallback)
    {
        AndroidDevice.Show($"page runs: {script}");
        // No script runs, and the callback always gets null, unlike Android, which passes the
        // script's result as a JSON string.
        resultCallback?.OnReceiveValue(null);
    }

    /// <summary>
    /// Nothing is fetched. A queued report gives OnPageFinished for about:blank, for file: urls, or
    /// while the device is online; otherwise it gives OnReceivedError with HostLookup.
    /// OnPageStarted is never sent, unlike Android's WebView.
    /// </summary>
    private void Show(string url) => AndroidDevice.Post(() =>
    {
        AndroidDevice.Show($"web view loads {url}");
        if (url == "about:blank" || url.StartsWith("file:") || AndroidDevice.Online)
            client?.OnPageFinished(this, url);
        else
            client?.OnReceivedError(this, new Request(url), new WebResourceError(ClientError.HostLookup));
    });

    // What the page and the person do with the view (the host's events).

    /// <summary>The page calls a method of an object that the app added as a JavaScript interface.</summary>
    public void PageCalls(string name, string method, string argument)
    {
        var target = interfaces.GetValueOrDefault(name);
        var exported = target?.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
            && (m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? m.Name) == method);
        if (exported == null) AndroidDevice.Show($"page error: {name}.{method} is not a function");
        else exported.Invoke(target, [argument]);
    }

    public void Touch(global::Android.Webkit.HitTestResult type, string? extra) => touched = new(type, extra);

    /// <summary>The page follows a link: the client may take it over, else the view loads it.</summary>
    public void Follow(string url)
    {
        if (client?.ShouldOverrideUrlLoading(this, new Request(url)) != true) LoadUrl(url);
    }

    /// <summary>The page opens a window; once the app hands a view for it, that view navigates to popupUrl.</summary>
    public void OpenWindow(string? popupUrl)
    {
        var transport = new WebViewTransport();
        var msg = new Message { Obj = transport, Target = new PopupOpener(transport, popupUrl) };
        if (chromeClient?.OnCreateWindow(this, false, true, msg) != true) AndroidDevice.Show("page: no window opened");
    }

    public void ShowFileChooser()
        => chromeClient?.OnShowFileChooser(this, new FileInput(), new WebChromeClient.FileChooserParams());

    public void CertificateError(string url)
        => client?.OnReceivedSslError(this, new SslErrorHandler(url), new Net.Http.SslError(url));

    public void RenderProcessGone()
    {
        if (client?.OnRenderProcessGone(this, new RenderProcessGoneDetail()) != true) AndroidDevice.Show("app crashed: render process gone");
    }

    public void LongPress()
        => AndroidDevice.Show(LongClickListener?.OnLongClick(this) == true ? "long press: nothing happens" : "long press: text selection menu");

    public class HitTestResult(global::Android.Webkit.HitTestResult type, string? extra)
    {
        public global::Android.Webkit.HitTestResult Type { get; } = type;
        public string? Extra { get; } = extra;
    }

    public class WebViewTransport : Java.Lang.Object
    {
        public WebView? WebView { get; set; }
    }

    private sealed class Request(string url) : IWebResourceRequest
    {
        public Net.Uri? Url { get; } = Net.Uri.Parse(url);
    }

    private sealed class PopupOpener(WebViewTransport transport, string? url) : Handler
    {
        public override void HandleMessage(Message msg)
        {
            AndroidDevice.Show("page: popup window opened");
            if (url != null) transport.WebView?.Follow(url);
        }
    }

    private sealed class FileInput : Java.Lang.Object, IValueCallback
    {
        public void OnReceiveValue(Java.Lang.Object? value) => AndroidDevice.Show($"page file input receives: {value?.ToString() ?? "nothing"}");
    }
}
