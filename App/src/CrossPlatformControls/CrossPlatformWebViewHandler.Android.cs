/*
 * Extends the MAUI WebView handler on Android to build a configured native WebView and attach
 * custom WebViewClient and WebChromeClient subclasses through the property mapper.
 * CreatePlatformView registers those mappings before it builds the view. ConnectHandler then loads
 * an initial URL source and subscribes to the virtual view's SourceChanged and can-go-back events,
 * which DisconnectHandler removes before it disposes the native view. The client reports load
 * success or failure back to the CrossPlatformWebView, sends links either into the WebView or to
 * external apps, and puts certificate errors behind a per-host confirmation dialog. The chrome
 * client handles new-window requests and file choosers, and a JavaScript bridge forwards page
 * messages to the app-wide messenger.
 */
using System.Text.Json;

using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Webkit;

using AndroidX.AppCompat.App;

using App.Helpers;
using App.Messaging;
using App.Platforms.Android;
using App.Platforms.Android.Helpers;
using App.Platforms.Android.WebViews;
using App.Resources.Strings;

using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Maui.Handlers;

using View = Android.Views.View;
using WebViewHandler = Microsoft.Maui.Handlers.WebViewHandler;

namespace App.CrossPlatformControls;

public class CrossPlatformWebViewHandler : WebViewHandler
{
  /// <summary>
  /// Appends actions to the existing mapper keys, so they run after the base mapping for those keys
  /// and install the custom clients.
  /// </summary>
  public void OverwriteMappings()
  {
    Mapper.AppendToMapping(
            "WebViewClient",
            (handler, view) => handler.PlatformView.SetWebViewClient(
                             new FensarexWebViewClient(view as CrossPlatformWebView, handler.PlatformView.Context)));
    Mapper.AppendToMapping(
            "WebChromeClient",
            (handler, view) => handler.PlatformView.SetWebChromeClient(new FensarexWebChromeClient(
                                                                         view as CrossPlatformWebView,
                                                                         handler.PlatformView.Context as MainActivity)));
  }

  protected override global::Android.Webkit.WebView CreatePlatformView()
  {
    // The mappings are added before the view exists, so they are in place when the handler applies
    // its mapper to the new view.
    OverwriteMappings();

    var webView = new global::Android.Webkit.WebView(Context)
    {
      // JavaScript and DOM storage serve the page scripts and the bridge below, and wide viewport
      // with overview mode fits the page width to the screen.
      Settings =
      {
        LoadWithOverviewMode = true,
        UseWideViewPort = true,
        AllowFileAccess = true,
        JavaScriptEnabled = true,
        DomStorageEnabled = true,
      },
    };

    webView.LongClickable = true;
    webView.SetOnLongClickListener(LongClickListener.Instance.Value);
    // Makes new-window requests reach the chrome client's OnCreateWindow instead of loading in
    // this view.
    webView.Settings.SetSupportMultipleWindows(true);
    // Holds text scaling at 100 percent.
    webView.Settings.TextZoom = 100;
    // Exposes the bridge object to page scripts under this window property name, and only its
    // [JavascriptInterface] methods can be called.
    webView.AddJavascriptInterface(new JavascriptCommunication(), "ReactXamarinCommunication");
    webView.LayoutParameters = new global::Android.Views.ViewGroup.LayoutParams(
        global::Android.Views.ViewGroup.LayoutParams.MatchParent,
        global::Android.Views.ViewGroup.LayoutParams.MatchParent);

    return webView;
  }

  protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
  {
    base.ConnectHandler(platformView);

    // Only URL sources are loaded here, and other source types are not loaded by this step.
    if (VirtualView.Source != null)
    {
      if (VirtualView.Source is UrlWebViewSource urlSource)
      {
        PlatformView.LoadUrl(urlSource.Url);
      }
    }

    if (VirtualView is CrossPlatformWebView webView)
    {
      // Lets the virtual view push new URLs and ask about the native back history.
      webView.SourceChanged += CrossPlatformWebViewHandler_SourceChanged;
      webView.InvokeCanGoBackRequest += CrossPlatformWebView_InvokeCanGoBackRequest;
    }
  }

  private bool CrossPlatformWebView_InvokeCanGoBackRequest(object sender, EventArgs args)
  {
    var backForwardList = PlatformView.CopyBackForwardList();

    // With history [about:blank, page A] at index 1, the previous entry is about:blank, so the
    // result is false. The ?. treats a missing entry as no previous URL, and CanGoBack then
    // decides.
    var previousUrl = backForwardList.GetItemAtIndex(backForwardList.CurrentIndex - 1)
                                     ?.Url;

    if (string.Equals(previousUrl, "about:blank", StringComparison.OrdinalIgnoreCase))
    {
      return false;
    }

    return PlatformView.CanGoBack();
  }

  protected override void DisconnectHandler(global::Android.Webkit.WebView platformView)
  {
    // Events are removed before the base disconnect and disposal, so they can no longer reach the
    // disposed PlatformView.
    if (VirtualView is CrossPlatformWebView webView)
    {
      webView.SourceChanged -= CrossPlatformWebViewHandler_SourceChanged;
      webView.InvokeCanGoBackRequest -= CrossPlatformWebView_InvokeCanGoBackRequest;
    }

    base.DisconnectHandler(platformView);
    platformView.Dispose();
  }

  private void CrossPlatformWebViewHandler_SourceChanged(object sender, string url)
  {
    PlatformView.LoadUrl(url);
  }

  /// <summary>
  /// Derives from Java.Lang.Object so Android can bind it through AddJavascriptInterface, and
  /// Export makes HandleMessage visible on the Java side.
  /// </summary>
  private class JavascriptCommunication : Java.Lang.Object
  {
    /// <summary>
    /// The javascript interface method to handle messages.
    /// </summary>
    /// <param name="data">The given data. Must be a valid json object.</param>
    /// <example>
    /// window.ReactXamarinCommunication.handleMessage(JSON.stringify({ readyToClose: true }));
    /// </example>
    [JavascriptInterface]
    [Java.Interop.Export]
    public void HandleMessage(string data)
    {
      try
      {
        // Null or whitespace payloads are dropped. Any other string is sent as-is inside a
        // ReactMessageEvent, and the messenger delivers it synchronously on the calling bridge
        // thread.
        if (!string.IsNullOrWhiteSpace(data))
        {
          WeakReferenceMessenger.Default.Send(new ReactMessageEvent(data));
        }
      }
      catch (Exception ex)
      {
        Partials.Logger.LogError($"Failed to handle javascript message: {data}", ex);
      }
    }
  }

  private sealed class FensarexWebViewClient : WebViewClient
  {
    private readonly CrossPlatformWebView _virtualView;
    private readonly Context _context;
    /// <summary>
    /// Hosts whose certificate errors the user accepted, compared case-insensitively and kept as
    /// long as this client instance lives.
    /// </summary>
    private readonly HashSet<string> ignoredSslErrorHosts = new(StringComparer.OrdinalIgnoreCase);

    public FensarexWebViewClient(CrossPlatformWebView virtualView, Context context)
    {
      _virtualView = virtualView;
      _context = context;
    }

    public override void OnReceivedError(
        global::Android.Webkit.WebView view,
        IWebResourceRequest request,
        WebResourceError error)
    {
      base.OnReceivedError(view, request, error);

      var requestHost = request?.Url?.Host;
      // Only timeouts and DNS lookup failures on requests to the app host mark the load failed.
      // Other errors, and errors from other hosts, go only to the base handler.
      if (!string.IsNullOrEmpty(requestHost) && IsAppHost(requestHost)
                                            && new[] { ClientError.Timeout, ClientError.HostLookup }.Contains(
                                                 error.ErrorCode))
      {
        _virtualView.SetWebViewLoadFailed();
        Partials.Logger.LogError(
            $"{DeviceInfo.Current.Platform} Webview error {request?.Url}: {error}");
      }
    }

    /// <summary>
    /// True for the exact domain or any host ending in a dot plus that domain, so a subdomain
    /// matches and an unrelated host does not.
    /// </summary>
    private static bool IsAppHost(string host) => host == "fensarex.com" || host.EndsWith(".fensarex.com");

    public override bool OnRenderProcessGone(global::Android.Webkit.WebView view, RenderProcessGoneDetail detail)
    {
      WeakReferenceMessenger.Default.Send(new ReloadAppEvent());
      // Returning true tells Android the renderer loss was handled, so the process keeps running
      // while the app reloads through the sent event.
      return true;
    }

    public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
    {
      base.OnPageFinished(view, url);

      // An about:blank finish counts as a failed load, and any other finished URL marks the view
      // loaded.
      if (string.Equals(url, "about:blank", StringComparison.OrdinalIgnoreCase))
      {
        _virtualView.SetWebViewLoadFailed();
        return;
      }

      _virtualView.SetWebViewLoaded();
    }

    public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
    {
      if (request?.Url == null)
      {
        // Returning false lets the WebView carry out the navigation itself.
        return false;
      }

      var url = request.Url.ToString();
      return HandleUrlOverride(view, url);
    }

    private bool HandleUrlOverride(global::Android.Webkit.WebView view, string? url)
    {
      // Since && binds tighter than ||, a non-empty URL is rejected only when it is neither a
      // well-formed URI string nor parsable as absolute.
      if (view == null || string.IsNullOrEmpty(url) || !Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute)
          && !Uri.TryCreate(url, UriKind.Absolute, out _))
      {
        return false;
      }

      // If parsing fails, uri is null, and only the marker check below can send the URL outside.
      Uri.TryCreate(url, default(UriCreationOptions), out var uri);

      if (url.Contains(Constants.OpenExternal, StringComparison.OrdinalIgnoreCase)
          || !string.IsNullOrEmpty(uri?.Host) && IsAppHost(uri.Host) == false)
      {
        try
        {
          var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
          _context.StartActivity(intent);
          return true;
        }
        catch (Exception e)
        {
          Partials.Logger.LogError($"Failed to create intent for {url}", e);
          // When no activity can take the intent, the failure is logged and false lets the WebView
          // try the URL itself.
          return false;
        }
      }

      if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
          || url.StartsWith("file", StringComparison.OrdinalIgnoreCase))
      {
        // http(s) and file URLs on the app host load in this same view, and true marks the
        // original navigation as handled.
        view.LoadUrl(url);
        return true;
      }

      if (url.StartsWith(UriSchemes.MailTo, StringComparison.OrdinalIgnoreCase))
      {
        try
        {
          var mailIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
          _context.StartActivity(mailIntent);
        }
        catch (Exception e)
        {
          Partials.Logger.LogError($"Failed to create intent for {url}", e);
        }

        // Returns true even when the intent fails, so the WebView never tries to load a mailto
        // URL.
        return true;
      }

      // Other schemes fall back to the WebView's default handling.
      return false;
    }

    /// <summary>
    /// This is very important.In the general situation, if webview can not verify the server certificate,
    /// the WebViewClient.OnReceivedSslError(WebView, SslErrorHandler, SslError) method of WebViewClient will
    /// be called, and the default implementation will Cancel the connection.
    /// We can overwrite it and call handler.Proceed() to ignore the error (BAD IDEA).
    /// </summary>
    /// <param name="view">The webview with the ssl cert error</param>
    /// <param name="handler">The ssl error handler.</param>
    /// <param name="error">The ssl error.</param>
    public override void OnReceivedSslError(
        global::Android.Webkit.WebView view,
        SslErrorHandler? handler,
        SslError error)
    {
      try
      {
        // Hosts already accepted proceed without a prompt. Otherwise a non-cancelable dialog
        // leaves the request pending until the user chooses. Yes remembers the host and proceeds,
        // and No closes the app. Exceptions from parsing or building the dialog are swallowed.
        var errorHost = string.IsNullOrEmpty(error?.Url) ? null : Android.Net.Uri.Parse(error.Url)?.Host;
        if (!string.IsNullOrEmpty(errorHost) && ignoredSslErrorHosts.Contains(errorHost))
        {
          handler.Proceed();
          return;
        }

        var resources = global::Android.App.Application.Context.Resources;

        new AlertDialog.Builder(_context, Resource.Style.AppTheme_AlertDialogWarning)
                       .SetTitle(resources.GetString(Resource.String.Common_Dialog_Warning))
                       .SetMessage(resources.GetString(Resource.String.WebView_Error_Ssl))
                       .SetPositiveButton(
                            AppResources.Yes,
                            (s, e) =>
                            {
                              // An empty host is never remembered, so errors without a host prompt
                              // every time.
                              if (!string.IsNullOrEmpty(errorHost))
                              {
                                ignoredSslErrorHosts.Add(errorHost);
                              }

                              handler.Proceed();
                            })
                       .SetNegativeButton(
                            AppResources.No,
                            (s, e) =>
                            {
                              Partials.PlatformActions.CloseApplication();
                            })
                       .SetCancelable(false)
                       .Show();
      }
      catch
      {
        // ignored
      }
    }
  }

  private sealed class FensarexWebChromeClient : WebChromeClient
  {
    private readonly CrossPlatformWebView customWebView;
    private readonly MainActivity mainActivity;
    /// <summary>
    /// The app's helper handler, built with the activity, receives the href message that
    /// OnCreateWindow requests.
    /// </summary>
    private readonly global::App.Platforms.Android.Helpers.WebViewHandler handler;
    /// <summary>
    /// Holds the page's file callback from OnShowFileChooser until OnActivityResult answers it.
    /// </summary>
    private IValueCallback uploadMessage;
    /// <summary>
    /// Request code passed with the chooser and checked in OnActivityResult.
    /// </summary>
    static readonly int FILECHOOSER_RESULTCODE = 1;

    public FensarexWebChromeClient(CrossPlatformWebView customWebView, MainActivity? mainActivity)
    {
      this.mainActivity = mainActivity;
      this.customWebView = customWebView;
      this.handler = new global::App.Platforms.Android.Helpers.WebViewHandler(mainActivity);
    }

    public override bool OnCreateWindow(
        global::Android.Webkit.WebView view,
        bool isDialog,
        bool isUserGesture,
        Message resultMsg)
    {
      var hitTestResult = view.GetHitTestResult();

      var hrefMessage = handler.ObtainMessage();

      // With no link extra, or an image hit, a throwaway popup WebView is handed back through the
      // transport message and true reports a window created. Otherwise the anchor href goes to the
      // helper handler under ExtraDataKey, and false reports that no window was created.
      if (string.IsNullOrEmpty(hitTestResult.Extra) || hitTestResult.Type == HitTestResult.ImageType)
      {
        var popupWebView = new global::Android.Webkit.WebView(view.Context);
        ((global::Android.Webkit.WebView.WebViewTransport)resultMsg.Obj).WebView = popupWebView;
        resultMsg.SendToTarget();

        // The popup gets its own client after the transport message is sent.
        popupWebView.SetWebViewClient(new AdvertisementWebViewClient(customWebView, mainActivity));
        return true;
      }

      hrefMessage.Data.PutString(global::App.Platforms.Android.Helpers.WebViewHandler.ExtraDataKey, hitTestResult.Extra);

      view.RequestFocusNodeHref(hrefMessage);

      return false;
    }

    public override bool OnShowFileChooser(
        global::Android.Webkit.WebView? webView,
        IValueCallback? filePathCallback,
        FileChooserParams? fileChooserParams)
    {
      if (mainActivity != null)
      {
        uploadMessage = filePathCallback;
        var intent = fileChooserParams.CreateIntent();
        intent.AddCategory(Intent.CategoryOpenable);
        // Overrides the page's accepted types, so any file type can be chosen.
        intent.SetType("*/*");
        // Uses the activity's overload that takes a request code and calls back OnActivityResult.
        mainActivity.StartActivity(
            Intent.CreateChooser(
                intent,
                global::Android.App.Application.Context.Resources.GetString(
                    Resource.String.WebView_Input_Select)),
            FILECHOOSER_RESULTCODE,
            OnActivityResult);
      }

      return true;
    }

    private void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent? intent)
    {
      // A null intent, as from a dismissed chooser, answers the page with null.
      if (intent == null)
      {
        uploadMessage.OnReceiveValue(null);
        return;
      }

      if (requestCode == FILECHOOSER_RESULTCODE)
      {
        // Only intent.Data is passed, so the page receives one URI, and the callback is cleared
        // afterward.
        uploadMessage.OnReceiveValue(
            new Android.Net.Uri[]
            {
              intent.Data,
            });
        uploadMessage = null;
      }
    }
  }
}
