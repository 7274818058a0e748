using App.Core.ReactInterop;
using App.Core.ReactInterop.Enums;
using App.Helpers;

namespace App.Partials
{
    public class Logger
    {
        public static void LogError(string message, Exception exception = null)
        {
            Log(LogLevel.Error, message, exception);
        }

        public static void LogInformation(string message)
        {
            Log(LogLevel.Information, message);
        }

        private static void Log(LogLevel logLevel, string message, Exception ex = null)
        {
            try
            {
                JavaScriptCommunication.ExecuteJavascript(new LogNativeCommand { LogLevel = logLevel, Message = message, Exception = ex });
            }
            catch (Exception)
            {
                // javascript execution is sometimes racy, so we just swallow the error
                // because we don't want to crash the app
            }
        }
    }
}
