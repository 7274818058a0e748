/*
 * Builds a JavaScript console.error call, escaping backslashes, quotes and line breaks so the
 * message stays one literal.
 */
using App.Core.ReactInterop.Contracts;

namespace App.Core.ReactInterop;

public class ConsoleCommand : ICommand
{
    public required string Message { get; set; }

    public string Evaluate() => $"console.error('{Message.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n")}');";
}
