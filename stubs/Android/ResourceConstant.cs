// Stand-in for the resource ids that the Android build generates from Platforms/Android/Resources.
namespace _Microsoft.Android.Resource.Designer;

/// <summary>
/// These ids are fixed constants, whereas a real Android build generates them from the project's
/// resources.
/// </summary>
public class ResourceConstant
{
    public class Drawable
    {
        public const int ic_fensarex = 0x7f010000;
        public const int logo = 0x7f010001;
    }

    public class String
    {
        public const int app_name = 0x7f020000;
        public const int Common_Dialog_Warning = 0x7f020001;
        public const int fensarex_title = 0x7f020002;
        public const int notification_channel_description = 0x7f020003;
        public const int notification_channel_id = 0x7f020004;
        public const int secondary_channel_name = 0x7f020005;
        public const int WebView_Error_Ssl = 0x7f020006;
        public const int WebView_Input_Select = 0x7f020007;
    }

    public class Style
    {
        public const int AppTheme_AlertDialogWarning = 0x7f030000;
        public const int MainTheme = 0x7f030001;
    }
}
