using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Dokument.Zamowienie;

/// <summary>
/// Describes the order lines file: one row per line, tied to an order from Zamowienie.CSV and an
/// article from Artykul.CSV.
/// </summary>
public class PozycjaZamowienia : IFileTableDefinition
{
    public string Name => "POZYCJA_ZAMOWIENIA";

    /// <summary>
    /// Columns are declared in order; a leading "*" in the description marks a column the
    /// description treats as expected.
    /// </summary>
    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_POZYCJI_ZAMOWIENIA", "* Unikalny identyfikator pozycji"),
        new CsvColumnType("ID_ZAMOWIENIA", "* Unikalny identyfikator zamówienia (Zamowienie.CSV)"),
        new CsvColumnType("ID_ARTYKULU", "* Unikalny identyfikator artykułu (Artykul.CSV)"),
        new CsvColumnType("KOD_VAT", "*"),
        new CsvColumnType("ZAMOWIONO", "*"),
        new CsvColumnType("ZREALIZOWANO"),
        new CsvColumnType("CENA_NETTO", "*"),
        new CsvColumnType("CENA_BRUTTO", "*"),
        new CsvColumnType("CENA_NETTO_WAL"),
        new CsvColumnType("CENA_BRUTTO_WAL"),
        new CsvColumnType("JEDNOSTKA", "* (Jednostka.CSV)"),
        new CsvColumnType("PRZELICZNIK", "* Przelicznik jednostki (Jednostka.CSV)"),
        new CsvColumnType("NARZUT"),
        new CsvColumnType("OPIS"),
        new CsvColumnType("NR_SERII"),
        new CsvColumnType("DATA_WAZNOSCI"),
    ];
}
