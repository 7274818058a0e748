/*
 * Builds the process's MauiApp. It registers the App root type, the Community Toolkit, two Open
 * Sans fonts under alias names, and the cross-platform web view setup, then builds the app.
 */
using CommunityToolkit.Maui;
using App.Extensions;
namespace App;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });
        builder.UseCrossPlatformWebView();
        return builder.Build();
    }
}
