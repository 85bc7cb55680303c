/*
 * Describes the FORMA_PLATNOSCI CSV table of payment forms, each tied to a company through
 * ID_FIRMY. The first four descriptions begin with '*'.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Firma;

public class FormaPlatnosci : IFileTableDefinition {
    public string Name => "FORMA_PLATNOSCI";
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_FORMY", "* Unikalny Identyfikator Formy Płatności"),
        new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy (Firma.CSV)"),
        new CsvColumnType("NAZWA", "*"), 
        new CsvColumnType("KOD", "*"), 
        new CsvColumnType("DNI_NALEZNOSCI"), 
        new CsvColumnType("DNI_ZOBOWIAZAN"),
        new CsvColumnType("TERMINAL"), 
        new CsvColumnType("AKTYWNA"),
        new CsvColumnType("SYSTEMOWY")
    ];
}
