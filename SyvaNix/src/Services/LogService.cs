/*
 * Collects an import run's log lines in memory: every line goes into one import-wide queue, and
 * table logs also go into a per-table list keyed by table name. AddLog formats each line,
 * optionally shows a message box and mirrors the line to the shared logger. It then raises
 * LogChanged, unless SuspendLogChanged is in effect, in which case the notification is held until
 * ResumeLogChanged replays it once per distinct target and table. Readers get array snapshots, and
 * the clear methods empty the two stores separately.
 */
using System.Collections.Concurrent;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Helpers;
using Shared.Services.Logging;
using SyvaNix.Helpers;

namespace SyvaNix.Services;

public class LogService : ILogService
{
    public event Action<LogTarget, TableData?> LogChanged;

    private readonly ConcurrentQueue<LogItem> _importLogs = new();
    private readonly ConcurrentDictionary<string, List<LogItem>> _tableLogs = new();
    private readonly List<(LogTarget Target, TableData? Table)> pendingLogChanged = new();

    private bool suspendLogChanged = false;

    public void SuspendLogChanged()
    {
        suspendLogChanged = true;
    }

    public void ResumeLogChanged()
    {
        suspendLogChanged = false;
        // With no handler attached, the pending entries are kept rather than cleared, so a later
        // resume with a subscriber still delivers them.
        if (LogChanged != null && pendingLogChanged.Count > 0)
        {
            var changes = new List<(LogTarget Target, TableData? Table)>(pendingLogChanged);
            pendingLogChanged.Clear();
            // Repeated (target, table) pairs collapse by tuple equality, so many lines for one
            // table raise one event; HashSet keeps no set order, so events need not follow the
            // order the logs were added.
            var distinctChanges = new HashSet<(LogTarget, TableData?)>(changes);
            
            // Wywołaj zdarzenie dla każdej unikalnej operacji.
            foreach (var change in distinctChanges)
            {
                var (target, table) = change;
                LogChanged.Invoke(target, table);
            }
        }
    }

    #region Dodawanie nowych logów

    public void AddImportLog(LogLevel level, string message, bool showMessageBox = false)
        => AddLog(LogTarget.Import, level, message, null, showMessageBox);

    public void AddTableLog(LogLevel level, string message, TableData table, bool showMessageBox = false)
        => AddLog(LogTarget.Table, level, message, table, showMessageBox);

    public void AddLog(LogTarget target, LogLevel level, string message, TableData table = null, bool showMessageBox = false)
    {
        if (showMessageBox)
        {
            ShowMessageBox(level, message);
        }

        // Table logs need a non-null table here; with Position 3 and Name FIRMA, a line reads
        // "14:03:22 | level text | 3 | FIRMA | message", and import logs omit the middle part.
        var tablePart = target == LogTarget.Table ? $"{table.Position} | {table.Name} | " : string.Empty;
        var logLevelString = LocalizationHelper.GetLogLevelDisplayText(level);
        var line = $"{DateTime.Now:HH:mm:ss} | {logLevelString} | {tablePart}{message}";

        var logItem = new LogItem(line, level);
        // Table logs also land in the import queue, so GetImportLogs returns the combined history.
        _importLogs.Enqueue(logItem);
        
        // A table with an empty name is still logged to the queue and the logger but gets no
        // per-table entry.
        if (target == LogTarget.Table && !string.IsNullOrEmpty(table.Name))
        {
            AddTableLog(table.Name, logItem);
        }

        LogToLogger(level, line);

        if (suspendLogChanged)
        {
            pendingLogChanged.Add((target, table));
        }
        else
        {
            LogChanged?.Invoke(target, table);
        }
    }

    private void ShowMessageBox(LogLevel level, string message)
    {
        // A level matched by no case shows no message box.
        switch (level)
        {
            case LogLevel.Info:
            case LogLevel.Success:
                MessageHelper.ShowInfo(message);
                break;
            case LogLevel.Warning:
                MessageHelper.ShowWarning(message);
                break;
            case LogLevel.Error:
            case LogLevel.Critical:
                MessageHelper.ShowError(message);
                break;
        }
    }

    private void AddTableLog(string tableName, LogItem item)
    {
        // The check-then-add is not atomic despite the concurrent dictionary; adds to the inner
        // List are locked on that list.
        if (_tableLogs.TryGetValue(tableName, out var logs))
        {
            lock (logs) { logs.Add(item); }
        }
        else
        {
            _tableLogs[tableName] = new List<LogItem> { item };
        }
    }

    private void LogToLogger(LogLevel level, string line)
    {
        // Success is written at Info level and Critical at Error level.
        switch (level)
        {
            case LogLevel.Info:
            case LogLevel.Success: LoggerHelper.Logger.Info(line); break;
            case LogLevel.Warning: LoggerHelper.Logger.Warn(line); break;
            case LogLevel.Error:
            case LogLevel.Critical: LoggerHelper.Logger.Error(line); break;
        }
    }
    #endregion

    #region Pobieranie logów

    public IEnumerable<LogItem> GetImportLogs() => _importLogs.ToArray();
    
    public IEnumerable<LogItem> GetTableLogs(string tableName)
    {
        // Returns a snapshot copy, so later additions do not show up in what the caller holds.
        if (!_tableLogs.TryGetValue(tableName, out var logs)) return new List<LogItem>();
        lock (logs) { return logs.ToArray(); }
    }

    #endregion

    #region Czyszczenie logów

    public void ClearImportLogs()
    {
        // Drains the import queue only and leaves the per-table lists untouched.
        while (_importLogs.TryDequeue(out _)) { }
    }

    public void ClearAllTableLogs() => _tableLogs.Clear();

    /// <summary>
    /// Stores the caller's list itself, not a copy, so later changes the caller makes to it show up
    /// in this table's log.
    /// </summary>
    public void SetTableLogs(string tableName, List<LogItem> logs) => _tableLogs[tableName] = logs;
    #endregion Czyszczenie logów
}
