/*
 * Hosts a web view whose start URL carries a hashed device token along with platform, build and
 * SDK details, and swaps to a retry label and button when the device is offline or loading fails.
 * The constructor reads the environment config, builds the device registration, wires up events
 * and then starts loading. Messenger registrations let other code forward new tokens, run
 * JavaScript, pass messages to JavaScriptCommunication, open deep links or reload. The failure
 * handler and the loaded handler share lastOnReceivedErrorDateTime, so a load event that follows a
 * failure too closely is ignored.
 */
using App.Core.DeviceRegistration;
using App.CrossPlatformControls;
using App.Helpers;
using App.Messaging;
using App.Partials;
using App.Resources.Strings;
using App.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System.Collections.Specialized;
using System.Web;

namespace App;

public partial class MainPage : ContentPage
{
    private readonly EnvironmentConfig _environmentConfig;
    /// <summary>
    /// Set only by the failure handler; until then it holds DateTime.MinValue, so the 500 ms check
    /// in the loaded handler never blocks the first load.
    /// </summary>
    private DateTime lastOnReceivedErrorDateTime;
    private readonly DeviceRegistration _deviceRegistration;

    public MainPage()
    {
        InitializeComponent();

        var configurationService = new ConfigurationService();
        _environmentConfig = configurationService.Get();

        _deviceRegistration = new DeviceRegistration(configurationService);

        // Handlers are attached before loading starts, so load events raised during the first load
        // are not missed.
        SubscribeEvents();

        PlatformActions.RequestNotificationPermission();
        // Not awaited: the constructor goes on to CheckPendingTransactions while loading runs, and
        // the load method catches its own exceptions.
        LoadWebViewWithDeviceToken();
        PlatformActions.CheckPendingTransactions();
    }

    private async Task LoadWebViewWithDeviceToken()
    {
        // Being offline only changes the UI; the token fetch is still attempted, and if it throws,
        // the catch shows the same retry state.
        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
        {
            infoLabel.Text = AppResources.NetworkConnectionMessage;
            retryButton.Text = AppResources.Yes;
            retryButton.IsVisible = true;
        }
        else
        {
            retryButton.IsVisible = false;
        }

        try
        {
            var forceNewDeviceRegistration = false;

            // Get the device token by the device registration.
            var deviceToken = await _deviceRegistration.GetDeviceToken();

            // Compare the saved device token with the new token.
            var oldDeviceToken = Preferences.Default.Get(DataKeys.DeviceToken, string.Empty);
            // Example: on first launch the stored value is empty, so the token is saved and a
            // fresh registration is forced; on a later launch with the same token the flag stays
            // false.
            if (string.IsNullOrWhiteSpace(oldDeviceToken) || deviceToken != oldDeviceToken)
            {
                // Save device token
                Preferences.Default.Set(DataKeys.DeviceToken, deviceToken);
                forceNewDeviceRegistration = true;
            }

            // The URL gets only the hashed token, while the raw token is kept in Preferences.
            var url = Urls.GetBaseUrl(
                Hasher.Hash(deviceToken),
                _environmentConfig.Environment,
                DeviceInfo.Current.Platform.ToString(),
                AppInfo.Current.BuildString,
                AppInfo.Current.Version.ToString(),
                PlatformSpecifications.GetSdkVersion(),
                _deviceRegistration.Platform.ToString(),
                forceNewDeviceRegistration);

            webview.SetSource(url);
        }
        catch (Exception ex)
        {
            Logger.LogError("Loading the web view failed", ex);
            // Reuses the failure handler to show the retry UI; returning here skips the rating
            // popup.
            Webview_OnWebViewLoadFailed(this, EventArgs.Empty);
            return;
        }

        // Reached only after the source has been set.
        PlatformActions.DisplayRatingPopup(this, PlatformSpecifications.GetStoreUrl());
    }

    private void SubscribeEvents()
    {
        retryButton.Clicked += RetryButton_Clicked;
        webview.OnWebViewLoaded += Webview_OnWebViewLoaded;
        webview.OnWebViewLoadFailed += Webview_OnWebViewLoadFailed;

        WeakReferenceMessenger.Default.Register<NewTokenEvent>(this, (r, msg) =>
        {
            // Register the new device token
            _deviceRegistration.RegisterWithAzure(msg.Value);
        });

        WeakReferenceMessenger.Default.Register<ExecJavaScriptCommand>(this, (_, msg) =>
        {
            // Messages may arrive off the UI thread, so web view work is dispatched to the page's
            // dispatcher.
            Dispatcher.DispatchAsync(async () =>
            {
                await webview.EvaluateJavaScriptAsync(msg.Value);
            });
        });

        WeakReferenceMessenger.Default.Register<ReactMessageEvent>(this, (r, msg) =>
        {
            Dispatcher.DispatchAsync(async () =>
            {
                await JavaScriptCommunication.HandleMessage(msg.Value);
            });
        });

        WeakReferenceMessenger.Default.Register<DeepLinkEvent>(this, (r, msg) =>
        {
            Dispatcher.DispatchAsync(() =>
            {
                var uri = new UriBuilder(msg.Value);
                NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
                query["mobileApp"] = DeviceInfo.Current.Platform.ToString();
                query["SDK"] = PlatformSpecifications.GetSdkVersion();
                query["VersionCode"] = AppInfo.Current.BuildString;
                query["VersionName"] = AppInfo.Current.VersionString;
                uri.Query = query.ToString();
                webview.SetSource(uri.ToString());
            });
        });

        WeakReferenceMessenger.Default.Register<ReloadAppEvent>(this, (r, m) =>
        {
            // Runs the whole token and URL flow again, not awaited.
            LoadWebViewWithDeviceToken();
        });
    }

    private void RetryButton_Clicked(object? sender, EventArgs e)
    {
        // If the device is still offline, the load method replaces this text with the network
        // message.
        infoLabel.Text = AppResources.CheckingConnection; 
        infoLabel.IsVisible = true;
        retryButton.IsVisible = false;

        LoadWebViewWithDeviceToken();
    }

    private void Webview_OnWebViewLoadFailed(object? sender, EventArgs e)
    {
        lastOnReceivedErrorDateTime = DateTime.UtcNow;
        webview.IsVisible = false;
        infoLabel.Text = AppResources.NetworkConnectionMessage;
        infoLabel.IsVisible = true;
        infoLabel.HorizontalTextAlignment = TextAlignment.Center;
        retryButton.Text = AppResources.Yes;
        retryButton.IsVisible = true;
    }

    private void Webview_OnWebViewLoaded(object? sender, EventArgs e)
    {
        // in order to not display the page with invalid access token after error app was loaded.
        if ((DateTime.UtcNow - lastOnReceivedErrorDateTime).TotalMilliseconds < 500)
        {
            return;
        }

        infoLabel.IsVisible = false;
        webview.IsVisible = true;
        retryButton.IsVisible = false;

        // The status and navigation bars are tinted only when a "Header" resource exists and is a
        // Color.
        if (Application.Current.Resources.TryGetValue("Header", out var colorResource))
        {
            if (colorResource is Microsoft.Maui.Graphics.Color color)
            {
                PlatformActions.SetStatusBarColor(color.ToHex());
                PlatformActions.SetNavigationBarColor(color);
            }
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // A null result counts as unable to go back, so the default back behaviour applies.
        bool? canGoBack = webview.RequestCanGoBack();
        if (canGoBack.HasValue && canGoBack.Value)
        {
            webview.GoBack();
            return true;
        }
        return base.OnBackButtonPressed();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Leaving this page ends the application.
        Application.Current?.Quit();
    }
}
