/*
 * Describes the RACHUNEK_URZEDU CSV table of office accounts, each tied to an office in Urzedy.csv
 * through ID_URZEDU. Urzedy points back here through three account columns.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Urzedy;

public class RachunekUrzedu : IFileTableDefinition {
    public string Name => "RACHUNEK_URZEDU";
    /// <summary>
    /// According to its description, NUMER_RACHUNKU may hold any account only when NRB and
    /// RODZAJ_RACHUNKU are both 0.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_RACHUNKU", "* Unikalny Identyfikator Rachunku"),
        new CsvColumnType("ID_URZEDU", "* Unikalny Identyfikator Urzędu (Urzedy.csv)"),
        new CsvColumnType("NUMER_RACHUNKU", "* Dwolony rachunek tylko i wyłącznie dla NRB = 0 i Rodzaj_rachunku = 0"), 
        new CsvColumnType("LK", "* Liczba kontrolna"), 
        new CsvColumnType("NAZWA", "*"), 
        new CsvColumnType("ID_BANKU", "Unikalny Identyfikator Banku (Banki.csv)"), 
        new CsvColumnType("SYM_WALUTY"), 
        new CsvColumnType("AKTYWNY"),
        new CsvColumnType("NRB", "IBAN"), 
        new CsvColumnType("RODZAJ_RACHUNKU", "'0' - dowolny '1' - mikrorachunek(NRB = 1)")
    ];
}
