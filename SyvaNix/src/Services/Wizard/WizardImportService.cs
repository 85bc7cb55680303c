using CSharpFunctionalExtensions;
using Shared.DataStructures;
using Shared.Enums;
using SyvaNix.Context;

namespace SyvaNix.Services.Wizard;

/// <summary>
/// Runs the selected plugin for one table at a time, on the import context filled by the earlier
/// wizard steps (plugin, connection and parameters).
/// </summary>
public class WizardImportService
{
    private readonly IntegrationContext _integrationContext;

    public WizardImportService(IntegrationContext integrationContext)
    {
        _integrationContext = integrationContext;
    }

    public bool CheckExsistTable(TableData table)
    {
        return _integrationContext.ImportContext.Plugin!.CheckExistTable(table.Name!);
    }

    /// <summary>
    /// Rows end up in table.Rows. A null result from the plugin, a table left in Error or an
    /// exception counts as a failure; on success the table is Loaded with its row count.
    /// </summary>
    public Result Import(TableData table)
    {
        try
        {
            _integrationContext.ImportContext.TargetTable = table;
            var result = _integrationContext.ImportContext.Plugin!.Execute(_integrationContext.ImportContext);
            if (result == null)
            {
                return ImportFailure(table, "Wtyczka nie zwróciła danych tabeli");
            }
            if (table.TableStatus == TableStatus.Error)
            {
                return ImportFailure(table, "Wczytywanie tabeli zakończyło się błędem");
            }

            table.ImportedRows = table.Rows.Count;
            table.TableStatus = TableStatus.Loaded;
            _integrationContext.LogService.AddTableLog(LogLevel.Info, $"Wczytano wierszy: {table.ImportedRows}", table);
            return Result.Success();
        }
        catch (Exception ex)
        {
            return ImportFailure(table, ex.Message);
        }
    }

    private Result ImportFailure(TableData table, string error)
    {
        _integrationContext.LogService.AddTableLog(LogLevel.Error, error, table);
        return Result.Failure(error);
    }
}
