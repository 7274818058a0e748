// Stand-in for CommunityToolkit.Maui (not served here): the status bar and toasts, shown on the stand-in device.
using AndroidHost;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder unchanged in this stub, while the real toolkit registers its
        /// services and handlers here.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }

    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Core.Platform
{
    public static class StatusBar
    {
        public static void SetColor(Color? color)
            => Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Window.SetStatusBarColor((color ?? Colors.Black).ToAndroid());

        public static void SetStyle(StatusBarStyle style) => AndroidDevice.Show($"status bar style {style}");
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast(string text, ToastDuration duration) : IToast
    {
        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short) => new Toast(message, duration);

        public Task Show(CancellationToken token = default)
        {
            AndroidDevice.Show($"toast ({duration}): {text}");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    public class StatusBarBehavior : Behavior<Page>
    {
        public static readonly BindableProperty StatusBarColorProperty =
            BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Black);

        public static readonly BindableProperty StatusBarStyleProperty =
            BindableProperty.Create(nameof(StatusBarStyle), typeof(StatusBarStyle), typeof(StatusBarBehavior), StatusBarStyle.Default);

        public Color StatusBarColor
        {
            get => (Color)GetValue(StatusBarColorProperty);
            set => SetValue(StatusBarColorProperty, value);
        }

        public StatusBarStyle StatusBarStyle
        {
            get => (StatusBarStyle)GetValue(StatusBarStyleProperty);
            set => SetValue(StatusBarStyleProperty, value);
        }

        /// <summary>
        /// Applies the color and style only once, on attach; later changes to either property are
        /// not applied in this stub, unlike the toolkit, which updates the status bar when they
        /// change.
        /// </summary>
        protected override void OnAttachedTo(Page bindable)
        {
            base.OnAttachedTo(bindable);
            StatusBar.SetColor(StatusBarColor);
            StatusBar.SetStyle(StatusBarStyle);
        }
    }
}
