/*
 * Loads one CSV file into a TableData's rows. Execute clears existing rows and builds a
 * header-name index from the file's first line. For each parsed row it builds a map from target
 * column to converted value through CsvRowParser and attaches image bytes for the image table. It
 * then logs missing required values through CsvRowValidator and hands the map to RowInsertHandler.
 * Processing stops after the first row that leaves the table status at Error, while empty rows,
 * missing header columns and missing image files throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Shared.Connections.Csv;
using Shared.DataStructures;
using Shared.Enums;
using Shared.Services.Logging;

namespace Shared.PluginCore.Helpers.Processing;

/// <summary>
/// Wspólny silnik importu danych z plików CSV do modelu <see cref="TableData"/>.
/// </summary>
public sealed class CsvProcessingEngine
{
    private readonly ILogService _logService;
    private readonly CsvRowParser _rowParser;
    private readonly CsvRowValidator _rowValidator;
    private readonly ImageFileResolver _imageFileResolver;

    public CsvProcessingEngine(ILogService logService)
    {
        _logService = logService;
        _rowParser = new CsvRowParser(logService);
        _rowValidator = new CsvRowValidator(logService);
        _imageFileResolver = new ImageFileResolver();
    }

    public TableData Execute(CsvConnectionConfig csvConfig, TableData tableData, List<FileColumnType> columnDefinitions)
    {
        // Rows are cleared up front so a repeated call does not keep rows from a previous run.
        tableData.Rows.Clear();

        // Folder ze zdjęciami obsługiwany jest tylko dla ARTYKUL_BLOB — inne tabele nie dotykają katalogu zdjęć.
        string imageFolder = IsImageTable(tableData.Name) ? ImageFileResolver.BuildImageFolder(csvConfig.BaseFolder) : null;

        // Błąd, gdy folder ze zdjęciami nie istnieje, zamiast cicho przejść dalej bez ładowania binariów.
        if (imageFolder != null && !Directory.Exists(imageFolder))
        {
            throw new Exception("Folder ze zdjęciami nie istnieje: " + imageFolder);
        }

        int lineIndex = 1;
        // An empty index means the first line was blank; BuildValueMap then maps definitions to
        // fields by position.
        Dictionary<string, int> headerIndex = _rowParser.BuildHeaderIndex(csvConfig, tableData.Name);

        foreach (string[] columns in CsvConnectionService.ImportCsv(csvConfig, tableData.Name))
        {
            lineIndex++;
            // A row with no fields, or a single blank field, aborts the whole import instead of
            // being skipped.
            if (columns.Length == 0 || (columns.Length == 1 && string.IsNullOrWhiteSpace(columns[0])))
            {
                throw new Exception($"Pusty wiersz w pliku CSV, wiersz {lineIndex}");
            }

            ProcessRow(tableData, columns, headerIndex, columnDefinitions, lineIndex, imageFolder);

            // Checked after every row; rows already inserted before the error stay in
            // tableData.Rows.
            if (tableData.TableStatus == TableStatus.Error)
            {
                break;
            }
        }

        return tableData;
    }

    private void ProcessRow(
        TableData tableData,
        string[] columns,
        Dictionary<string, int> headerIndex,
        List<FileColumnType> columnDefinitions,
        int lineIndex,
        string imageFolder)
    {
        var valueMap = BuildValueMap(columns, headerIndex, columnDefinitions, lineIndex, tableData, imageFolder);
        // If the table status is Error once the map is built, the row is neither validated nor
        // inserted.
        if (tableData.TableStatus == TableStatus.Error)
        {
            return;
        }

        // ValidateRequiredColumns reports through the log and returns nothing, and InsertRow
        // follows it unconditionally.
        _rowValidator.ValidateRequiredColumns(tableData, columnDefinitions, valueMap, lineIndex);
        RowInsertHandler.InsertRow(tableData, valueMap, lineIndex);
    }

    private Dictionary<string, object> BuildValueMap(
        string[] columns,
        Dictionary<string, int> headerIndex,
        List<FileColumnType> columnDefinitions,
        int lineIndex,
        TableData tableData,
        string imageFolder)
    {
        var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        for (int definitionIndex = 0; definitionIndex < columnDefinitions.Count; definitionIndex++)
        {
            var columnDefinition = columnDefinitions[definitionIndex];

            int sourceIndex = -1;
            // With a header, the field is found by ColumnSource name, ignoring case; without one,
            // the definition's position in the list is the field index, so the third definition
            // reads columns[2].
            bool hasHeaderSource = headerIndex.Count > 0 && headerIndex.TryGetValue(columnDefinition.ColumnSource, out sourceIndex);
            if (headerIndex.Count > 0 && !hasHeaderSource)
            {
                throw new Exception($"Brak kolumny '{columnDefinition.ColumnSource}' w nagłówku CSV.");
            }

            int columnIndex = hasHeaderSource ? sourceIndex : definitionIndex;

            // A short row gives null for trailing columns instead of failing; RowInsertHandler
            // later replaces that null with a default.
            if (columnIndex < 0 || columnIndex >= columns.Length)
            {
                result[columnDefinition.ColumnTarget] = null;
                continue;
            }

            result[columnDefinition.ColumnTarget] = _rowParser.ReadCsvValue(columnDefinition, columns, columnIndex, lineIndex, tableData);
        }

        // Runs after all definitions so NAZWA is already in the map; the key is the target name,
        // not the CSV header name.
        ResolveImageColumn(result, imageFolder, lineIndex, tableData);

        return result;
    }

    /// <summary>
    /// Jeżeli wiersz ma wypełnioną kolumnę docelową "NAZWA" zawierającą identyfikator zdjęcia,
    /// odczytuje plik z <paramref name="imageFolder"/> i przypisuje jego bajty do kolumny
    /// docelowej "ZDJECIE". Rzuca wyjątek, gdy nie ma wartości w "NAZWA" albo plik nie istnieje
    /// — zamiast cicho pomijać wiersz.
    /// </summary>
    private void ResolveImageColumn(Dictionary<string, object> valueMap, string imageFolder, int lineIndex, TableData tableData)
    {
        if (imageFolder == null)
        {
            // Tabele inne niż ARTYKUL_BLOB (np. ARTYKUL) nie ładują zdjęć.
            return;
        }

        // Only a string value qualifies; a missing key or a non-string value is treated like a
        // blank name and throws.
        _ = valueMap.TryGetValue("NAZWA", out object rawValue);
        string imageKey = rawValue as string;
        if (string.IsNullOrWhiteSpace(imageKey))
        {
            throw new Exception($"Wiersz {lineIndex}: brak wartości w kolumnie 'NAZWA' — pomijam ładowanie zdjęcia.");
        }

        // LoadImage returns null for a blank name, for a path that resolves outside the image
        // folder and for a missing file, and all three are reported here as not found.
        byte[] content = _imageFileResolver.LoadImage(imageFolder, imageKey);
        if (content == null)
        {
            throw new Exception($"Wiersz {lineIndex}: nie znaleziono pliku zdjęcia '{imageKey}' w folderze '{imageFolder}'.");
        }

        valueMap["ZDJECIE"] = content;
    }

    private static bool IsImageTable(string tableName)
    {
        // The comparison ignores case, so artykul_blob also turns on image loading.
        return tableName.Equals("ARTYKUL_BLOB", StringComparison.OrdinalIgnoreCase);
    }
}
