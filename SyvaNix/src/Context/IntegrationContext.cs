/*
 * Holds the state shared across an integration run: the loaded tables, the import and export
 * contexts, logging and SQLite access.
 */
using Shared.DataStructures;
using Shared.PluginCore;
using Shared.Services.Logging;
using SyvaNix.Services.Export;
using SyvaNix.Services.Sqlite;

namespace SyvaNix.Context;

public class IntegrationContext
{
    public List<TableData> Tables { get; set; } = [];
    public PluginExecutionContext ImportContext { get; set; } = new PluginExecutionContext();
    /// <summary>
    /// Has no default, so it stays null until assigned.
    /// </summary>
    public ILogService LogService { get; set; }
    public ExportContext ExportContext { get; set; } = new ExportContext();
    public SqliteService SqliteService { get; set; }
}
