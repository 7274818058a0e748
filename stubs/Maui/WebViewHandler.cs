// Stand-in for MAUI's Android WebViewHandler: its platform view is an Android WebView. Shadows the plain
// net10.0 package's type of the same name (CS0436).
using Android.Webkit;

namespace Microsoft.Maui.Handlers;

public abstract class WebViewHandler() : ViewHandler<IWebView, global::Android.Webkit.WebView>(Mapper, CommandMapper)
{
    public static IPropertyMapper<IWebView, WebViewHandler> Mapper = new PropertyMapper<IWebView, WebViewHandler>(ViewMapper);

    public static CommandMapper<IWebView, WebViewHandler> CommandMapper = new(ViewCommandMapper)
    {
        ["GoBack"] = (handler, _, _) => handler.PlatformView.GoBack(),
        ["EvaluateJavaScriptAsync"] = (handler, _, request) =>
        {
            var evaluation = (EvaluateJavaScriptAsyncRequest)request!;
            handler.PlatformView.EvaluateJavascript(evaluation.Script, new Result(evaluation));
        },
    };

    public global::Android.Content.Context Context => ApplicationModel.Platform.CurrentActivity!;

    private sealed class Result(EvaluateJavaScriptAsyncRequest request) : Java.Lang.Object, IValueCallback
    {
        public void OnReceiveValue(Java.Lang.Object? value) => request.TrySetResult(value?.ToString() ?? "null");
    }
}
