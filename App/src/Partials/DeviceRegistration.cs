/*
 * Obtains this device's push token from Firebase Cloud Messaging and registers it as an
 * installation in an Azure Notification Hub. The constructor builds the hub client once, from the
 * configured connection string and hub name. GetDeviceToken fetches the token, starts
 * RegisterWithAzure and waits a bounded time. It returns the token only when registration finishes
 * in time, and an empty string otherwise. Tags attached to the installation are sanitized by
 * CleanTags first.
 */
using App.Helpers;
using App.Resources.Strings;
using Microsoft.Azure.NotificationHubs;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Plugin.Firebase.CloudMessaging;

namespace App.Partials
{
    public class DeviceRegistration
    {
        private readonly EnvironmentConfig _config;
        private readonly NotificationHubClient _client;

        /// <summary>
        /// Android devices use FCM v1 and every other platform is reported as APNs, though
        /// registration goes ahead only for Android and iOS.
        /// </summary>
        public NotificationPlatform Platform => DeviceInfo.Current.Platform == DevicePlatform.Android ? NotificationPlatform.FcmV1 : NotificationPlatform.Apns;

        public Task RegisterWithAzure(string token)
        {
            if (string.IsNullOrWhiteSpace(token)) return Task.CompletedTask;
            if (DeviceInfo.Current.Platform != DevicePlatform.Android && DeviceInfo.Current.Platform != DevicePlatform.iOS) return Task.CompletedTask;

            Logger.LogInformation($"Registering device token for {DeviceInfo.Current.Platform}: {(global::App.Core.DeviceRegistration.Hasher.Hash(token))}");

            // The token serves as both installation id and push channel, so registering the same
            // token again updates the existing installation rather than adding a new one.
            return _client.CreateOrUpdateInstallationAsync(new Installation
            {
                InstallationId = token,
                Platform = Platform,
                PushChannel = token,
                PushChannelExpired = false,
                Tags =   CleanTags([
                    DeviceInfo.Current.Platform.ToString(),
                    AppInfo.Current.Version.ToString(),
                    global::App.Core.DeviceRegistration.Hasher.Hash(token),
                    DeviceInfo.Current.Model,
                    DeviceInfo.Current.Idiom.ToString(),
                    DeviceInfo.Current.Manufacturer,
                    DeviceInfo.Current.VersionString,
                ])
            });
        }

        /// <summary>
        /// Keeps only letters, digits, whitespace, '-' and '.', then turns spaces into underscores
        /// and drops tags left empty, so "1.2 (3)" becomes "1.2_3" and "()" is dropped.
        /// </summary>
        private static List<string> CleanTags(List<string> originalTags)
        {
            var cleanedTags = new List<string>();
            foreach (var originalTag in originalTags)
            {
                var cleanedTag = new string(Array.FindAll(originalTag.ToCharArray(), (c
                    => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '-' || c == '.')));

                if (!string.IsNullOrEmpty(cleanedTag))
                {
                    cleanedTags.Add(cleanedTag.Replace(' ', '_'));
                }
            }
            return cleanedTags;
        }

        public DeviceRegistration(Services.ConfigurationService configurationService)
        {
            _config = configurationService.Get();
            _client = NotificationHubClient.CreateClientFromConnectionString(_config.FireBaseAzureConnectionString, _config.FireBaseHubName);
        }

        public async Task<string> GetDeviceToken()
        {
            try
            {
                await CrossFirebaseCloudMessaging.Current.CheckIfValidAsync();
                var token = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();

                // Somehow the RegisterWithAzure hangs (silent crash) in WebView.LoadAppFile if you don't wait for it to complete.
                Task task = RegisterWithAzure(token.ToString());
                // Races registration against the configured timeout. Awaiting the winner rethrows
                // a registration failure into the catch. A timed-out registration keeps running
                // unobserved while the method returns an empty string.
                var completedTask = await Task.WhenAny(task, Task.Delay(TimeSpan.FromMilliseconds(Constants.PushNotificationRegisterTimeoutMs)));
                await completedTask;
                return completedTask == task ? token.ToString() : "";
            }
            catch (Exception ex)
            {
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    PlatformActions.ShowNotification(AppResources.PmRegisterFailed);
                }
                Logger.LogError("Registering for push notifications failed", ex);
                return "";
            }
        }
    }
}
