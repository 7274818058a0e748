namespace App.CrossPlatformControls;

/// <summary>
/// The Maui WebView control is used on all device platforms for WebViews.
/// On Windows devices the WebView control is not loaded if it is "hidden".
/// The only way to load the WebView is to make it visible or it will not be loaded.
/// This is a custom control for the WebView to fix the issues that Maui has with the WebView.
/// </summary>
public interface ICrossPlatformWebView : IWebView
{
  void SetWebViewLoaded();

  void SetWebViewLoadFailed();

  event EventHandler<EventArgs> OnWebViewLoaded;

  event EventHandler<EventArgs> OnWebViewLoadFailed;

  event EventHandler<string> SourceChanged;
}
