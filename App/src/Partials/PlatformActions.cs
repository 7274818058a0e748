/*
 * Android implementations of native actions called from the web bridge and app code: opening app
 * settings, quitting, a periodic rate-the-app prompt, navigation and status bar coloring,
 * notification permission and local notifications. Status bar changes are marshalled to the main
 * thread, and their failures are logged rather than thrown. The rating prompt keeps its state in
 * the persisted Settings counter and opt-out flag.
 */
using App.Helpers;
using App.Payments;
using App.Platforms.Android;
using App.Resources.Strings;
using Android.OS;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Graphics;
using App.Platforms.Android.Permissions;
using Android.Content;
using Android.App;
using Android.Graphics;
using Android.Content.Res;
using AndroidX.Core.App;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.ApplicationModel;
using Color = Microsoft.Maui.Graphics.Color;

namespace App.Partials
{
    public class PlatformActions
    {
        public static void ShowSettings()
        {
            AppInfo.Current.ShowSettingsUI();
        }

        private static bool IsColorCloseToBlack(Color color)
        {
            // Luminosity runs from 0 to 1, so pure black (0) counts as dark and pure white (1) as
            // light.
            return color.GetLuminosity() < 0.5;
        }

        public static void CloseApplication()
        {
            Microsoft.Maui.Controls.Application.Current.Quit();
        }

        public static async Task DisplayRatingPopup(ContentPage page, string storeUrl)
        {
            // Short-circuit order matters here: once the user has opted out, the counter stops
            // advancing. Otherwise each call bumps the stored count, and only every
            // RatingPopupFrequency-th call shows the sheet; with a frequency of 10 that is the
            // tenth call, the twentieth, and so on.
            if (Settings.DontShowRateAppPopup || ++Settings.StartupCount % Constants.RatingPopupFrequency != 0) return;

            string[] options = [AppResources.Yes, AppResources.No, AppResources.Later];
            string result = await page.DisplayActionSheet(AppResources.RateAppTitle, null, null, options);
            if (result == AppResources.Yes)
            {
                Settings.DontShowRateAppPopup = true;
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(storeUrl));
            }
            else if (result == AppResources.No)
            {
                Settings.DontShowRateAppPopup = true;
            }
            else
            {
                // Choosing Later, or dismissing the sheet (a null result), restarts the count, so
                // the prompt waits another full interval.
                Settings.StartupCount = 0;
            }
        }

        public static void SetNavigationBarColor(Color color)
        {
            // Does nothing when there is no current activity or window.
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Window?.SetNavigationBarColor(color.ToAndroid());
        }

        public static void SetStatusBarColor(Color color)
        {
            SetStatusBarColor(color.ToHex());
        }

        public static void SetStatusBarColor(string hexColor)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // These checks run on the main thread after dispatch; blank input and Android
                // below API 23 leave the bar unchanged.
                if (string.IsNullOrWhiteSpace(hexColor)) return;
                if (!OperatingSystem.IsAndroidVersionAtLeast(23)) return;
                try
                {
                    // A leading '#' is stripped before parsing, so "#1A2B3C" and "1A2B3C" give the
                    // same color.
                    if (hexColor.StartsWith("#")) hexColor = hexColor[1..];
                    Color color = Color.FromArgb(hexColor);

                    StatusBar.SetColor(color);
                    StatusBar.SetStyle(IsColorCloseToBlack(color) ? StatusBarStyle.LightContent : StatusBarStyle.DarkContent);
               }
                catch (Exception ex)
                {
                    Logger.LogError("Failed to set statusbar color", ex);
                }
            });
        }

        public static async Task<PermissionStatus> RequestNotificationPermission()
        {
            // An already granted permission returns at once without prompting; otherwise a
            // rationale toast may show before the system request, whose result is returned.
            var permissionStatus = await Permissions.CheckStatusAsync<PostNotificationsPermission>();

            if (permissionStatus == PermissionStatus.Granted)
                return permissionStatus;

            if (Permissions.ShouldShowRationale<PostNotificationsPermission>())
                await Toast.Make(AppResources.GrantNotificationPermission, ToastDuration.Long).Show();

            permissionStatus = await Permissions.RequestAsync<PostNotificationsPermission>();
            return permissionStatus;
        }

        public static void ShowNotification(string messageBody)
        {
            var context = Microsoft.Maui.ApplicationModel.Platform.AppContext;
            if (context == null) return;
            var intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            PendingIntent pendingIntent;
            // Android 12 (API 31) and later require an explicit mutability flag on pending
            // intents, hence Immutable there.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.Immutable | PendingIntentFlags.OneShot);
            else
                pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.OneShot);

            Android.Content.Res.Resources resources = global::Android.App.Application.Context.Resources;
            
            var notificationBuilder = new NotificationCompat.Builder(context, resources.GetString(Resource.String.fensarex_title))
              .SetContentTitle(resources.GetString(Resource.String.app_name))
              .SetSmallIcon(Resource.Drawable.logo)
              .SetLargeIcon(BitmapFactory.DecodeResource(resources, Resource.Drawable.logo))
              .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageBody))
              .SetContentText(messageBody)
              .SetAutoCancel(true)
              .SetContentIntent(pendingIntent);

            // A fixed notification id of 0 makes each new notification replace the previous one
            // instead of stacking.
            NotificationManager.FromContext(context).Notify(0, notificationBuilder.Build());
        }

        public static void CheckPendingTransactions()
        {
            PaymentManager.CheckPendingTransactions();
        }
    }
}
