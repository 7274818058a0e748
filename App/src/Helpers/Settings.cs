/*
 * Typed accessors over device preferences for the launch counter and the rate-app opt-out. Each
 * read or write goes straight to storage, and unset values default to 0 and false.
 */
using Microsoft.Maui.Storage;

namespace App.Helpers
{
    public static class Settings
    {
        public static int StartupCount
        {
            get => Preferences.Default.Get(DataKeys.StartUpCount, 0);
            set => Preferences.Default.Set(DataKeys.StartUpCount, value);
        }

        public static bool DontShowRateAppPopup
        {
            get => Preferences.Default.Get(DataKeys.DontShowRateAppPopup, false);
            set => Preferences.Default.Set(DataKeys.DontShowRateAppPopup, value);
        }
    }
}
