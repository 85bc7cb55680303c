/*
 * Builds exactly three price-list rows from the warehouses file, however many rows it has. All
 * five columns in this definition's Columns are set here to constants, so no source value reaches
 * them. The virtual columns are registered and the rows widened first, so those columns have
 * indexes and room before FillRow writes them. The rows get ids 1 to 3 and the names CenaZ, CenaS1
 * and CenaS2.
 */
using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SmallBusinessCyvatixImportPlugin.Definitions.Magazyn.Cena
{
    public class Cena : IDbfTableDefinition
    {
        private static readonly string[] VirtualColumns = new[]
        {
            "ID_FIRMY",
            "ID_CENY",
            "NAZWA",
            "DLA_WSZYSTKICH",
            "AKT_CEN_PRZY_DOSTAWIE",
            "KOLEJNOSC"
        };

        public string Name => "CENA";

        public string NameFile => "Magazyny";

        public bool IsMultiFile => false;

        public List<FileColumnType> Columns { get; } = new()
        {
            new FileColumnType("ID_CENY", "ID_CENY"),
            new FileColumnType("ID_FIRMY", "ID_FIRMY"),
            new FileColumnType("NAZWA", "NAZWA"),
            new FileColumnType("DLA_WSZYSTKICH", "DLA_WSZYSTKICH"),
            new FileColumnType("KOLEJNOSC", "KOLEJNOSC"),
        };

        public List<object[]> ProcessRows(List<object[]> rows, Dictionary<string, int> columnIndex, List<FileColumnType> columnDefinitions, Dictionary<string, object> importContext)
        {
            ReaderDbfHelper.RegisterVirtualColumns(columnIndex, VirtualColumns);
            ReaderDbfHelper.ExpandRowsForVirtualColumns(rows, VirtualColumns.Length);

            // More than three source rows are cut to the first three. A new list replaces the
            // parameter instead of trimming it, so the caller's list keeps its length.
            if (rows.Count >= 3)
            {
                rows = new List<object[]> { rows[0], rows[1], rows[2] };
            }

            // Padding arrays are sized to columnIndex.Count, taken after the virtual columns were
            // registered. An empty source file therefore still yields three rows: zero rows become
            // three blank arrays that FillRow fills below.
            while (rows.Count < 3)
            {
                rows.Add(new object[columnIndex.Count]);
            }

            FillRow(rows[0], columnIndex, "CenaZ", 1);
            FillRow(rows[1], columnIndex, "CenaS1", 2);
            FillRow(rows[2], columnIndex, "CenaS2", 3);

            return rows;
        }

        /// <summary>
        /// Wypełnia wiersz danych dla cennika, ustawiając odpowiednie wartości w przekazanych indeksach kolumn.
        /// </summary>
        /// <param name="row">Wiersz danych do uzupełnienia.</param>
        /// <param name="columnIndex">Słownik mapujący nazwy kolumn na ich indeksy w wierszu.</param>
        /// <param name="name">Nazwa cennika.</param>
        /// <param name="priceOrder">Numer kolejności cennika.</param>
        private static void FillRow(
            object[] row,
            Dictionary<string, int> columnIndex,
            string name,
            int priceOrder)
        {
            // ID_CENY and KOLEJNOSC get the same number, so each list's position in the order
            // equals its id.
            row[columnIndex["ID_CENY"]] = priceOrder;
            row[columnIndex["ID_FIRMY"]] = 1;
            row[columnIndex["NAZWA"]] = name;
            row[columnIndex["DLA_WSZYSTKICH"]] = 1;
            row[columnIndex["KOLEJNOSC"]] = priceOrder;
        }
    }
}
