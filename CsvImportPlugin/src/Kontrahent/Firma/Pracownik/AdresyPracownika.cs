/*
 * Declares, without parsing or checks of its own, the name and 21-column layout of the employee
 * address file. The CSV plugin registers it after Pracownik, whose id it refers to.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Firma.Pracownik;

/// <summary>
/// Column layout for employee addresses, linked to Pracownik.csv through ID_PRACOWNIKA. DATA_OD is
/// required; TYP_ADRESU accepts only 'M', 'Z' or 'K'.
/// </summary>
public class AdresyPracownika : IFileTableDefinition {
    public string Name => "ADRESY_PRACOWNIKA";
    /// <summary>
    /// Only the first three columns carry the '*' mark. The KOD_POCZTOWY pattern means two digits,
    /// a hyphen and three digits, e.g. 12-345. Like the TYP_ADRESU values, it is stated only in the
    /// description text, and nothing in this class enforces it.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_ADRESY_PRAC", "* Unikalny Identyfikator Adresu Pracownika"),
        new CsvColumnType("ID_PRACOWNIKA", "* Unikalny Identyfikator Pracownika (Pracownik.csv)"),
        new CsvColumnType("DATA_OD", "*"),
        new CsvColumnType("SYM_KRAJU"),
        new CsvColumnType("KRAJ"),
        new CsvColumnType("WOJEWODZTWO"),
        new CsvColumnType("POWIAT"),
        new CsvColumnType("GMINA"),
        new CsvColumnType("MIEJSCOWOSC"),
        new CsvColumnType("KOD_POCZTOWY", "Format ##-###"),
        new CsvColumnType("POCZTA"),
        new CsvColumnType("ULICA"),
        new CsvColumnType("NR_DOMU"),
        new CsvColumnType("NR_LOKALU"),
        new CsvColumnType("TELEFON"),
        new CsvColumnType("FAKS"),
        new CsvColumnType("E_MAIL"),
        new CsvColumnType("SKRYTKA"),
        new CsvColumnType("AKTYWNY"),
        new CsvColumnType("TYP_ADRESU", "Przyjmuje wartości: 'M', 'Z', 'K'"),
        new CsvColumnType("TELEX")
    ];
}
