/*
 * Turns a row's value map into a row of the TableData. Every schema column except idLocal and
 * idExport is added, and an empty value is replaced by a resolved default unless the column is
 * auto-increment. Any failure is rethrown with the row number in the message and the original
 * exception as InnerException.
 */
using System;
using System.Collections.Generic;
using Shared.DataStructures;
using Shared.Helpers;

namespace Shared.PluginCore.Helpers.Processing;

/// <summary>
/// Obsługa wstawiania przetworzonych wierszy do modelu <see cref="TableData"/>.
/// </summary>
public static class RowInsertHandler
{
    public static void InsertRow(TableData tableData, Dictionary<string, object> valueMap, int lineIndex)
    {
        try
        {
            RowDataBuilder row = tableData.CreateRow();

            // Iterates the schema, not the map, so a map key with no schema column is dropped, and
            // a schema column missing from the map starts as null before defaulting.
            foreach ((string columnName, ColumnType columnType) in tableData.StructureColumns)
            {
                if (columnName == "idLocal" || columnName == "idExport")
                {
                    continue;
                }

                object value = valueMap.GetValueOrDefault(columnName);
                // An auto-increment column keeps its empty value, and a null columnType also skips
                // defaulting.
                if (CsvDefaultValueResolver.IsValueEmpty(value) && columnType != null && !columnType.IsAutoIncrement)
                {
                    // For ARTYKUL.POLE9 an empty value becomes an empty string instead of the schema-driven default.
                    if (tableData.Name.Equals("ARTYKUL") &&
                        columnName.Equals("POLE9"))
                    {
                        value = string.Empty;
                    }
                    else
                    {
                        value = CsvDefaultValueResolver.ResolveDefaultValue(columnType, columnName);
                    }
                }

                row.AddColumn(columnName, value);
            }

            row.Insert();
        }
        catch (Exception ex)
        {
            throw new Exception($"Błąd podczas dodawania wiersza {lineIndex}: {ex.Message}", ex);
        }
    }
}
