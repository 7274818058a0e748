// Stand-in for the Android answer of System.OperatingSystem: the device's API level. Shadows the
// framework's type (CS0436) in the stand-in build only.
namespace System;

public static class OperatingSystem
{
    public static bool IsAndroidVersionAtLeast(int major) => (int)Android.OS.Build.VERSION.SdkInt >= major;
}
