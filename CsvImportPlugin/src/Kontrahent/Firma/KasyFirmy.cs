/*
 * Describes the KASY_FIRMY CSV table with four columns, all with descriptions beginning with '*'.
 * ID_FIRMY links each entry to a company.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Firma;

public class KasyFirmy : IFileTableDefinition {
    public string Name => "KASY_FIRMY";
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_KASY", "* Unikalny Identyfikator Kasy"),
        new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy (Firma.CSV)"),
        new CsvColumnType("SYMBOL", "*"),
        new CsvColumnType("NAZWA", "*")
    ];
}
