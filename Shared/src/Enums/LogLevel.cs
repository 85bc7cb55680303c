/*
 * Severity levels passed to the log service with import and table entries.
 */
namespace Shared.Enums
{
    public enum LogLevel
    {
        Info,
        Success,
        Warning,
        Error,
        Critical
    }
}
