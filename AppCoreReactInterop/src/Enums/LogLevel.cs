/*
 * Severity names whose member text, such as Error, is written into script.
 */
namespace App.Core.ReactInterop.Enums;

public enum LogLevel
{
    Information,
    Debug,
    Error
}
