using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Dokument.Zamowienie;

/// <summary>
/// Describes the orders file: one row per order header, tied to the company, warehouse and
/// contractor from the other CSV files. The lines come from Pozycja_Zamowienia.CSV.
/// </summary>
public class Zamowienie : IFileTableDefinition
{
    public string Name => "ZAMOWIENIE";

    /// <summary>
    /// Columns are declared in order; a leading "*" in the description marks a column the
    /// description treats as expected.
    /// </summary>
    public List<FileColumnType> Columns { get; } =
    [
        new CsvColumnType("ID_ZAMOWIENIA", "* Unikalny identyfikator Zamówienia"),
        new CsvColumnType("ID_FIRMY", "* Unikalny identyfikator Firmy (Firma.CSV)"),
        new CsvColumnType("ID_MAGAZYNU", "* Unikalny identyfikator Magazynu (Magazyn.CSV)"),
        new CsvColumnType("ID_KONTRAHENTA", "* Unikalny identyfikator Kontrahenta (Kontrahent.CSV)"),
        new CsvColumnType("TYP", "* Przyjmuje wartości: '0' - od klienta, '1' - do dostawcy"),
        new CsvColumnType("NUMER", "* Numer pełny zamówienia"),
        new CsvColumnType("DATA", "*"),
        new CsvColumnType("DATA_REALIZACJI", "*"),
        new CsvColumnType("NR_ZAMOWIENIA_KLIENTA"),
        new CsvColumnType("KONTRAHENT_NAZWA"),
        new CsvColumnType("OSOBA_ZAMAWIAJACA"),
        new CsvColumnType("FORMA_PLATNOSCI", "Forma płatności (Forma_Platnosci.CSV)"),
        new CsvColumnType("DNI_PLATNOSCI"),
        new CsvColumnType("ZALICZKA"),
        new CsvColumnType("WARTOSC_NETTO"),
        new CsvColumnType("WARTOSC_BRUTTO"),
        new CsvColumnType("WARTOSC_NETTO_WAL"),
        new CsvColumnType("WARTOSC_BRUTTO_WAL"),
        new CsvColumnType("SYM_WAL"),
        new CsvColumnType("PRZELICZNIK_WAL"),
        new CsvColumnType("DATA_KURS_WAL"),
        new CsvColumnType("STAN_REALIZ"),
        new CsvColumnType("STATUS_ZAM"),
        new CsvColumnType("ID_PRACOWNIKA", "Unikalny identyfikator Pracownika (Pracownik.CSV)"),
        new CsvColumnType("ID_RACHUNKU", "Unikalny identyfikator rachunku (Rachunek_firmy.CSV)"),
        new CsvColumnType("UWAGI"),
        new CsvColumnType("INFORMACJE_DODATKOWE"),
    ];
}
