namespace App.Helpers
{
    public class DataKeys
    {
        // Increment suffix every time Android Firebase library is updated
        public static readonly string DontShowRateAppPopup = "DontShowRateAppPopup";
        public static readonly string StartUpCount = "StartUpCount";
        public static readonly string DeviceToken = "DeviceToken.270";
        public static readonly string OldDeviceToken = "OldDeviceToken.270";
    }
}
