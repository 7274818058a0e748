// Stand-in for the Android phone itself: its main thread, its settings (data folder, network, API level),
// and the screen on which it shows, one printed line each, what a person would see.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;

namespace AndroidHost;

public static class AndroidDevice
{
    /// <summary>Folder of the device's data (preferences, FCM token, purchases, permissions).</summary>
    public static string DataFolder { get; private set; } = "";

    /// <summary>Android API level (setting ANDROID_SDK_INT, default 34).</summary>
    public static int SdkInt { get; set; }

    /// <summary>The device's network (setting ANDROID_NETWORK=off starts it offline).</summary>
    public static bool Online { get; set; } = true;

    public static bool Quit { get; private set; }

    public static List<string> Shown { get; } = new();

    internal static Activity? Foreground;
    internal static Activity? ResultActivity;
    internal static int ResultRequestCode;
    internal static readonly Dictionary<string, NotificationChannel> Channels = new();

    private static (string[] Choices, Action<string> Answer)? question;
    private static readonly BlockingCollection<Action> queue = new();
    private static readonly ManualResetEventSlim idle = new(true);
    private static int pending;
    private static Thread? mainThread;

    /// <summary>Turns the device on: a fresh process of the app, with the data kept in the given folder.</summary>
    public static void Boot(string? dataFolder = null)
    {
        DataFolder = dataFolder ?? Environment.GetEnvironmentVariable("ANDROID_DEVICE_DATA")
            ?? Path.Combine(Environment.CurrentDirectory, "device-data");
        Directory.CreateDirectory(DataFolder);
        SdkInt = int.Parse(Environment.GetEnvironmentVariable("ANDROID_SDK_INT") ?? "34");
        Online = Environment.GetEnvironmentVariable("ANDROID_NETWORK") != "off";
        Quit = false;
        Foreground = ResultActivity = null;
        question = null;
        Channels.Clear();
        lock (Shown) Shown.Clear();
        if (mainThread == null)
        {
            mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            mainThread.Start();
        }
    }

    public static void Show(string line)
    {
        lock (Shown) Shown.Add(line);
        Console.WriteLine(line);
    }

    public static bool IsMainThread => Thread.CurrentThread == mainThread;

    public static void Post(Action action)
    {
        Interlocked.Increment(ref pending);
        idle.Reset();
        queue.Add(action);
    }

    /// <summary>Runs the action on the main thread and waits until the main thread has nothing left to do.</summary>
    public static void Run(Action action)
    {
        Post(action);
        idle.Wait(TimeSpan.FromSeconds(20));
    }

    /// <summary>Work that goes over the network on a phone: it completes later, through the main thread.</summary>
    public static Task<T> Later<T>(Func<T> work)
    {
        var completion = new TaskCompletionSource<T>();
        Post(() =>
        {
            try { completion.SetResult(work()); }
            catch (Exception e) { completion.SetException(e); }
        });
        return completion.Task;
    }

    private static void Loop()
    {
        SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try { action(); }
            catch (Exception e) { Show($"FATAL EXCEPTION: {e.GetBaseException().Message}"); }
            if (Interlocked.Decrement(ref pending) == 0) idle.Set();
        }
    }

    private sealed class MainThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => AndroidDevice.Post(() => d(state));
    }

    /// <summary>A dialog or sheet on screen waits for the person's choice.</summary>
    internal static void Ask(string what, string[] choices, Action<string> answer)
    {
        Show($"{what} [{string.Join(" | ", choices)}]");
        question = (choices, answer);
    }

    public static void Answer(string choice)
    {
        if (question is not { } open || !open.Choices.Contains(choice))
        {
            Show($"no choice '{choice}' on screen");
            return;
        }
        question = null;
        open.Answer(choice);
    }

    internal static void Close()
    {
        Show("app closed");
        Quit = true;
    }

    /// <summary>Android resolves an intent: a link that one of the running activity's intent filters
    /// matches reaches that activity; anything else goes to another app.</summary>
    internal static void StartActivity(Intent intent)
    {
        Show($"activity started: {intent}");
        var filters = Foreground?.GetType().GetCustomAttributes<IntentFilterAttribute>() ?? [];
        if (intent.Data is { } data && filters.Any(f => Matches(f, intent.Action, data)))
        {
            Show($"  -> {Foreground!.GetType().Name} receives the link");
            Foreground.NewIntent(intent);
        }
        else
        {
            Show($"  -> opened outside the app{(intent.Data?.Scheme == "mailto" ? " (mail app)" : "")}");
        }
    }

    private static bool Matches(IntentFilterAttribute filter, string? action, Android.Net.Uri data)
        => filter.Actions.Contains(action) && filter.DataScheme == data.Scheme && filter.DataHost == data.Host
           && (data.Path.StartsWith(filter.DataPathPrefix ?? "\0")
               || filter.DataPathPattern != null && Regex.IsMatch(data.Path, $"^{filter.DataPathPattern}$"));

    internal static string DataFile(string name) => Path.Combine(DataFolder, name);

    internal static T Load<T>(string name, T empty)
        => File.Exists(DataFile(name)) ? JsonSerializer.Deserialize<T>(File.ReadAllText(DataFile(name))) ?? empty : empty;

    internal static void Save<T>(string name, T value)
        => File.WriteAllText(DataFile(name), JsonSerializer.Serialize(value));
}
