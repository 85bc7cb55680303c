using CSharpFunctionalExtensions;
using Shared.DataStructures;
using Shared.Enums;
using SyvaNix.Context;

namespace SyvaNix.Services.Wizard;

/// <summary>
/// Writes imported rows and table statuses to the staging SQLite file; a failure is logged on the
/// table and returned.
/// </summary>
public class WizardSaveService
{
    private readonly IntegrationContext _integrationContext;

    public WizardSaveService(IntegrationContext integrationContext)
    {
        _integrationContext = integrationContext;
    }

    /// <summary>
    /// Replaces the staged rows of the table with table.Rows. A table imported with no rows has its
    /// staged rows only cleared (InsertRows refuses an empty table), so it stays Loaded with none.
    /// </summary>
    public Result SaveImportedRows(TableData table)
    {
        var sqliteService = _integrationContext.SqliteService;
        return LogFailure(table, table.Rows.Count == 0 ? sqliteService.ClearRows(table) : sqliteService.InsertRows(table));
    }

    public Result SaveTable(TableData table)
    {
        return LogFailure(table, _integrationContext.SqliteService.SaveTableStatuses(table));
    }

    private Result LogFailure(TableData table, Result result)
    {
        if (result.IsFailure)
        {
            _integrationContext.LogService.AddTableLog(LogLevel.Error, result.Error, table);
        }
        return result;
    }
}
