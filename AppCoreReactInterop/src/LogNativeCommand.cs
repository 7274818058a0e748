/*
 * Builds a JavaScript call to window.onLogNative carrying the level name, the message and any
 * exception text.
 */
using App.Core.ReactInterop.Contracts;
using App.Core.ReactInterop.Enums;

namespace App.Core.ReactInterop;

public class LogNativeCommand : ICommand
{
    public required LogLevel LogLevel { get; set; }
    public required string Message { get; set; }
    public Exception? Exception { get; set; }

    public string Evaluate() 
    {
        // Without an exception the handler receives the bare undefined literal rather than a
        // quoted string.
        var exceptionValue = "undefined";
        if (Exception != null)
        {
            exceptionValue = $"'{Exception.ToString().Replace("\\", "\\\\").Replace("'", "\\'").Replace(Environment.NewLine, " ")}'";
        }

        // The typeof guard means nothing runs when the page defines no such handler.
        return $"if (typeof window.onLogNative === \"function\") window.onLogNative('{LogLevel}', '{Message.Replace("\\", "\\\\").Replace("'", "\\'").Replace(Environment.NewLine, " ")}', {exceptionValue});";
    }
}
