using Shared.PluginCore;
using Shared.PluginCore.Helpers;
using Shared.PluginCore.TableDefinition;

namespace SmallBusinessCyvatixImportPlugin.Definitions.Magazyn.Artykul
{
    /// <summary>
    /// Each source article produces three price rows, one per price list in PriceMap. The rows are
    /// not repeated per warehouse.
    /// </summary>
    public class CenaArtykulu : IDbfTableDefinition
    {
        private const int PriceTypeCount = 3;

        /// <summary>
        /// The target ids must match the three fixed ids created by Cena.
        /// </summary>
        private static readonly (int TargetPriceId, string NetColumn, string BrutColumn)[] PriceMap =
        {
            (1, "CENAZN", "CENAZB"),
            (2, "CSPRZNETTO", "CSPRZBRUTT"),
            (3, "POLE20", "POLE30")
        };

        private static readonly string[] VirtualColumns = new[]
        {
            "ID_CENA_ARTYKULU",
            "ID_CENY",
            "CENA_NETTO",
            "CENA_BRUTTO",
        };

        public string Name => "CENA_ARTYKULU";

        public string NameFile => "Towary";

        public bool IsMultiFile => true;

        public List<FileColumnType> Columns { get; } = new()
        {
            new FileColumnType("ID_CENA_ARTYKULU", "ID_CENA_ARTYKULU"),
            new FileColumnType("LP", "ID_ARTYKULU"),
            new FileColumnType("ID_CENY", "ID_CENY"),
            new FileColumnType("CENA_NETTO", "CENA_NETTO"),
            new FileColumnType("CENA_BRUTTO", "CENA_BRUTTO"),
        };

        public List<object[]> ProcessRows(List<object[]> rows, Dictionary<string, int> columnIndex, List<FileColumnType> columnDefinitions, Dictionary<string, object> importContext)
        {
            ReaderDbfHelper.RegisterVirtualColumns(columnIndex, VirtualColumns);

            // A column that is not registered gets index -1, and SetIfValid then skips writing it.
            int lpIdx = columnIndex.TryGetValue("LP", out var lp) ? lp : -1;
            int cenaArtIdx = columnIndex.TryGetValue("ID_CENA_ARTYKULU", out var cenaArt) ? cenaArt : -1;
            int idCenyIdx = columnIndex.TryGetValue("ID_CENY", out var idCeny) ? idCeny : -1;
            int nettoIdx = columnIndex.TryGetValue("CENA_NETTO", out var netto) ? netto : -1;
            int bruttoIdx = columnIndex.TryGetValue("CENA_BRUTTO", out var brutto) ? brutto : -1;
            int outColumnCount = columnIndex.Count;

            var result = new List<object[]>(rows.Count * PriceTypeCount);
            int nextArticlePriceId = 1;

            for (int r = 0; r < rows.Count; r++)
            {
                var source = rows[r];
                // A positive integer LP is used as the article id. Otherwise the 1-based row
                // position is used, so a blank LP in row index 4 gives 5.
                var articleId = ResolveArticleId(source, lpIdx, r);

                foreach (var mapping in PriceMap)
                {
                    var output = new object[outColumnCount];

                    SetIfValid(output, lpIdx, articleId);
                    // The counter runs across all articles. Article r receives ids 3r+1 to 3r+3,
                    // for example 4, 5 and 6 for r = 1.
                    SetIfValid(output, cenaArtIdx, nextArticlePriceId++);
                    SetIfValid(output, idCenyIdx, mapping.TargetPriceId);
                    // Prices stay strings with a dot as the decimal separator. A missing or blank
                    // source becomes null rather than 0.
                    SetIfValid(output, nettoIdx, NormalizeDecimalValue(source, columnIndex, mapping.NetColumn));
                    SetIfValid(output, bruttoIdx, NormalizeDecimalValue(source, columnIndex, mapping.BrutColumn));

                    result.Add(output);
                }
            }

            return result;
        }

        /// <summary>
        /// Ustala identyfikator artykułu na podstawie wartości w kolumnie Lp wiersza źródłowego; gdy brak poprawnej wartości zwraca numer kolejny wiersza.
        /// </summary>
        /// <param name="source">Wiersz danych, z którego odczytywany jest identyfikator artykułu.</param>
        /// <param name="lpIdx">Indeks kolumny Lp w wierszu; wartość ujemna oznacza brak kolumny.</param>
        /// <param name="fallbackIndex">Indeks wiersza używany w przypadku braku poprawnego identyfikatora.</param>
        private static int ResolveArticleId(object[] source, int lpIdx, int fallbackIndex)
        {
            if (lpIdx >= 0 && lpIdx < source.Length)
            {
                if (int.TryParse(source[lpIdx]?.ToString(), out var parsedLp) && parsedLp > 0)
                {
                    return parsedLp;
                }
            }

            // This fallback can collide with an LP value taken from another row.
            return fallbackIndex + 1;
        }

        /// <summary>
        /// Ustawia podaną wartość w kolumnie o wskazanym indeksie w wierszu, jeżeli indeks jest poprawny.
        /// </summary>
        /// <param name="row">Wiersz, w którym ma zostać ustawiona wartość.</param>
        /// <param name="idx">Indeks kolumny w wierszu.</param>
        /// <param name="value">Wartość do ustawienia.</param>
        private static void SetIfValid(object[] row, int idx, object value)
        {
            if (idx >= 0 && idx < row.Length)
            {
                row[idx] = value;
            }
        }

        /// <summary>
        /// Odczytuje wartość z wiersza na podstawie podanej nazwy kolumny i normalizuje ją do formatu decymalnego z separatorem kropki, zwracając <c>null</c>, gdy kolumna nie istnieje, indeks jest nieprawidłowy lub wartość jest pusta/biała.
        /// </summary>
        /// <param name="sourceRow">Wiersz danych, z którego odczytywana jest wartość.</param>
        /// <param name="columnIndex">Słownik mapujący nazwy kolumn na ich indeksy w wierszu.</param>
        /// <param name="sourceColumn">Nazwa kolumny źródłowej, z której ma zostać pobrana wartość.</param>
        private static string? NormalizeDecimalValue(object[] sourceRow, Dictionary<string, int> columnIndex, string sourceColumn)
        {
            if (!columnIndex.TryGetValue(sourceColumn, out var sourceIndex) || sourceIndex >= sourceRow.Length)
            {
                return null;
            }

            var raw = sourceRow[sourceIndex]?.ToString();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return null;
            }

            // Only the separator is changed. The text is not checked for being a number.
            return raw.Trim().Replace(",", ".");
        }
    }
}
