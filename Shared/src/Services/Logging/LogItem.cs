/*
 * Immutable log entry that pairs message text with its level; ToString returns only the text.
 */
using Shared.Enums;

namespace Shared.Services.Logging;

public class LogItem
{
    public string Text { get; }
    public LogLevel Level { get; }

    public LogItem(string text, LogLevel level)
    {
        Text = text;
        Level = level;
    }

    public override string ToString() => Text;
}
