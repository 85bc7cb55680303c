/*
 * Defines the KLASYFIKACJA_KONTRAHENTA import table, listing the CSV columns of a contractor
 * classification tied to a company in Firma.csv, with DOMYSLNA described as marking the default
 * for new contractors.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent
{
    public class KlasyfikacjaKontrahenta : IFileTableDefinition
    {
        public string Name => "KLASYFIKACJA_KONTRAHENTA";
        public List<FileColumnType> Columns { get; } =
        [
            new CsvColumnType("ID_KLASYFIKACJI", "* Unikalny Identyfikator Klasyfikacji"),
            new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy (Firma.csv)"),
            new CsvColumnType("NAZWA", "*"),
            new CsvColumnType("OPIS"),
            new CsvColumnType("DOMYSLNA", "Czy jest domyślna dla nowych kontrahentów?"),
        ];
    }
}
