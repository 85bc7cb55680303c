/*
 * Reads the CSV header line and converts single field values to typed objects for
 * CsvProcessingEngine. BuildHeaderIndex maps each header name, with any type suffix after the
 * first space removed, to its position. ReadCsvValue handles Clarion date columns first, then
 * TinyInt yes/no values. It cuts text and numeric strings to the declared length or precision and
 * hands the result to ReaderCsvHelper.GetValue. A date that cannot be parsed is logged against the
 * table and returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Shared.Connections.Csv;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Logging;

namespace Shared.PluginCore.Helpers.Processing;

public sealed class CsvRowParser
{
    private readonly ILogService _logService;

    public CsvRowParser(ILogService logService) => _logService = logService;

    public Dictionary<string, int> BuildHeaderIndex(CsvConnectionConfig config, string tableName)
    {
        var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // Opens the file separately from ImportCsv and reads only its first line.
        string firstLine = File.ReadLines(CsvConnectionService.BuildFilePath(config, tableName)).FirstOrDefault();
        if (string.IsNullOrWhiteSpace(firstLine))
        {
            return index;
        }

        string[] headerColumns = firstLine.Split(config.Separator);
        for (int i = 0; i < headerColumns.Length; i++)
        {
            string name = headerColumns[i].Trim();
            // Example: a header of 'CENA decimal(9,2)' is stored under CENA.
            int spaceIndex = name.IndexOf(' ');
            string nameWithoutType = spaceIndex >= 0 ? name[..spaceIndex] : name;

            // On a duplicate name the first position wins.
            if (!index.ContainsKey(nameWithoutType))
            {
                index[nameWithoutType] = i;
            }
        }

        return index;
    }

    /// <summary>
    /// Wyciąga z tablicy kolumn wartość pod zadanym indeksem i konwertuje ją zgodnie z typem
    /// definicji (daty Clarion, przycinanie do długości, decimal, TinyInt TAK/NIE itp.). Helper pojedynczej
    /// kolumny — nie wykonuje walidacji wartości wymaganych i nie skleja wiersza.
    /// </summary>
    public object ReadCsvValue(FileColumnType columnDefinition, string[] columns, int columnIndex, int lineIndex, TableData tableData)
    {
        string value = columns[columnIndex];

        // The check uses the target name and runs before the type checks, so any column with a
        // Clarion date name becomes a day count whatever its declared type.
        if (IsClarionDateColumn(columnDefinition.ColumnTarget))
        {
            return ConvertToClarionDate(columns, columnIndex, lineIndex, tableData);
        }

        // TinyInt — CSV może zawierać TAK/NIE zamiast 0/1
        if (columnDefinition.TypeInfo?.ColumnDataType == ColumnDataType.TinyInt)
        {
            string upper = value?.Trim().ToUpper() ?? string.Empty;
            if (upper == "TAK" || upper == "TRUE" || upper == "1") return (short)1;
            if (upper == "NIE" || upper == "FALSE" || upper == "0") return (short)0;
            // Anything else that is not a number becomes 0, so a TinyInt column never gets null
            // here, even for an empty field.
            return short.TryParse(upper, out short tinyVal) ? tinyVal : (short)0;
        }

        // Text columns: a positive Length with no precision or scale caps the string, e.g. Length
        // 5 turns ABCDEFG into ABCDE.
        if (columnDefinition.TypeInfo.Length > 0 && columnDefinition.TypeInfo.Precision.GetValueOrDefault() == 0 && columnDefinition.TypeInfo.Scale.GetValueOrDefault() == 0)
        {
            value = value[..Math.Min(value.Length, columnDefinition.TypeInfo.Length.Value)];
        }
        else if (columnDefinition.TypeInfo.Precision is not null && columnDefinition.TypeInfo.Scale is not null)
        {
            // Numeric columns: commas become dots and the string is capped at precision + scale +
            // 1 characters; with precision 9 and scale 2 that is 12, so 1234,56 becomes 1234.56
            // uncut.
            value = value.Replace(",", ".")[..Math.Min(value.Length, (columnDefinition.TypeInfo.Precision.Value + columnDefinition.TypeInfo.Scale.Value) + 1)];
        }

        // The single value is wrapped in a one-element array so the shared typed getter can read
        // it at index 0.
        return ReaderCsvHelper.GetValue(new[] { value }, 0, columnDefinition.TypeInfo.ColumnDataType);
    }

    /// <summary>
    /// Sprawdza, czy nazwa kolumny wskazuje na kolumnę daty w formacie Clarion (liczba
    /// dni od epoki Clarion).
    /// </summary>
    private static bool IsClarionDateColumn(string columnName)
    {
        foreach (string keyword in Shared.PluginCore.Helpers.Configuration.ClarionDateConfig.ClarionDateColumnKeywords)
        {
            if (columnName.Equals(keyword, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Konwertuje kolumnę CSV z datą na wartość Clarion date (int).
    /// Zwraca null, gdy wartość jest pusta lub nie daje się sparsować.
    /// </summary>
    private object ConvertToClarionDate(string[] columns, int columnIndex, int lineIndex, TableData tableData)
    {
        string raw = columnIndex >= 0 && columnIndex < columns.Length ? columns[columnIndex]?.Trim() : null;
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        // The configured exact formats are tried first with invariant culture, and a
        // current-culture parse is the fallback; only the date part counts, since the time of day
        // is dropped before the day difference.
        if (DateTime.TryParseExact(raw, Shared.PluginCore.Helpers.Configuration.ClarionDateConfig.DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
        {
            return (int)(parsed.Date - Shared.PluginCore.Helpers.Configuration.ClarionDateConfig.ClarionEpoch).TotalDays;
        }

        if (DateTime.TryParse(raw, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime fallback))
        {
            return (int)(fallback.Date - Shared.PluginCore.Helpers.Configuration.ClarionDateConfig.ClarionEpoch).TotalDays;
        }

        // Logged without a message box, and null is returned so the rest of the row still gets
        // processed.
        _logService.AddTableLog(LogLevel.Error, $"Nie można sparsować daty w wierszu {lineIndex}, kolumna {columnIndex}: '{raw}'", tableData, showMessageBox: false);
        return null;
    }
}
