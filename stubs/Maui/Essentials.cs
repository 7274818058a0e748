// Stand-in for the Android implementations of MAUI Essentials (Preferences, Connectivity, DeviceInfo, AppInfo,
// Launcher, MainThread) and of the dispatcher, installed as MAUI's Android platform code installs them.
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Android.Content;
using AndroidHost;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui;

internal static class AndroidEssentials
{
    public static void Install()
    {
        Set(typeof(Preferences), "SetDefault", new DevicePreferences());
        Set(typeof(Connectivity), "SetCurrent", new DeviceConnectivity());
        Set(typeof(DeviceInfo), "SetCurrent", new AndroidDeviceInfo());
        Set(typeof(AppInfo), "SetCurrent", new AndroidAppInfo());
        Set(typeof(Launcher), "SetDefault", new AndroidLauncher());
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [(Func<bool>)(() => AndroidDevice.IsMainThread), (Action<Action>)AndroidDevice.Post]);
        DispatcherProvider.SetCurrent(new MainDispatcher());
    }

    private static void Set(Type type, string method, object implementation)
        => type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

    /// <summary>Preferences kept in a file of the device's data folder, so they last across starts.</summary>
    private sealed class DevicePreferences : IPreferences
    {
        private readonly Dictionary<string, string> values = AndroidDevice.Load("preferences.json", new Dictionary<string, string>());

        /// <summary>
        /// The sharedName argument is ignored by every member here, so all names share one store,
        /// unlike MAUI, which keeps a separate store for each shared name.
        /// </summary>
        public bool ContainsKey(string key, string? sharedName = null) => values.ContainsKey(key);

        public void Remove(string key, string? sharedName = null) { values.Remove(key); Save(); }

        public void Clear(string? sharedName = null) { values.Clear(); Save(); }

        public void Set<T>(string key, T value, string? sharedName = null) { values[key] = JsonSerializer.Serialize(value); Save(); }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
            => values.TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json)! : defaultValue;

        private void Save() => AndroidDevice.Save("preferences.json", values);
    }

    private sealed class DeviceConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => AndroidDevice.Online ? [ConnectionProfile.WiFi] : [];

        public NetworkAccess NetworkAccess => AndroidDevice.Online ? NetworkAccess.Internet : NetworkAccess.None;

        /// <summary>
        /// Handlers are dropped and never raised in this stub, unlike MAUI, which raises the event
        /// when the network changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
    }

    private sealed class AndroidDeviceInfo : IDeviceInfo
    {
        public string Model => "Pixel 8 (stand-in)";
        public string Manufacturer => "Google";
        public string Name => "Stand-in phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    /// <summary>The app's identity as its AndroidManifest.xml declares it.</summary>
    private sealed class AndroidAppInfo : IAppInfo
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private readonly XElement manifest = XDocument.Load(typeof(AndroidAppInfo).Assembly.GetManifestResourceStream("AndroidManifest.xml")!).Root!;

        public string PackageName => (string)manifest.Attribute("package")!;
        public string Name => Android.App.Application.Context.Resources.GetString(global::App.Resource.String.app_name);
        public string VersionString => (string)manifest.Attribute(android + "versionName")!;
        public Version Version => Version.Parse(VersionString);
        public string BuildString => (string)manifest.Attribute(android + "versionCode")!;
        /// <summary>
        /// Fixed to Light in this stub, unlike MAUI, which reads the system's night mode.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        public void ShowSettingsUI()
            => Android.App.Application.Context.StartActivity(
                new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse($"package:{PackageName}")));
    }

    private sealed class AndroidLauncher : ILauncher
    {
        /// <summary>
        /// Always true in this stub, unlike MAUI, which checks whether some activity can handle the
        /// URI.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            ApplicationModel.Platform.CurrentActivity!.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request) => throw new NotSupportedException();

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    /// <summary>The dispatcher of the device's main thread.</summary>
    private sealed class MainDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => !AndroidDevice.IsMainThread;

        public bool Dispatch(Action action) { AndroidDevice.Post(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => AndroidDevice.Post(action));
            return true;
        }

        /// <summary>
        /// Throws in this stub, unlike MAUI's dispatcher, which returns a working timer.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public IDispatcher? GetForCurrentThread() => AndroidDevice.IsMainThread ? this : null;
    }
}
