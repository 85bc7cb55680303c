/*
 * Describes the CENA table as seven columns, keyed by ID_CENY and linked to a company through
 * ID_FIRMY. Every column except OPIS carries a description that starts with an asterisk, and OPIS
 * is declared by name alone.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Magazyn.Cena;

public class Cena : IFileTableDefinition
{
    public string Name => "CENA";

    /// <summary>
    /// A get-only property initialised once per instance, so each definition keeps one column list
    /// for its lifetime.
    /// </summary>
    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_CENY", "* Unikalny identyfikator Ceny"),
        new CsvColumnType("ID_FIRMY", "* Unikalny identyfikator Firmy (Firma.CSV)"),
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("DLA_WSZYSTKICH", "*"),
        new CsvColumnType("AKT_CEN_PRZY_DOSTAWIE", "*"),
        new CsvColumnType("KOLEJNOSC", "* Numer określający pozycję elementu"),
        new CsvColumnType("OPIS")
    ];
}
