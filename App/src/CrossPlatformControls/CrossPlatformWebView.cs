/*
 * WebView subclass that exposes load-success, load-failure, source-change and can-go-back hooks as
 * events, so outside code can raise them through the Set and Request methods while listeners
 * elsewhere react.
 */
using Microsoft.Maui.Controls;

namespace App.CrossPlatformControls
{
    public class CrossPlatformWebView : WebView, ICrossPlatformWebView
    {
        public delegate bool ReturnBoolEventHandler(object sender, EventArgs args);

        public event EventHandler<EventArgs> OnWebViewLoaded;
        public event EventHandler<EventArgs> OnWebViewLoadFailed;
        public event EventHandler<string> SourceChanged;
        public event ReturnBoolEventHandler InvokeCanGoBackRequest;
        /// <summary>
        /// Plain public field, not a bindable property, so setting it raises no change
        /// notification.
        /// </summary>
        public bool CanGoBack;

        public void SetWebViewLoaded()
        {
            OnWebViewLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void SetWebViewLoadFailed()
        {
            OnWebViewLoadFailed?.Invoke(this, EventArgs.Empty);
        }

        public void SetSource(string url)
        {
            Source = new UrlWebViewSource { Url = url };
            SourceChanged?.Invoke(this, url);
        }

        public bool? RequestCanGoBack()
        {
            // Returns null when nobody has subscribed; with several subscribers only the last
            // one's answer is returned.
            return InvokeCanGoBackRequest?.Invoke(this, EventArgs.Empty);
        }
    }
}
