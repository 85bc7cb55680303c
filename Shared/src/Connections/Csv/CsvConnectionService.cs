/*
 * Reads CSV tables and writes header-only template files, where each table is a file name stored
 * in the config under a base folder. ImportCsv resolves the path through BuildFilePath, skips the
 * first line as a header and hands each remaining line to ParseCsvRow, which splits on the
 * configured separator while honouring double-quoted fields. CreateSampleCsv produces that header
 * line. It orders the columns and passes each through BuildColumnHeader, which asks GetColumnLabel
 * for a type label looked up in the static name table.
 */
using DbfDataReader;
using Shared.Connections.Dbf;
using Shared.Enums;
using Shared.PluginCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Shared.Connections.Csv
{
    /// <summary>
    /// Usługa do obsługi połączeń z plikami CSV.
    /// Umożliwia importowanie danych z plików CSV.
    /// </summary>
    public static class CsvConnectionService
    {
        /// <summary>
        /// Joins BaseFolder with the file name the config stores under tableName.
        /// </summary>
        public static string BuildFilePath(CsvConnectionConfig config, string tableName)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            return Path.Combine(config.BaseFolder, config.TableFiles[tableName]);
        }

        /// <summary>
        /// As an iterator method, nothing here runs until the caller starts enumerating, including
        /// the null check in BuildFilePath. The file stays open until enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public static IEnumerable<string[]> ImportCsv(CsvConnectionConfig config, string tableName)
        {
            var filePath = BuildFilePath(config, tableName);
            // Skip(1) drops the header line, the same single line CreateSampleCsv writes; a file
            // with only a header, or an empty file, yields no rows.
            var lines = File.ReadLines(filePath).Skip(1);
            foreach (string line in lines)
            {
                // Values come back as raw strings; no type conversion happens here.
                var values = ParseCsvRow(line, config.Separator);
                yield return values;
            }
        }

        /// <summary>
        /// Parsuje wiersz CSV – obsługuje wartości otoczone cudzysłowami.
        /// </summary>
        private static string[] ParseCsvRow(string row, char separator)
        {
            // Worked example with separator ',': the row a,"b,""c""", yields three values. The
            // first is a. The second is b,"c": the comma is kept because it is inside quotes, and
            // each doubled quote collapses to one. The third is an empty string from the trailing
            // separator. An empty row yields one empty value.
            var list = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < row.Length; i++)
            {
                char c = row[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        // Sprawdzamy, czy mamy podwójny cudzysłów (escapowanie)
                        if (i + 1 < row.Length && row[i + 1] == '"')
                        {
                            current.Append('"');
                            // Skips the second quote of the pair so it is not read again as a
                            // closing quote.
                            i++;
                        }
                        else
                        {
                            // A lone quote ends the quoted section; later characters up to the
                            // next separator still join the same value.
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else
                {
                    if (c == '"')
                    {
                        // The opening quote itself is not stored; a quote in the middle of an
                        // unquoted value also switches to quoted mode.
                        inQuotes = true;
                    }
                    else if (c == separator)
                    {
                        // A separator outside quotes closes the current value; inside quotes it
                        // goes to the append branch above instead.
                        list.Add(current.ToString());
                        current.Clear();
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
            }
            // Dodajemy ostatnią wartość
            list.Add(current.ToString());
            return list.ToArray();
        }

        /// <summary>
        /// Writes a template holding only the header line; no data rows are written.
        /// </summary>
        public static void CreateSampleCsv(string filePath, List<FileColumnType> columns, char separator)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("Ścieżka pliku CSV jest wymagana.", nameof(filePath));

            var headerRow = new List<string>();

            // Ordering by the nullable flag puts mandatory columns first because false sorts
            // before true, and columns without TypeInfo count as optional. OrderBy is stable, so
            // the given order is kept within each group.
            headerRow.Add(string.Join(separator, columns.OrderBy(c => c.TypeInfo?.IsNullable ?? true).Select(c => BuildColumnHeader(c))));

            // Encoding.UTF8 writes a byte order mark before the header.
            File.WriteAllLines(filePath, headerRow, Encoding.UTF8);
        }

        private static string BuildColumnHeader(FileColumnType column)
        {
            // The result is "Target (label)" followed by a * marker for mandatory columns and then
            // the description. Example: a non-nullable column X of type Decimal with Precision 9,
            // Scale 2 and description note gives X (decimal[9,2]) * note.
            string baseHeader = $"{column.ColumnTarget} ({GetColumnLabel(column)})";
            // Mandatory requires TypeInfo, so a column without it is optional, matching the
            // ordering in CreateSampleCsv.
            var isMandatory = column.TypeInfo != null && !column.TypeInfo.IsNullable;
            var hasDescription = !string.IsNullOrEmpty(column.Description);

            if (!isMandatory && !hasDescription)
                return baseHeader;

            // A description already starting with * supplies the marker itself, so it is not
            // doubled.
            if (isMandatory && hasDescription)
                return column.Description.StartsWith("*") ? $"{baseHeader} {column.Description}" : $"{baseHeader} * {column.Description}";

            if (isMandatory)
                return $"{baseHeader} *";

            // Tylko opis
            return $"{baseHeader} {column.Description}";
        }

        // Zwraca etykietę typu kolumny z odpowiednim nawiasem
        private static string GetColumnLabel(FileColumnType column)
        {
            // This is checked before TypeInfo, so any target containing data in any letter case is
            // labelled DateOnly whatever its declared type.
            if (column.ColumnTarget.Contains("data", StringComparison.CurrentCultureIgnoreCase))
                return "DateOnly";

            // Without type info, the column's own target name serves as the label.
            if (column.TypeInfo == null)
                return column.ColumnTarget;

            // TinyInt gets a fixed literal label instead of its dictionary entry.
            if (column.TypeInfo.ColumnDataType == ColumnDataType.TinyInt)
                return "TAK/NIE";

            // Dopasuj typ kolumny do słownika (fallback na nazwę enuma)
            var typeLabel = _columnDataTypeNames.GetValueOrDefault(column.TypeInfo.ColumnDataType,
                                column.TypeInfo.ColumnDataType.ToString());

            // Dołącz wymiary – priorytet Length, potem Precision/Scale
            if (column.TypeInfo.Length > 0 && (column.TypeInfo.Precision ?? 0) == 0 && (column.TypeInfo.Scale ?? 0) == 0)
                return $"{typeLabel}[{column.TypeInfo.Length}]";
            // Length is used only when Precision and Scale are both null or zero: Varchar with
            // Length 50 gives string[50]. Decimal with Precision 18 and Scale 2 gives
            // decimal[18,2], while Precision without Scale falls through to the bare label.
            if (column.TypeInfo.Precision.HasValue && column.TypeInfo.Scale.HasValue)
                return $"{typeLabel}[{column.TypeInfo.Precision},{column.TypeInfo.Scale}]";

            return typeLabel;
        }

        // Słownik z nazwami typów – jeden canonical zapis dla danego typu
        private static readonly Dictionary<ColumnDataType, string> _columnDataTypeNames = new Dictionary<ColumnDataType, string>
        {
            { ColumnDataType.Integer,          "int" },
            { ColumnDataType.T_ID_TYP,         "int" },
            { ColumnDataType.SmallInt,         "short" },
            { ColumnDataType.TinyInt,          "tinyint" },
            { ColumnDataType.Decimal,          "decimal" },
            { ColumnDataType.Numeric,          "decimal" },
            { ColumnDataType.T_MONEY_TYP,      "decimal" },
            { ColumnDataType.T_MONEY_MAX_TYP,  "decimal" },
            { ColumnDataType.T_ILOSC_TYP,      "decimal" },
            { ColumnDataType.T_NUMER_9_2,      "decimal" },
            { ColumnDataType.T_PROCENT_TYP,    "decimal" },
            { ColumnDataType.DateTime,         "DateTime" },
            { ColumnDataType.T_DATA_TYP,       "DateTime" },
            { ColumnDataType.Bit,              "bool" },
            { ColumnDataType.T_CHECK_TYP,      "bool" },
            { ColumnDataType.UniqueIdentifier, "Guid" },
            { ColumnDataType.Varchar,          "string" },
            { ColumnDataType.Char,             "string" },
            { ColumnDataType.T_NAZWA_TYP,      "string" },
            { ColumnDataType.T_NUMER_TXT,      "string" },
            { ColumnDataType.T_KONTO_TYP,      "string" },
            { ColumnDataType.T_OPIS_30_TYP,    "string" },
            { ColumnDataType.T_OPIS_50_TYP,    "string" },
            { ColumnDataType.T_OPIS_100_TYP,   "string" },
            { ColumnDataType.T_OPIS_200_TYP,   "string" },
            { ColumnDataType.T_OPIS_500_TYP,   "string" },
            { ColumnDataType.T_OPIS_1000_TYP,  "string" },
        };
    }
}
