/*
 * Declares, with no logic of its own, the table name and ordered column list of the per-contractor
 * price list file. The CSV plugin registers it after Kontrahent and Artykul, the files its keys
 * point into.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Cennik
{
    /// <summary>
    /// Layout of contractor prices. Each row joins one article to one contractor from
    /// Kontrahent.CSV.
    /// </summary>
    public class CennikKontrahenta : IFileTableDefinition
    {
        public string Name => "CENNIK_KONTRAHENTA";
        /// <summary>
        /// Matches CennikIndywidualny column for column except in the first two: its own key, and
        /// ID_KONTRAHENTA in place of ID_GRUPY. Only the first three columns carry the '*' mark.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_CENNIK_KONTRAHENTA", "* Unikalny identyfikator Cennika Kontrahenta"),
            new CsvColumnType("ID_KONTRAHENTA", "* Unikalny identyfikator Kontrahenta (Kontrahent.CSV)"),
            new CsvColumnType("ID_ARTYKULU", "* Unikalny identyfikator Artykułu (Artykul.CSV)"),
            new CsvColumnType("ID_CENY", "Unikalny identyfikator Ceny (Cena.CSV)"),
            new CsvColumnType("INDEKS"),
            new CsvColumnType("NAZWA_ARTYKULU"),
            new CsvColumnType("UWAGI"),
            new CsvColumnType("TRYB"),
            new CsvColumnType("SYM_WAL"),
            new CsvColumnType("CENA_NETTO"),
            new CsvColumnType("CENA_BRUTTO"),
            new CsvColumnType("UPUST"),
            new CsvColumnType("SPRZEDAZ_ZAKUP"),
        ];
    }
}
