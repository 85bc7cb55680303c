/*
 * Describes the MAGAZYN (warehouse) table as eight columns owned by a company through ID_FIRMY.
 * ID_MAGAZYNU is the key that the category, tree, settlement and REM_ARTYKUL tables in this plugin
 * point back to.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn;

public class Magazyn : IFileTableDefinition
{
    public string Name => "MAGAZYN";

    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_MAGAZYNU", "* Unikalny identyfikator Magazynu"),
        new CsvColumnType("ID_FIRMY", "* Unikalny identyfikator Firmy (Firma.CSV)"),
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("SYMBOL", "*"),
        new CsvColumnType("OPIS", "*"),
        new CsvColumnType("NAGLOWEK", "*"),
        new CsvColumnType("NIEAKTYWNY", "*"),
        new CsvColumnType("KOSZTOWY", "*")
    ];
}
