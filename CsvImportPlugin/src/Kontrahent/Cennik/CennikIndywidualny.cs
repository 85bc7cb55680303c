/*
 * Declares, with no logic of its own, the table name and ordered column list of the group price
 * list file. The CSV plugin registers it after GrupaKontrahenta and Artykul, the files its keys
 * point into.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Cennik
{
    /// <summary>
    /// Layout of individual prices for a contractor group. Each row joins one article to one group
    /// from Grupa_Kontrahenta.CSV.
    /// </summary>
    public class CennikIndywidualny : IFileTableDefinition
    {
        public string Name => "CENNIK_INDYWIDUALNY";
        /// <summary>
        /// Built once per instance. Only the first three columns carry the '*' mark. ID_CENY refers
        /// to Cena.CSV but is unmarked, as are all the price, mode and discount columns.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_CENNIK_INDYWIDUALNY", "* Unikalny identyfikator Cennika Indywidualnego"),
            new CsvColumnType("ID_GRUPY", "* Unikalny identyfikator Grupy Kontrahentów (Grupa_Kontrahenta.CSV)"),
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
