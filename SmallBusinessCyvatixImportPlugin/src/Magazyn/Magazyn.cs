using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SmallBusinessCyvatixImportPlugin.Definitions.Magazyn
{
    /// <summary>
    /// Each warehouse row gets a company id and a symbol. The number of warehouses is shared with
    /// later tables through the import context.
    /// </summary>
    public class Magazyn : IDbfTableDefinition
    {
        private static readonly string[] VirtualColumns = new[]
        {
            "ID_FIRMY",
            "SYMBOL"
        };

        public string Name => "MAGAZYN";

        public string NameFile => "Magazyny";

        public bool IsMultiFile => false;

        public List<FileColumnType> Columns { get; } = new()
        {
            new FileColumnType("LP", "ID_MAGAZYNU"),
            new FileColumnType("ID_FIRMY", "ID_FIRMY"),
            new FileColumnType("NAZWAMAG", "NAZWA"),
            new FileColumnType("SYMBOL", "SYMBOL"),
        };

        public List<object[]> ProcessRows(List<object[]> rows, Dictionary<string, int> columnIndex, List<FileColumnType> columnDefinitions, Dictionary<string, object> importContext)
        {
            // Virtual columns are registered and appended before any row is touched, so the
            // indexes for ID_FIRMY and SYMBOL exist inside each row.
            ReaderDbfHelper.RegisterVirtualColumns(columnIndex, VirtualColumns);
            ReaderDbfHelper.ExpandRowsForVirtualColumns(rows, VirtualColumns.Length);
            // Later tables repeat rows once per warehouse using this count. With zero rows they
            // produce nothing.
            AddWarehouseCount(importContext, rows.Count);

            for (int i = 0; i < rows.Count; i++)
            {
                ReaderDbfHelper.AssignRowId(rows[i], columnIndex, i);
                ReaderDbfHelper.SetCompanyId(rows[i], columnIndex);
                SetSymbol(rows[i], columnIndex, columnDefinitions, i);
            }

            return rows;
        }

        /// <summary>
        /// Ustawia wartość kolumny SYMBOL dla magazynu na podstawie wiersza źródłowego i metadanych kolumn.
        /// </summary>
        /// <param name="row">Wiersz danych, w którym ustawiany jest symbol magazynu.</param>
        /// <param name="columnIndex">Indeks kolumn używany przy odczycie i zapisie wartości w wierszu.</param>
        /// <param name="columnDefinitions">Definicje kolumn zawierające informację o maksymalnej długości symbolu.</param>
        /// <param name="rowIndex">Indeks wiersza wykorzystywany do wygenerowania przedrostka symbolu.</param>
        private static void SetSymbol(
            object[] row,
            Dictionary<string, int> columnIndex,
            List<FileColumnType> columnDefinitions,
            int rowIndex)
        {
            int nameMagIdx = columnIndex["NAZWAMAG"];
            int symbolIdx = columnIndex["SYMBOL"];
            var original = row[nameMagIdx]?.ToString() ?? string.Empty;
            int maxLen = ReaderDbfHelper.GetMaxLength(columnDefinitions, "SYMBOL");
            // The 1-based row number prefix keeps symbols distinct even when names repeat. For
            // example, row index 0 with the name "Main" gives "1_Main". The whole symbol, prefix
            // included, is cut to the SYMBOL length limit.
            row[symbolIdx] = ReaderDbfHelper.TruncateToLength($"{rowIndex + 1}_{original}", maxLen);
        }

        /// <summary>
        /// Zapisuje liczbę magazynów do kontekstu importu.
        /// </summary>
        /// <param name="importContext">Kontekst importu, w którym przechowywana jest liczba magazynów.</param>
        /// <param name="rowsCount">Liczba magazynów do zapisania.</param>
        private void AddWarehouseCount(Dictionary<string, object> importContext, int rowsCount)
        {
            importContext["warehouseCount"] = rowsCount;
        }
    }
}
