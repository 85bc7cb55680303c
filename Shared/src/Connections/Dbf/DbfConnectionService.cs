using DbfDataReader;
using Shared.Connections;
using Shared.Connections.Dbf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Shared.Connections.Dbf
{
    /// <summary>
    /// Usługa do obsługi połączeń z plikami DBF.
    /// Umożliwia importowanie danych z plików DBF.
    /// </summary>
    public static class DbfConnectionService
    {
        /// <summary>
        /// Buduje pełne ścieżki do plików DBF na podstawie konfiguracji i nazwy tabeli.
        /// </summary>
        /// <param name="config">Konfiguracja połączenia z plikami DBF.</param>
        /// <param name="tableName">Nazwa tabeli.</param>
        /// <returns>Lista pełnych ścieżek do plików DBF.</returns>
        /// <exception cref="ArgumentNullException">Wyrzucany, gdy config jest null.</exception>
        public static List<string> BuildFilePath(DbfConnectionConfig config, string tableName)
        {
            // TableFiles is indexed directly, so an unknown table name throws KeyNotFoundException
            // rather than returning an empty list.
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            // One table may span several files listed comma-separated; spaces around names are
            // trimmed, so "a.dbf, b.dbf" yields two paths under BaseFolder.
            return config.TableFiles[tableName]
                .Split(',', StringSplitOptions.TrimEntries)
                .Select(fileName => Path.Combine(config.BaseFolder, fileName))
                .ToList();
        }

        /// <summary>
        /// Odczytuje indeksy kolumn z nagłówka pliku DBF.
        /// </summary>
        /// <param name="config">Konfiguracja połączenia z plikami DBF.</param>
        /// <param name="tableName">Nazwa tabeli.</param>
        /// <returns>Słownik nazw kolumn i ich indeksów.</returns>
        public static Dictionary<string, int> ReadColumnIndex(DbfConnectionConfig config, string tableName)
        {
            // DBF text is decoded with code page 852; on .NET 8 this needs the code-pages encoding
            // provider registered first, otherwise GetEncoding throws.
            var options = new DbfDataReaderOptions { Encoding = Encoding.GetEncoding(852) };
            // Only the first file is read for the header, so every file of a multi-file table is
            // assumed to share the same column layout.
            using (var reader = new DbfDataReader.DbfDataReader(BuildFilePath(config, tableName).First(), options))
            {
                // Case-insensitive keys let callers look up columns regardless of how the DBF
                // header cases them; a repeated name keeps the last index.
                var columnNameMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    columnNameMap[reader.GetName(i)] = i;
                }
                return columnNameMap;
            }
        }

        /// <summary>
        /// Importuje dane z plików DBF i zwraca je jako tablice wartości.
        /// </summary>
        /// <param name="config">Konfiguracja połączenia z plikami DBF.</param>
        /// <param name="tableName">Nazwa tabeli.</param>
        /// <returns>Wiersze odczytane z plików DBF.</returns>
        public static IEnumerable<object[]> ImportDbf(DbfConnectionConfig config, string tableName)
        {
            var options = new DbfDataReaderOptions { Encoding = Encoding.GetEncoding(852) };
            // Rows from all files are streamed one after another in the order listed in the
            // configuration, as a single lazy sequence.
            foreach (string file in BuildFilePath(config, tableName))
            {
                using (var reader = new DbfDataReader.DbfDataReader(file, options))
                {
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Database nulls become plain null, so consumers never see
                            // DBNull.Value in a row.
                            values[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        yield return values;
                    }
                }
            }
        }
    }
}
