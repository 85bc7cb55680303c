using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Firma.Pracownik;

/// <summary>
/// Column layout for employee bank accounts, linked to Pracownik.csv through ID_PRACOWNIKA.
/// RODZAJ_RACHUNKU 1 marks a micro-account and goes with NRB = 1.
/// </summary>
public class RachunekPracownika : IFileTableDefinition {
    public string Name => "RACHUNEK_PRACOWNIKA";
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_RACHUNKU", "* Unikalny Identyfikator Rachunku"),
        new CsvColumnType("ID_PRACOWNIKA", "* Unikalny Identyfikator Pracownika (Pracownik.csv)"),
        new CsvColumnType("NUMER_RACHUNKU", "*"),
        new CsvColumnType("LK", "* Liczba kontrolna"),
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("ID_BANKU", "Unikalny Identyfikator Banku (Banki.csv)"),
        new CsvColumnType("SYM_WALUTY"),
        new CsvColumnType("AKTYWNY"),
        new CsvColumnType("WLASCICIEL_RACHUNKU"),
        new CsvColumnType("NRB", "IBAN"),
        new CsvColumnType("RODZAJ_RACHUNKU", "'0' - dowolny '1' - mikrorachunek (NRB = 1)")
    ];
}
