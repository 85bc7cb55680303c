using System.Text;
using Microsoft.Data.Sqlite;
using Shared.Connections;
using Shared.Connections.Csv;
using Shared.DataStructures;
using Shared.PluginCore;
using SyvaNix.Context;
using SyvaNix.Definitions;
using SyvaNix.Services;
using SyvaNix.Services.Sqlite;
using Xunit;

namespace SyvaNix.Tests.Support;

/// <summary>
/// The IntegrationContext as App.OnStartup builds it (registry tables, LogService, SqliteService
/// with its system tables and one table per model), on a staging file in a temporary folder.
/// </summary>
internal sealed class StagingContext : IDisposable
{
    public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

    /// <summary>The four related CSV files in Data/Csv.</summary>
    public static readonly (string Table, string File)[] CsvTables =
        [("FIRMA", "FIRMA.csv"), ("KASY_FIRMY", "KASY_FIRMY.csv"), ("MAGAZYN", "MAGAZYN.csv"), ("KONTRAHENT", "KONTRAHENT.csv")];

    /// <summary>The file step's CSV source on Data/Csv, with its file per table.</summary>
    public static CsvConnectionConfig CsvSource(params (string Table, string File)[] files) => new()
    {
        BaseFolder = Path.Combine(DataFolder, "Csv"),
        Separator = ';',
        TableFiles = TableDataExtensions.FileNames(files)
    };

    public StagingContext()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Folder = Directory.CreateTempSubdirectory("syvanix-").FullName;
        var connectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(Folder, "SyvaNix.db") }.ToString();
        Context = new IntegrationContext
        {
            Tables = TableDataRegistry.RegisterDefinitions(),
            LogService = new LogService(),
            SqliteService = new SqliteService(connectionString)
        };
        var sqlite = Context.SqliteService;
        Assert.True(sqlite.EnsureDatabaseFileExists().IsSuccess);
        Assert.True(sqlite.EnsureSettingsTableExists().IsSuccess);
        Assert.True(sqlite.EnsureTableStatusesTableExists().IsSuccess);
        Assert.True(sqlite.EnsureRowValidatorsTableExists().IsSuccess);
        Assert.True(sqlite.EnsureRowExportErrorsTableExists().IsSuccess);
        foreach (var table in Context.Tables)
        {
            var result = sqlite.EnsureTableFromModelExists(table);
            Assert.True(result.IsSuccess, result.IsFailure ? result.Error : null);
        }
    }

    public string Folder { get; }

    public IntegrationContext Context { get; }

    public TableData Table(string name) => Context.Tables.Single(t => t.Name == name);

    /// <summary>
    /// What the wizard does once a plug-in and its source are chosen: the import context, then
    /// Initialize and, for a file plug-in, SetTables.
    /// </summary>
    public void SelectPlugin(IPlugin plugin, IConnectionConfig config, Dictionary<string, object?>? parameters = null)
    {
        Context.ImportContext.Plugin = plugin;
        Context.ImportContext.ConnectionType = plugin.ConnectionType;
        Context.ImportContext.ConnectionConfig = config;
        Context.ImportContext.Parameters = parameters ?? new Dictionary<string, object?>();
        plugin.Initialize(Context.LogService);
        (plugin as IFilePlugin)?.SetTables(Context.Tables);
    }

    /// <summary>
    /// Runs the selected plug-in for one table, as the import step hands it over.
    /// </summary>
    public TableData Execute(string tableName)
    {
        Context.ImportContext.TargetTable = Table(tableName);
        return Context.ImportContext.Plugin!.Execute(Context.ImportContext);
    }

    public IEnumerable<string> TableLogs(string tableName) => Context.LogService.GetTableLogs(tableName).Select(l => l.Text);

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}

internal static class TableDataExtensions
{
    public static object Value(this TableData table, RowData row, string column) =>
        row[table.StructureColumns.FindIndex(c => c.Key == column)];

    public static Dictionary<string, string> FileNames(params (string Table, string File)[] files) =>
        files.ToDictionary(f => f.Table, f => f.File, StringComparer.OrdinalIgnoreCase);
}
