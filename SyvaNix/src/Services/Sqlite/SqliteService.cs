using CSharpFunctionalExtensions;
using Microsoft.Data.Sqlite;
using Shared.Connections;
using Shared.Connections.MsSql;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Parameters;
using Shared.PluginCore;
using SyvaNix.Enums;

namespace SyvaNix.Services.Sqlite;

/// <summary>
/// Facade over the SQLite helper services; each one is built from the same connection string, so
/// every call here works against a single database file.
/// </summary>
public class SqliteService
{
    private readonly string _dbFilePath;
    private readonly string _connectionString;
    private readonly SqliteTableService _tableService;
    private readonly SqliteSystemService _systemService;
    private readonly SqliteRowService _rowService;
    private readonly SqlitePluginService _pluginService;
    private readonly SqliteMsSqlConfigService _msSqlConfigService;
    private readonly SqliteFileConfigService _fileConfigService;

    // Tworzenie obiektu klasy SqliteService.
    public SqliteService(string connectionString)
    {
        this._connectionString = connectionString;

        // The file path is read from Data Source so EnsureDatabaseFileExists can test for the file
        // before any connection is opened.
        var builder = new SqliteConnectionStringBuilder(connectionString);
        this._dbFilePath = builder.DataSource;

        _tableService = new SqliteTableService(connectionString);
        _rowService = new SqliteRowService(connectionString);
        _systemService = new SqliteSystemService(connectionString);
        _pluginService = new SqlitePluginService(connectionString);
        _msSqlConfigService = new SqliteMsSqlConfigService(connectionString);
        _fileConfigService = new SqliteFileConfigService(connectionString);
    }

    // Sprawdź, czy plik bazy danych istnieje; jeśli nie, utwórz go.
    public Result EnsureDatabaseFileExists()
    {
        try
        {
            if (!File.Exists(this._dbFilePath))
            {
                // The connection is disposed at once; SQLite creates the file on open, and that
                // side effect is all this needs.
                using var connection = SqliteConnectionService.OpenConnection(this._connectionString);
                // Otwarcie połączenia tworzy plik bazy danych.
            }
            return Result.Success();
        }
        catch (Exception ex)
        {
            // Failures come back as a Result whose message is the localized prefix followed by the
            // exception text; nothing is rethrown.
            return Result.Failure(string.Format(SyvaNix.Properties.Resources.SqliteService_EnsureDatabaseFileExists, this._dbFilePath) + ex.Message);
        }
    }

    public Result ExecuteVacuum()
    {
        return _systemService.ExecuteVacuum();
    }

    /// <summary>
    /// Returns true if a table with the given name exists in the database.
    /// </summary>
    public bool DoesTableExist(string tableName)
    {
        return _tableService.DoesTableExist(tableName);
    }

    public Result EnsureTableFromModelExists(TableData table)
    {
        // Only the table name is checked, so an existing table whose columns differ from the model
        // is kept as it is.
        return _tableService.DoesTableExist(table.Name)
            ? Result.Success()
            : CreateTableFromModel(table);
    }

    /// <summary>
    ///     Creates a new SQL table based on the given TableData.
    /// </summary>
    public Result CreateTableFromModel(TableData table)
    {
        return _tableService.CreateTableFromModel(table);
    }

    /// <summary>
    /// Drops the given table if it exists.
    /// </summary>
    public Result DropTable(string tableName)
    {
        return _tableService.DropTable(tableName);
    }

    /// <summary>
    /// Clears the contents of the table (all rows are deleted).
    /// </summary>
    public Result ClearTable(string tableName)
    {
        return _tableService.ClearTable(tableName);
    }

    /// <summary>
    /// Returns true if the given table has at least one row.
    /// </summary>
    public bool TableHasRows(string tableName)
    {
        return _tableService.TableHasRows(tableName);
    }

    /// <summary>
    /// Inserts new rows into the table, clearing existing data, row validators and export errors first.
    /// </summary>
    /// <param name="table">TableData containing the rows to save.</param>
    public Result InsertRows(TableData table)
    {
        var result = ClearRows(table);
        if (result.IsFailure)
        {
            return result;
        }

        // Rows are saved only after every cleanup step has succeeded.
        return _rowService.SaveTableRows(table);
    }

    /// <summary>
    /// Clears the table's existing data, row validators and export errors.
    /// </summary>
    public Result ClearRows(TableData table)
    {
        // Order matters: the data rows are cleared first, then the validators and export errors
        // tied to the table, so no stale messages point at rows that are gone. The first failure
        // stops the sequence and later steps do not run, so a failure partway can leave rows
        // deleted while old validators or errors remain.
        var result = ClearTable(table.Name);
        if (result.IsFailure)
        {
            return result;
        }

        result = this._systemService.DeleteRowValidatorsForTable(table.Name);
        if (result.IsFailure)
        {
            return result;
        }

        return this._systemService.DeleteRowExportErrorsForTable(table.Name);
    }

    /// <summary>
    /// Deletes rows from the table matching any of the provided dictionaries.
    /// </summary>
    public Result RemoveRows(TableData table, IEnumerable<IDictionary<string, object>> rowsToDelete)
    {
        return _rowService.DeleteRows(table.Name, rowsToDelete);
    }

    /// <summary>
    /// Deletes the given rows, then updates rows in the specified table based on the provided dictionaries.
    /// </summary>
    /// <param name="table">The TableData instance that includes at least its name.</param>
    /// <param name="rowsModified">Dictionaries containing updated column values.</param>
    /// <param name="rowsDeleted">Dictionaries describing rows to delete.</param>
    /// <returns>A Result indicating success or failure.</returns>
    public Result UpdateRows(TableData table, IEnumerable<IDictionary<string, object>> rowsModified,
        IEnumerable<IDictionary<string, object>>? rowsDeleted = null)
    {
        // Deletes run before updates; if the delete fails, no update is attempted. A null or empty
        // delete list is skipped.
        if (rowsDeleted != null && rowsDeleted.Any())
        {
            var deletedResult = RemoveRows(table, rowsDeleted);
            if (deletedResult.IsFailure)
            {
                return deletedResult;
            }
        }

        // A null or empty modified list counts as success even when nothing was deleted.
        if (rowsModified != null && rowsModified.Any())
        {
            return this._rowService.UpdateRows(table, rowsModified);
        }

        return Result.Success();
    }

    public Result MarkRowsAsNotMapped(TableData table)
    {
        return this._rowService.MarkRowsAsNotMapped(table);
    }

    /// <summary>
    /// Loads the rows of a SQL table.
    /// </summary>
    public Result<List<List<object>>> LoadTableRows(string tableName)
    {
        return _rowService.LoadTableRows(tableName);
    }

    public Result<Dictionary<RowStatus, int>> GetRowCountGroupedByStatus(string tableName)
    {
        return _rowService.GetRowCountGroupedByStatus(tableName);
    }

    /// <summary>
    /// The query text is passed through as given; the table name goes alongside it.
    /// </summary>
    public Result<List<Dictionary<string, object>>> GetExportRows(string query, string tableName)
    {
        return this._rowService.GetExportRows(query, tableName);
    }

    public Result<List<Dictionary<string, object>>> ExecuteQuery(string query)
    {
        return _rowService.ExecuteQuery(query);
    }

    // Metoda sprawdzająca, czy tabela Settings istnieje.
    public bool DoesSettingsTableExists()
    {
        // The name must match the one used by the creation and clearing methods below.
        return DoesTableExist("Settings");
    }

    // Ensures that the Settings table exists.
    public Result EnsureSettingsTableExists()
    {
        // Each Ensure method creates its table only when it is missing, so it can be called
        // repeatedly without recreating or emptying the table.
        return DoesTableExist("Settings")
            ? Result.Success()
            : _systemService.CreateSettingsTable();
    }

    // Ensures that the TableStatuses table exists.
    public Result EnsureTableStatusesTableExists()
    {
        return DoesTableExist("TableStatuses")
            ? Result.Success()
            : _systemService.CreateTableStatuses();
    }

    // Saves the table status of the given table.
    public Result SaveTableStatuses(TableData table)
    {
        return _systemService.SaveTableStatuses(table);
    }

    // Loads table statuses for the given list of tables.
    public Result LoadTableStatuses(List<TableData> tables)
    {
        return _systemService.LoadTableStatuses(tables);
    }

    // Saves a TableStatus for a given table.
    public Result SaveTableStatus(string tableName, TableStatus status)
    {
        return _systemService.SaveTableStatus(tableName, status);
    }

    // Loads a TableStatus for a given table.
    public Result<TableStatus> LoadTableStatus(string tableName)
    {
        return _systemService.LoadTableStatus(tableName);
    }

    // Loads all table statuses.
    public Result<Dictionary<string, TableStatus>> LoadAllTableStatuses()
    {
        return _systemService.LoadAllTableStatuses();
    }

    // Removes all rows from the Settings table.
    public Result ClearSettings()
    {
        // A missing Settings table counts as already empty and returns success rather than
        // failing.
        return DoesTableExist("Settings")
            ? _tableService.ClearTable("Settings")
            : Result.Success();
    }

    // Removes all rows from the TableStatuses table.
    public Result ClearAllTableStatuses()
    {
        // Like ClearSettings, a missing TableStatuses table returns success.
        return DoesTableExist("TableStatuses")
            ? _tableService.ClearTable("TableStatuses")
            : Result.Success();
    }

    // Ensures that the RowValidators table exists.
    public Result EnsureRowValidatorsTableExists()
    {
        return DoesTableExist("RowValidators")
            ? Result.Success()
            : _systemService.CreateRowValidatorsTable();
    }

    // Ensures that the RowExportErrors table exists.
    public Result EnsureRowExportErrorsTableExists()
    {
        return DoesTableExist("RowExportErrors")
            ? Result.Success()
            : _systemService.CreateRowExportErrorsTable();
    }

    // Saves the MsSqlConnectionConfig in the database, optionally saving password.
    public Result SaveMsSqlConnectionConfig(bool import, MsSqlConnectionConfig config, bool persistPassword)
    {
        // The import flag chooses which of the two stored configurations, import or export side,
        // is written; Load uses the same flag to read it back.
        return _msSqlConfigService.Save(import, config, persistPassword);
    }

    public Result<MsSqlConnectionConfig> LoadMsSqlConnectionConfig(bool import)
    {
        return _msSqlConfigService.Load(import);
    }

    // Saves the file connection config.
    public Result SaveFileConnectionConfig(BaseFileConnectionConfig config)
    {
        return _fileConfigService.Save(config);
    }

    // Loads the file connection config for a given connection type.
    public Result<BaseFileConnectionConfig> LoadFileConnectionConfig(ConnectionType connectionType)
    {
        // Configurations are looked up by connection type, so each file source type keeps its own
        // saved settings.
        return _fileConfigService.Load(connectionType);
    }

    public Result SaveParameter(string key, string value)
    {
        return _systemService.SaveParameter(key, value);
    }

    public Result<string> LoadParameter(string key)
    {
        return _systemService.LoadParameter(key);
    }

    public Result SaveParameterDefinition(ParameterDefinition definition)
    {
        return _systemService.SaveParameterDefinition(definition);
    }

    public Result<List<ParameterDefinition>> LoadAllParameterDefinitions()
    {
        return _systemService.LoadAllParameterDefinitions();
    }


    /// <summary>
    /// The wizard step is stored so LoadStep can restore it.
    /// </summary>
    public Result SaveStep(WizardStep step)
    {
        return _systemService.SaveStep(step);
    }

    public Result<WizardStep> LoadStep()
    {
        return _systemService.LoadStep();
    }

    /// <summary>
    /// Clears only export errors; the rows and validators of the table stay untouched, unlike
    /// InsertRows.
    /// </summary>
    public Result DeleteRowExportErrorsForTable(TableData table)
    {
        return _systemService.DeleteRowExportErrorsForTable(table.Name);
    }

    public Result SavePlugin(IPlugin plugin)
    {
        return _pluginService.SavePlugin(plugin);
    }

    public Result<IPlugin> LoadPlugin()
    {
        return _pluginService.LoadPlugin();
    }
}
