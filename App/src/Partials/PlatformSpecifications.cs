/*
 * Reports the Android SDK level as text and builds the Play Store listing link from this app's
 * package name.
 */
using Android.OS;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace App.Partials
{
    public class PlatformSpecifications
    {
        public static string GetSdkVersion()
        {
            return Build.VERSION.SdkInt.ToString();
        }

        public static string GetStoreUrl()
        {
            return "http://play.google.com/store/apps/details?id=" + AppInfo.Current.PackageName;
        }
    }
}
