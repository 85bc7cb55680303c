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
    /// Replaces the staged rows of the table with table.Rows.
    /// </summary>
    public Result SaveImportedRows(TableData table)
    {
        return LogFailure(table, _integrationContext.SqliteService.InsertRows(table));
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
