using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;
using System.Globalization;

namespace SmallBusinessCyvatixImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Every source article is copied once per warehouse. The copies are then filled with defaults,
    /// mapped VAT, an excise flag, units and truncated texts.
    /// </summary>
    public class Artykul : IDbfTableDefinition
    {
        private const int DefaultCompanyId = 1;
        private const int DefaultPriceId = 2;
        private const string DefaultRodzaj = "Towar";

        private static readonly string[] VirtualColumns = new[]
        {
            "ID_FIRMY",
            "RODZAJ",
            "ID_CENY_DOM",
            "AKCYZA",
            "ID_MAGAZYNU",
            "NAZWA_CALA",
            "POLE10ID",
            "POLE9",
            "ID_JEDNOSTKI"
        };

        /// <summary>
        /// Keys are compared ignoring case after trimming. A value with no entry passes through
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> VatMap = new(StringComparer.OrdinalIgnoreCase)
        {
            { "33", "23" },
            { "18", "8" },
            { "15", "5" },
            { "3", "0" },
            { "5", "ZW" },
            { "8", "--" },
            { "41", "--" }
        };

        private static readonly string[] VatColumns = { "PROCZ", "PROCS" };

        public string Name => "ARTYKUL";

        public string NameFile => "Towary";

        public bool IsMultiFile => true;

        public List<FileColumnType> Columns { get; } = new()
        {
            new FileColumnType("LP", "ID_ARTYKULU"),
            new FileColumnType("ID_JEDNOSTKI", "ID_JEDNOSTKI"),
            new FileColumnType("ID_JEDNOSTKI", "ID_JEDNOSTKI_ZAK"),
            new FileColumnType("ID_JEDNOSTKI", "ID_JEDNOSTKI_SPRZ"),
            new FileColumnType("LP", "INDEKS_KATALOGOWY"),
            new FileColumnType("LP", "INDEKS_HANDLOWY"),
            new FileColumnType("POLE10ID", "POLE10"),
            new FileColumnType("PROCZ", "VAT_ZAKUPU"),
            new FileColumnType("PROCS", "VAT_SPRZEDAZY"),
            new FileColumnType("NAZWA_TOWA", "NAZWA"),
            new FileColumnType("NAZWA_CALA", "NAZWA_CALA"),
            new FileColumnType("PKWIU", "PKWIU"),
            new FileColumnType("MIN", "STAN_MINIMALNY"),
            new FileColumnType("MAX", "STAN_MAKSYMALNY"),
            new FileColumnType("CENAZB", "CENA_ZAKUPU_BRUTTO"),
            new FileColumnType("CENAZN", "CENA_ZAKUPU_NETTO"),
            new FileColumnType("OPIS", "OPIS"),
            new FileColumnType("STAWKAAKCY", "AKCYZA_STAWKA_ZA_JM"),
            new FileColumnType("AKCYZA", "AKCYZA"),
            new FileColumnType("ID_MAGAZYNU", "ID_MAGAZYNU"),
            new FileColumnType("ID_CENY_DOM", "ID_CENY_DOM"),
            new FileColumnType("RODZAJ", "RODZAJ"),
            new FileColumnType("JEDN_MIARY", "AKCYZA_JM"),
            new FileColumnType("POLE9", "POLE9"),
            new FileColumnType("GRUPA", "PLU"),
        };

        public List<object[]> ProcessRows(List<object[]> rows, Dictionary<string, int> columnIndex, List<FileColumnType> columnDefinitions, Dictionary<string, object> importContext)
        {
            // The value is written by Magazyn; a missing key throws here.
            int warehouseCount = (int)importContext["warehouseCount"];
            ReaderDbfHelper.RegisterVirtualColumns(columnIndex, VirtualColumns);
            ReaderDbfHelper.ExpandRowsForVirtualColumns(rows, VirtualColumns.Length);
            // Unit ids are built once from the uncopied rows, so every warehouse copy receives the
            // same unit id.
            var unitNameToId = BuildUnitDictionary(rows, columnIndex);

            var sourceRows = rows.ToList();
            var multipliedRows = new List<object[]>();

            // Warehouses are numbered from 1. With a count of zero, no articles are returned.
            for (int i = 1; i <= warehouseCount; i++)
            {
                for (int j = 0; j < sourceRows.Count; j++)
                {
                    // Each copy starts from a clone, so changing it leaves the source row, and the
                    // other copies made from it, untouched.
                    var newRow = (object[])sourceRows[j].Clone();
                    SetWarhouseId(newRow, columnIndex, i);
                    SetDefaults(newRow, columnIndex);
                    MapVat(newRow, columnIndex);
                    SetAkcyza(newRow, columnIndex);
                    // The row id comes from the running output count, so ids are unique across all
                    // copies. For example, 3 articles in 2 warehouses receive ids 0 to 5.
                    ReaderDbfHelper.AssignRowId(newRow, columnIndex, multipliedRows.Count);
                    // POLE10ID uses the source position, so copies of the same article in
                    // different warehouses share a value. For example, the second article gets 2
                    // in every warehouse.
                    AssignField10Id(newRow, columnIndex, j);
                    AssignUnitId(newRow, columnIndex, unitNameToId);
                    ReaderDbfHelper.TruncateToLength(newRow, columnIndex, columnDefinitions, "OPIS", "OPIS");
                    ReaderDbfHelper.TruncateToLength(newRow, columnIndex, columnDefinitions, "NAZWA_TOWA", "NAZWA");
                    // NAZWA_CALA was copied from the untruncated NAZWA_TOWA in SetDefaults, so it
                    // is cut here to the NAZWA length limit.
                    ReaderDbfHelper.TruncateToLength(newRow, columnIndex, columnDefinitions, "NAZWA_CALA", "NAZWA");

                    multipliedRows.Add(newRow);
                }
            }

            return multipliedRows;
        }

        /// <summary>
        /// Przypisuje identyfikator jednostki miary do wiersza danych na podstawie nazwy odczytanej z kolumny źródłowej.
        /// </summary>
        /// <param name="row">Wiersz danych, w którym zapisywany jest identyfikator jednostki.</param>
        /// <param name="columnIndex">Mapowanie nazw kolumn na ich indeksy w wierszu.</param>
        /// <param name="unitNameToId">Słownik zawierający mapowanie nazw jednostek miary na ich identyfikatory.</param>
        private static void AssignUnitId(
            object[] row,
            Dictionary<string, int> columnIndex,
            Dictionary<string, int> unitNameToId)
        {
            string unitName = string.Empty;
            if (columnIndex.TryGetValue("JEDN_MIARY", out var jednMiaryIdx) && jednMiaryIdx < row.Length)
            {
                unitName = row[jednMiaryIdx]?.ToString()?.Trim() ?? string.Empty;
            }

            // A unit that is empty or unknown gets 0.
            int unitId = 0;
            if (!string.IsNullOrEmpty(unitName) && unitNameToId.TryGetValue(unitName, out int foundId))
            {
                unitId = foundId;
            }

            // The same unit id is written to the base, purchase and sale unit columns.
            if (columnIndex.TryGetValue("ID_JEDNOSTKI", out var idxStd))
                row[idxStd] = unitId;
            if (columnIndex.TryGetValue("ID_JEDNOSTKI_ZAK", out var idxZak))
                row[idxZak] = unitId;
            if (columnIndex.TryGetValue("ID_JEDNOSTKI_SPRZ", out var idxSprz))
                row[idxSprz] = unitId;
        }

        /// <summary>
        /// Tworzy słownik mapujący nazwy jednostek miary na unikalne identyfikatory bazując na wierszach danych.
        /// </summary>
        /// <param name="rows">Lista wierszy zawierających dane, z których wyciągane są nazwy jednostek miary.</param>
        /// <param name="columnIndex">Słownik wskazujący pozycję kolumny jednostki miary w wierszu.</param>
        private static Dictionary<string, int> BuildUnitDictionary(
            List<object[]> rows,
            Dictionary<string, int> columnIndex)
        {
            if (!columnIndex.TryGetValue("JEDN_MIARY", out int jednMiaryIdx))
            {
                return new Dictionary<string, int>();
            }

            // Names are trimmed and compared ignoring case, so "KG" and "kg " count as one unit.
            var uniqueUnits = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in rows)
            {
                if (jednMiaryIdx < row.Length)
                {
                    var unitName = row[jednMiaryIdx]?.ToString()?.Trim() ?? string.Empty;
                    if (!string.IsNullOrEmpty(unitName))
                    {
                        uniqueUnits.Add(unitName);
                    }
                }
            }

            // Ids are assigned from 1 in case-insensitive alphabetical order, so they depend only
            // on the set of names. For example, "szt" and "kg" become kg=1 and szt=2.
            var sortedUnits = uniqueUnits.OrderBy(u => u, StringComparer.OrdinalIgnoreCase).ToList();
            var unitNameToId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < sortedUnits.Count; i++)
            {
                unitNameToId[sortedUnits[i]] = i + 1;
            }

            return unitNameToId;
        }

        /// <summary>
        /// Ustawia domyślne wartości w wierszu: ID_FIRMY, ID_CENY_DOM, RODZAJ, NAZWA_CALA oraz POLE9.
        /// </summary>
        /// <param name="row">Wiersz danych do modyfikacji.</param>
        /// <param name="columnIndex">Mapowanie nazw kolumn na indeksy w wierszu.</param>
        private static void SetDefaults(object[] row, Dictionary<string, int> columnIndex)
        {
            row[columnIndex["ID_FIRMY"]] = DefaultCompanyId;
            row[columnIndex["ID_CENY_DOM"]] = DefaultPriceId;
            row[columnIndex["RODZAJ"]] = DefaultRodzaj;
            // The full name is copied before truncation, which happens later in ProcessRows.
            row[columnIndex["NAZWA_CALA"]] = row[columnIndex["NAZWA_TOWA"]];
            row[columnIndex["POLE9"]] = "";
        }

        /// <summary>
        /// Ustawia identyfikator magazynu w wierszu danych na wartość <paramref name="warehouseIndex"/>.
        /// </summary>
        /// <param name="row">Wiersz danych, którego wartość jest aktualizowana.</param>
        /// <param name="columnIndex">Słownik przypisujący nazwę kolumny do jej indeksu w wierszu.</param>
        /// <param name="warehouseIndex">Numer magazynu do przypisania.</param>
        private static void SetWarhouseId(object[] row, Dictionary<string, int> columnIndex, int warehouseIndex)
        {
            row[columnIndex["ID_MAGAZYNU"]] = warehouseIndex;
        }

        /// <summary>
        /// Ustawia identyfikator w kolumnie POLE10ID na podstawie zadanego indeksu wiersza.
        /// </summary>
        /// <param name="row">Wiersz danych, w którym ustawiany jest identyfikator POLE10ID.</param>
        /// <param name="columnIndex">Słownik mapujący nazwy kolumn na ich indeksy w wierszu.</param>
        /// <param name="rowIndex">Indeks wiersza, użyty do ustawienia wartości kolumny.</param>
        private static void AssignField10Id(object[] row, Dictionary<string, int> columnIndex, int rowIndex)
        {
            int field10Idx = columnIndex["POLE10ID"];
            row[field10Idx] = rowIndex + 1;
        }

        /// <summary>
        /// Przekształca wartości VAT w wierszu danych przy użyciu mapy konwersji.
        /// </summary>
        /// <param name="row">Wiersz danych, w którym należy przetłumaczyć wartości VAT.</param>
        /// <param name="columnIndex">Słownik mapujący nazwy kolumn na ich indeksy w wierszu.</param>
        private static void MapVat(object[] row, Dictionary<string, int> columnIndex)
        {
            foreach (var vatCol in VatColumns)
            {
                if (columnIndex.TryGetValue(vatCol, out int idx) && idx < row.Length)
                {
                    var val = row[idx]?.ToString()?.Trim() ?? string.Empty;
                    if (VatMap.TryGetValue(val, out string? mapped))
                    {
                        row[idx] = mapped;
                    }
                }
            }
        }

        /// <summary>
        /// Ustawia flagę akcyzy w wierszu danych na podstawie wartości stawki akcyzy.
        /// </summary>
        /// <param name="row">Wiersz danych, w którym aktualizowana jest wartość akcyzy.</param>
        /// <param name="columnIndex">Słownik przypisujący nazwę kolumny do jej indeksu w wierszu.</param>
        private static void SetAkcyza(object[] row, Dictionary<string, int> columnIndex)
        {
            decimal stawkaAkcyzy = 0m;
            if (columnIndex.TryGetValue("STAWKAAKCY", out int stawkaIdx) && stawkaIdx < row.Length)
            {
                var raw = row[stawkaIdx]?.ToString() ?? string.Empty;
                // Spaces are removed and a comma becomes a dot before parsing with the invariant
                // culture. For example, "1 234,50" is read as 1234.50. If parsing fails, the out
                // value is 0, so the flag becomes 0.
                decimal.TryParse(raw.Replace(" ", "").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out stawkaAkcyzy);
            }

            if (columnIndex.TryGetValue("AKCYZA", out int akcyzaIdx))
            {
                // The flag is 1 only for a rate above zero. A negative, missing or unparsable rate
                // gives 0.
                row[akcyzaIdx] = stawkaAkcyzy > 0 ? 1 : 0;
            }
        }
    }
}
