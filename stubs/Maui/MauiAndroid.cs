// Stand-in for MAUI's Android layer (MauiApplication, MauiAppCompatActivity, Platform, the platform handlers of
// the application, window and page, ColorExtensions), which the plain net10.0 MAUI package does not have.
using Android.App;
using Android.OS;
using Android.Runtime;
using AndroidHost;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Activity = Android.App.Activity;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(nint handle, JniHandleOwnership ownership) : base(handle, ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; } = null!;

        public IApplication Application { get; private set; } = null!;

        public override void OnCreate()
        {
            IPlatformApplication.Current = this;
            AndroidEssentials.Install();
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            AndroidHandlers.Connect(new AndroidHandlers.ApplicationHandler(), Application, new MauiContext(Services));
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        private IWindow? window;

        /// <summary>Shows the app's window with its page; the web views in it get their registered handler.</summary>
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ApplicationModel.Platform.Init(this, savedInstanceState);
            var platformApplication = IPlatformApplication.Current!;
            var context = new MauiContext(new AndroidHandlers.Services(platformApplication.Services));
            window = platformApplication.Application.CreateWindow(new ActivationState(context));
            AndroidHandlers.Connect(new AndroidHandlers.WindowHandler(), window, context);
            AndroidHandlers.Connect(new AndroidHandlers.PageHandler(), window.Content, context);
            // Handlers are made only for the web views present when the activity is created. Views
            // added later get none in this stub, unlike MAUI, which creates handlers as views
            // enter the tree.
            foreach (var webView in ((IVisualTreeElement)window.Content).GetVisualTreeDescendants().OfType<IWebView>())
                webView.ToHandler(context);
        }

        public override void OnBackPressed()
        {
            if (window?.BackButtonClicked() != true) base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            window?.Destroying();
            base.OnDestroy();
        }
    }

    internal static class AndroidHandlers
    {
        public static void Connect(IElementHandler handler, IElement element, IMauiContext context)
        {
            handler.SetMauiContext(context);
            handler.SetVirtualView(element);
        }

        public sealed class ApplicationHandler() : Handlers.ApplicationHandler(null,
            new CommandMapper<IApplication, Handlers.ApplicationHandler>(CommandMapper) { ["Terminate"] = (_, _, _) => AndroidDevice.Close() })
        {
            protected override object CreatePlatformElement() => Android.App.Application.Context;
        }

        public sealed class WindowHandler : Handlers.WindowHandler
        {
            protected override object CreatePlatformElement() => ApplicationModel.Platform.CurrentActivity!;
        }

        /// <summary>
        /// The page's platform view is the activity itself in this stub. MAUI's page handler builds
        /// a native view group.
        /// </summary>
        public sealed class PageHandler() : ViewHandler<IView, object>(ViewMapper)
        {
            protected override object CreatePlatformView() => ApplicationModel.Platform.CurrentActivity!;
        }

        /// <summary>The activity's services: the app's, and the device's action sheet.</summary>
        public sealed class Services(IServiceProvider services) : IKeyedServiceProvider
        {
            private static Task<string> ActionSheet(Controls.Page page, ActionSheetArguments arguments)
            {
                var choice = new TaskCompletionSource<string>();
                var buttons = arguments.Buttons.Prepend(arguments.Destruction).Append(arguments.Cancel).OfType<string>();
                AndroidDevice.Ask($"action sheet '{arguments.Title}'", buttons.ToArray(), choice.SetResult);
                return choice.Task;
            }

            public object? GetService(Type serviceType) => services.GetService(serviceType);

            public object? GetKeyedService(Type serviceType, object? serviceKey)
                => serviceKey is "Microsoft.Maui.Controls.DisplayActionSheet"
                    ? (Func<Controls.Page, ActionSheetArguments, Task<string>>)ActionSheet
                    : (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

            public object GetRequiredKeyedService(Type serviceType, object? serviceKey)
                => GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType}");
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Activity? CurrentActivity { get; private set; }

        public static Android.Content.Context AppContext => Android.App.Application.Context;

        /// <summary>
        /// Only records the activity in this stub. MAUI also registers lifecycle callbacks there,
        /// which keep CurrentActivity up to date as activities change.
        /// </summary>
        public static void Init(Activity activity, Bundle? bundle) => CurrentActivity = activity;
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Graphics.Color self)
        {
            self.ToRgba(out var r, out var g, out var b, out var a);
            return new(r, g, b, a);
        }
    }
}
