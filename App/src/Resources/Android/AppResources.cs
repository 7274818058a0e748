namespace App.Resources.Android;

/// <summary>
/// The Android string resources that the notification code reads through Resources.GetString.
/// </summary>
public static class AppResources
{
    public static readonly int AppName = Resource.String.app_name;
    public static readonly int ChannelId = Resource.String.notification_channel_id;
    public static readonly int NotificationChannelDescription = Resource.String.notification_channel_description;
    public static readonly int SecondaryChannelId = Resource.String.fensarex_title;
    public static readonly int SecondaryChannelName = Resource.String.secondary_channel_name;
}
