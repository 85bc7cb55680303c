using CSharpFunctionalExtensions;
using Shared.DataStructures;
using Shared.Enums;
using SyvaNix.Context;
using SyvaNix.Services.Export;

namespace SyvaNix.Services.Wizard;

/// <summary>
/// Exports one table at a time to the target database and writes the outcome of every row back to
/// the staging file, so tables exported later can join on idExport.
/// </summary>
public class WizardExportService
{
    private readonly IntegrationContext _integrationContext;

    /// <summary>
    /// Receives (processed rows, all rows) while a table is exported.
    /// </summary>
    public Action<int, int>? _progressReporter;

    public WizardExportService(IntegrationContext integrationContext)
    {
        _integrationContext = integrationContext;
    }

    /// <summary>
    /// Runs off the calling thread. The table ends Error when the export could not run at all;
    /// otherwise its status follows the row statuses saved in the staging file.
    /// </summary>
    public Task Export(TableData table)
    {
        return Task.Run(() =>
        {
            try
            {
                ExportTable(table);
            }
            catch (Exception ex)
            {
                table.TableStatus = TableStatus.Error;
                _integrationContext.LogService.AddTableLog(LogLevel.Error, $"Błąd eksportu tabeli: {ex.Message}", table);
            }
        });
    }

    private void ExportTable(TableData table)
    {
        var exportContext = _integrationContext.ExportContext;
        exportContext.ExportTable = table;
        var exportService = CreateExportService();
        exportService.SetProgressReporter(_progressReporter!);

        var (resultExportedRows, isDataGeneratorSuccess) = exportService.Export(exportContext);
        if (isDataGeneratorSuccess != null)
        {
            table.TableStatus = isDataGeneratorSuccess.Value ? TableStatus.Exported : TableStatus.ExportedWithErrors;
            return;
        }
        if (resultExportedRows.IsFailure)
        {
            table.TableStatus = TableStatus.Error;
            _integrationContext.LogService.AddTableLog(LogLevel.Error, $"Błąd eksportu tabeli {resultExportedRows.Error}", table);
            return;
        }

        var rows = resultExportedRows.Value.Select(row =>
        {
            var values = new Dictionary<string, object>
            {
                ["idLocal"] = row.IdLocal,
                ["idExport"] = row.IdExport!,
                ["RowStatus"] = row.RowStatus,
                // An empty message replaces the error of a row rejected on an earlier run.
                ["ExportError"] = row.ExportError ?? string.Empty
            };
            return (IDictionary<string, object>)values;
        }).ToList();
        var updateResult = _integrationContext.SqliteService.UpdateRows(table, rows);
        if (updateResult.IsFailure)
        {
            table.TableStatus = TableStatus.Error;
            _integrationContext.LogService.AddTableLog(LogLevel.Error, updateResult.Error, table);
            return;
        }

        var countsResult = _integrationContext.SqliteService.GetRowCountGroupedByStatus(table.Name!);
        if (countsResult.IsFailure)
        {
            table.TableStatus = TableStatus.Error;
            _integrationContext.LogService.AddTableLog(LogLevel.Error, countsResult.Error, table);
            return;
        }
        int Count(params RowStatus[] statuses) => statuses.Sum(s => countsResult.Value.GetValueOrDefault(s));

        table.ExportedRows = Count(RowStatus.Exported, RowStatus.ExportedWithWarning);
        if (Count(RowStatus.ExportedError, RowStatus.ExportedWithWarningError) > 0)
            table.TableStatus = TableStatus.ExportedWithErrors;
        else if (Count(RowStatus.ExportedFilteredOut, RowStatus.ExportedWithWarningFilteredOut) > 0)
            table.TableStatus = TableStatus.ExportedPartially;
        else
            table.TableStatus = table.ExportedRows > 0 ? TableStatus.Exported : TableStatus.NoRowsExported;
    }

    /// <summary>
    /// Runs the plugin's cleanup queries on the target database once every table is exported.
    /// </summary>
    public Result PostExportCleanup()
    {
        try
        {
            var commands = _integrationContext.ImportContext.Plugin!.BuildPostExportCleanupQueries(_integrationContext.ImportContext);
            return CreateExportService().PostExportCleanup(_integrationContext.ExportContext, commands);
        }
        catch (Exception ex)
        {
            return Result.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Records the source application for the exported company in the target database.
    /// </summary>
    public Result SaveExportInfo()
    {
        return IntegrationInfoService.Save(_integrationContext);
    }

    private ExportService CreateExportService()
    {
        var exportService = new ExportService();
        exportService.SetLogService(_integrationContext.LogService);
        return exportService;
    }
}
