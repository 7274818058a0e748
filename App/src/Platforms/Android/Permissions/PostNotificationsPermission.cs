/*
 * MAUI permission that maps to Android's POST_NOTIFICATIONS permission. It is marked as a runtime
 * permission, so checking or requesting it goes through the system permission flow.
 */
using Microsoft.Maui.ApplicationModel;
using static Android.Manifest.Permission;

namespace App.Platforms.Android.Permissions;

public class PostNotificationsPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePlatformPermission
{
    public const string ManifestPermissionNotifications = PostNotifications;

    public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        => new List<(string, bool)>
        {
            (ManifestPermissionNotifications, true),
        }.ToArray();
}
