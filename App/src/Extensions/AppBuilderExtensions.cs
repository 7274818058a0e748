/*
 * Maps CrossPlatformWebView to CrossPlatformWebViewHandler while the app is built, and returns the
 * same builder so registration calls can be chained.
 */
using App.CrossPlatformControls;

namespace App.Extensions
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseCrossPlatformWebView(this MauiAppBuilder builder)
        {
            builder.ConfigureMauiHandlers(h => h.AddHandler(typeof(CrossPlatformWebView), typeof(CrossPlatformWebViewHandler)));

            return builder;
        }
    }
}
