/*
 * Defines the GRUPA_KONTRAHENTA import table: its name and the CSV columns of a contractor group,
 * which per the descriptions links to Firma.CSV through ID_FIRMY and to Cena.CSV through ID_CENY.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent
{
    public class GrupaKontrahenta : IFileTableDefinition
    {
        public string Name => "GRUPA_KONTRAHENTA";
        /// <summary>
        /// DOMYSLNA is described as asking whether the group is the default for new contractors.
        /// </summary>
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_GRUPY", "* Unikalny Identyfikator Grupy Kontrahenta"),
            new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy (Firma.CSV)"),
            new CsvColumnType("ID_CENY", "* Unikalny Identyfikator Ceny (Cena.CSV)"),
            new CsvColumnType("NARZUT", "*"),
            new CsvColumnType("NAZWA", "*"),
            new CsvColumnType("OPIS"),
            new CsvColumnType("DOMYSLNA", "Czy jest domyślna dla nowych kontrahentów?"),
        ];
    }
}
