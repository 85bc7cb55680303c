/*
 * Checks a built row map for required columns left empty and reports them in one log entry per
 * row. A column is required when its schema entry is non-nullable and has no SQL default, and a
 * definition with no matching schema column is never required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.DataStructures;
using Shared.Enums;
using Shared.PluginCore.Helpers.Processing;
using Shared.Services.Logging;

namespace Shared.PluginCore.Helpers.Processing;

/// <summary>
/// Logika walidacji wierszy CSV.
/// </summary>
public sealed class CsvRowValidator
{
    private readonly ILogService _logService;

    internal CsvRowValidator(ILogService logService)
    {
        _logService = logService;
    }

    public void ValidateRequiredColumns(TableData tableData, List<FileColumnType> columnDefinitions, Dictionary<string, object> valueMap, int lineIndex)
    {
        var missingColumns = new List<string>();
        foreach (var columnDefinition in columnDefinitions)
        {
            // Linear lookup that ignores case; when no key matches, the default pair's Value is
            // null.
            var columnType = tableData.StructureColumns
                .FirstOrDefault(sc => string.Equals(sc.Key, columnDefinition.ColumnTarget, StringComparison.OrdinalIgnoreCase)).Value;

            bool isRequired = columnType != null && !columnType.IsNullable;
            // Skip validation for columns with SQL default values
            if (columnType?.DefaultValue != null) continue;

            if (isRequired && CsvDefaultValueResolver.IsValueEmpty(valueMap.GetValueOrDefault(columnDefinition.ColumnTarget)))
            {
                missingColumns.Add(columnDefinition.ColumnTarget);
            }
        }

        if (missingColumns.Count > 0)
        {
            // All missing names of the row go into one entry, e.g. KOD, NAZWA; no exception is
            // thrown.
            _logService.AddTableLog(LogLevel.Error, $"Wiersz {lineIndex}: brakujące wartości w wymaganych kolumnach: {string.Join(", ", missingColumns)}", tableData, showMessageBox: false);
        }
    }
}
