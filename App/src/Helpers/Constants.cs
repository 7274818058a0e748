/*
 * Shared constants, including the URL marker for external opening and URI scheme names.
 */
namespace App.Helpers;

public static class Constants
{
  /// <summary>
  /// Matched case-insensitively anywhere in a WebView URL to open it externally.
  /// </summary>
  public const string OpenExternal = "openexternal=true";

  public const int PushNotificationRegisterTimeoutMs = 5000;

  public const int RatingPopupFrequency = 10;
}

public static class UriSchemes
{
  public const string WhatsApp = "whatsapp";

  public const string MailTo = "mailto";
}
