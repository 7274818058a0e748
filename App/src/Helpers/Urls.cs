/*
 * Builds the environment-specific address the app loads, carrying device, version and
 * push-registration details in its query string.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace App.Helpers
{
    public class Urls
    {

        public static string GetUrlPrefix(string environment)
        {
            return $"https://{(string.Equals(environment, "live", StringComparison.OrdinalIgnoreCase) ? "" : $"{environment}-")}";
        }

        public static string GetBaseUrl(string hashedToken, string environment, string os, string versionCode, string versionName,
            string sdkVersion, string notificationPlatform, bool forceNewDeviceRegistration)
        {
            string urlPrefix = GetUrlPrefix(environment);

            // The bool is interpolated as True or False.
            return $"{urlPrefix}mobile.fensarex.com?mobileApp={os}&SDK={sdkVersion}&VersionCode={versionCode}&VersionName={versionName}&RegistrationId={hashedToken}&NotificationPlatform={notificationPlatform}&ForceNewDeviceRegistration={forceNewDeviceRegistration}";
        }
    }
}
