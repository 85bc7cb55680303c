/*
 * Generates category price rows without reading any source values. For each warehouse number from
 * 1 to the warehouseCount stored in the import context, it emits one row for each price id 1 to 3,
 * each with a zero default markup. The warehouse number is written as the category id. The count
 * must already be in the context, and the Magazyn definition writes it there from its own row
 * count.
 */
using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SmallBusinessCyvatixImportPlugin.Definitions.Magazyn.Cena
{
    public class CenaKategorii : IDbfTableDefinition
    {
        private static readonly string[] VirtualColumns = new[]
        {
            "ID_CENY",
            "ID_KATEGORII",
            "DOMYSLNY_NARZUT"
        };

        public string Name => "CENA_KATEGORII";

        public string NameFile => "Magazyny";

        public bool IsMultiFile => false;

        public List<FileColumnType> Columns { get; } = new()
        {
            new FileColumnType("ID_CENY", "ID_CENY"),
            new FileColumnType("ID_KATEGORII", "ID_KATEGORII"),
            new FileColumnType("DOMYSLNY_NARZUT", "DOMYSLNY_NARZUT"),
        };

        public List<object[]> ProcessRows(List<object[]> rows, Dictionary<string, int> columnIndex, List<FileColumnType> columnDefinitions, Dictionary<string, object> importContext)
        {
            // A missing key throws KeyNotFoundException from the dictionary indexer. A value that
            // is not a boxed int throws InvalidCastException.
            int warehouseCount = (int)importContext["warehouseCount"];

            ReaderDbfHelper.RegisterVirtualColumns(columnIndex, VirtualColumns);
            var newRows = new List<object[]>();

            for (int idWarehouse = 1; idWarehouse <= warehouseCount; idWarehouse++)
            {
                for (int priceOrder = 1; priceOrder <= 3; priceOrder++)
                {
                    // Each row is a fresh array sized to the index count after registration, so
                    // the incoming rows are ignored. For example, two warehouses give 2 × 3 = 6
                    // rows: warehouse 1 with prices 1 to 3, then warehouse 2.
                    var newRow = new object[columnIndex.Count];
                    FillRow(newRow, columnIndex, priceOrder, idWarehouse);
                    newRows.Add(newRow);
                }
            }

            return newRows;
        }

        /// <summary>
        /// Wypełnia wiersz danymi, ustawiając identyfikator ceny, identyfikator magazynu oraz domyślny narzut.
        /// </summary>
        /// <param name="row">Wiersz, który ma zostać uzupełniony.</param>
        /// <param name="columnIndex">Słownik przypisujący nazwę kolumny do jej indeksu.</param>
        /// <param name="priceOrder">Numer kolejności ceny używany do przypisania identyfikatora ceny.</param>
        /// <param name="id">Identyfikator magazynu używany jako identyfikator kategorii.</param>
        private static void FillRow(
            object[] row,
            Dictionary<string, int> columnIndex,
            int priceOrder,
            int id)
        {
            row[columnIndex["ID_CENY"]] = priceOrder;
            row[columnIndex["ID_KATEGORII"]] = id;
            row[columnIndex["DOMYSLNY_NARZUT"]] = 0.00m;
        }
    }
}
