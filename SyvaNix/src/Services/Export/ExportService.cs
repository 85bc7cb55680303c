/*
 * Sends one export run to an API exporter, an MS SQL exporter or a data generator, then writes a
 * per-table summary to the log. Export first checks the context's ExportType, then whether the
 * table names a data generator class. The log service must be set before Export, because every
 * path writes its summary through it. Only the MS SQL exporter is handed the log service and
 * progress reporter. PostExportCleanup reuses the MS SQL exporter to run follow-up queries on a
 * fresh connection.
 */
using CSharpFunctionalExtensions;
using Shared.Enums;
using Shared.Services.Logging;
using System;
using System.Collections.Generic;
using SyvaNix.Enums;
using SyvaNix.Properties;
using SyvaNix.Services.Export.Api;
using SyvaNix.Services.Export.DataGenerator;
using SyvaNix.Services.Export.MsSql;

namespace SyvaNix.Services.Export
{
    public class ExportService
    {
        private readonly MsSqlTableDataExporter _msSqlExporter;
        private readonly ApiTableDataExporter _apiExporter;
        /// <summary>
        /// Left null until SetLogService runs, and both summary methods dereference it.
        /// </summary>
        private ILogService _logService = null!;
        /// <summary>
        /// May stay null, so each call goes through ?.Invoke; it is passed to the MS SQL exporter
        /// as it stands.
        /// </summary>
        private Action<int, int>? _progressReporter;

        public ExportService()
        {
            _msSqlExporter = new MsSqlTableDataExporter();
            _apiExporter = new ApiTableDataExporter();
        }

        public void SetLogService(ILogService logService)
        {
            _logService = logService;
        }

        public void SetProgressReporter(Action<int, int> progressReporter)
        {
            _progressReporter = progressReporter;
        }

        /// <summary>
        /// For the API and MS SQL paths the flag stays null; for the data generator path the row
        /// result stays null and the flag carries the generator's outcome.
        /// </summary>
        public (Result<List<ExportedRow>> ResultExportedRows, bool? IsDataGeneratorSuccess) Export(ExportContext context)
        {
            Result<List<ExportedRow>> resultExportedRows = null;
            bool? isDataGeneratorSuccess = null;
            if (context.ExportType == ExportType.Api)
            {
                resultExportedRows = _apiExporter.Export(context);
                LogExportSummary(context, resultExportedRows.Value);
                
                return (resultExportedRows, isDataGeneratorSuccess);
            }

            // The MS SQL exporter gets the current log service and reporter again on each call, so
            // Set calls made between exports take effect.
            if (context.ExportTable.DataGeneratorClassName == null)
            {
                _msSqlExporter.SetLogService(_logService);
                _msSqlExporter.SetProgressReporter(_progressReporter);
                resultExportedRows = _msSqlExporter.Export(context);
                // A failed result goes back unchanged and no summary is logged for it.
                if (resultExportedRows.IsFailure)
                {
                    return (resultExportedRows, isDataGeneratorSuccess);
                }
                LogExportSummary(context, resultExportedRows.Value);
                return (resultExportedRows, isDataGeneratorSuccess);
            }
            // The generator reports no progress of its own, so progress jumps from 0 of 1 to 1 of
            // 1 around the single Run call.
            _progressReporter?.Invoke(0, 1);
            var result = DataGeneratorRunner.Run(context);
            _progressReporter?.Invoke(1, 1);
            LogExportSummaryForDataGenerator(context, result);
            return (resultExportedRows, result.IsSuccess ? true : false);
        }

        /// <summary>
        /// Example: 10 rows with 7 Exported, 2 ExportedFilteredOut and 1
        /// ExportedWithWarningFilteredOut have no errors, so the Success text gets 3 filtered, 1
        /// empty-cache and 10 total, and the FilteredOut text is appended with the same numbers.
        /// </summary>
        private void LogExportSummary(ExportContext context, List<ExportedRow> exportedRows)
        {
            var message = string.Empty;
            var logLevel = LogLevel.Info;

            var totalRows = exportedRows.Count;
            var successCreate = 0;
            var errorCreate = 0;
            var successUpdate = 0;
            var errorUpdate = 0;
            var filteredOutByCondition = 0;
            var filteredOutByEmptyResponseCache = 0;

            for (var i = 0; i < exportedRows.Count; i++)
            {
                var rowStatus = exportedRows[i].RowStatus;

                // Statuses outside these six cases count only toward totalRows.
                switch (rowStatus)
                {
                    case RowStatus.Exported:
                        successCreate++;
                        break;

                    case RowStatus.ExportedError:
                        errorCreate++;
                        break;

                    case RowStatus.ExportedWithWarning:
                        successUpdate++;
                        break;

                    case RowStatus.ExportedWithWarningError:
                        errorUpdate++;
                        break;

                    case RowStatus.ExportedFilteredOut:
                        filteredOutByCondition++;
                        break;

                    case RowStatus.ExportedWithWarningFilteredOut:
                        filteredOutByEmptyResponseCache++;
                        break;
                }
            }

            // Any ExportedError or ExportedWithWarningError row switches to the Error text and
            // level, which splits the success and error totals into their plain and with-warning
            // parts.
            if (errorCreate + errorUpdate == 0)
            {
                message = string.Format(Resources.ExportService_LogExportSummary_Success, context.ExportTable.Name, filteredOutByCondition + filteredOutByEmptyResponseCache, filteredOutByEmptyResponseCache, totalRows);
            }
            else
            {
                logLevel = LogLevel.Error;
                message = string.Format(Resources.ExportService_LogExportSummary_Error, context.ExportTable.Name, totalRows, successCreate + successUpdate, successCreate, successUpdate, errorCreate + errorUpdate, errorCreate, errorUpdate);
            }

            // Filtered rows add a second sentence, joined by a space, to whichever summary was
            // chosen.
            if (filteredOutByCondition > 0 || filteredOutByEmptyResponseCache > 0)
            {
                var filteredOut = filteredOutByCondition + filteredOutByEmptyResponseCache;
                message += " " + string.Format(Resources.ExportService_LogExportSummary_FilteredOut, context.ExportTable.Name, filteredOut, filteredOutByEmptyResponseCache, totalRows);
            }
            
            _logService.AddTableLog(logLevel, message, context.ExportTable);
        }

        private void LogExportSummaryForDataGenerator(ExportContext context, Result result)
        {
            var message = string.Empty;
            var logLevel = LogLevel.Info;
            if (result.IsSuccess)
            {
                message = string.Format(Resources.ExportService_LogExportSummary_DataGenerator_Success, context.ExportTable.Name);

            }
            else
            {
                logLevel = LogLevel.Error;
                message = string.Format(Resources.ExportService_LogExportSummary_DataGenerator_Error, context.ExportTable.Name, result.Error);
            }
            _logService.AddTableLog(logLevel, message, context.ExportTable);
        }

        /// <summary>
        /// Opens its own MS SQL connection from the context's config, which must be non-null, and
        /// disposes it on return; the empty response cache is thrown away afterwards.
        /// </summary>
        public Result PostExportCleanup(ExportContext context, List<Shared.DataStructures.ExportQuery.ExportQueryCommand>? commands)
        {
            using var connection = Shared.Connections.MsSql.MsSqlConnectionService.OpenConnection(context.MsSqlConnectionConfig!);
            var responseCache = new List<Dictionary<string, object?>>();
            var result = _msSqlExporter.ExecuteExportQueries(connection, context, commands, responseCache);

            return result;
        }
    }
}
