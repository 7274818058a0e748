/*
 * Builds a window.showReactNotification call with the escaped message as a string literal and the
 * flag as lowercase true or false.
 */
using App.Core.ReactInterop.Contracts;

namespace App.Core.ReactInterop;

public class ShowReactNotificationCommand : ICommand
{
    public required string Message;
    public required bool IsSuccess;

    public string Evaluate() => $"window.showReactNotification('{Message.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n")}',{IsSuccess.ToString().ToLower()});";
}
