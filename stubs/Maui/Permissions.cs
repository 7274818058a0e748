// Stand-in for MAUI Essentials' Android permissions: the device keeps what its user allowed. Shadows the
// plain net10.0 package's Permissions class (CS0436).
using AndroidHost;

namespace Microsoft.Maui.ApplicationModel;

public static class Permissions
{
    public class BasePlatformPermission
    {
        public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => [];
    }

    private static HashSet<string> Granted => AndroidDevice.Load("permissions.json", new HashSet<string>());

    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePlatformPermission, new()
        => Task.FromResult(new TPermission().RequiredPermissions.All(p => Granted.Contains(p.androidPermission))
            ? PermissionStatus.Granted : PermissionStatus.Denied);

    /// <summary>Android asks for a rationale only after the user refused once; this device's user never refuses.</summary>
    public static bool ShouldShowRationale<TPermission>() where TPermission : BasePlatformPermission, new() => false;

    /// <summary>The system asks the user, who allows.</summary>
    public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePlatformPermission, new()
        => AndroidDevice.Later(() =>
        {
            var granted = Granted;
            foreach (var (permission, _) in new TPermission().RequiredPermissions)
            {
                AndroidDevice.Show($"permission request {permission}: allowed");
                granted.Add(permission);
            }
            AndroidDevice.Save("permissions.json", granted);
            return PermissionStatus.Granted;
        });
}
