/*
 * Declares, with no logic of its own, the name and 25-column layout of the employee file. In the
 * CSV plugin it comes after Firma and Urzedy, which it refers to, and before RachunekPracownika.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Firma.Pracownik;

/// <summary>
/// Column layout for employees, linked to Firma.csv through ID_FIRMY. ID_ZUS and ID_US reference
/// Urzedy.csv, and ID_RACHUNKU references RachunekPracownika.csv. Dates are Clarion day counts.
/// </summary>
public class Pracownik : IFileTableDefinition {
    public string Name => "PRACOWNIK";
    /// <summary>
    /// Only ID_PRACOWNIKA, ID_FIRMY, NAZWISKO and IMIE_1 carry the '*' mark. ID_RACHUNKU here and
    /// ID_PRACOWNIKA in RachunekPracownika point at each other, so the link between the two files
    /// runs both ways. DATA_URODZENIA and DATA_WYDANIA use the day count scale, on which 1801-01-01
    /// is 4.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_PRACOWNIKA", "* Unikalny Identyfikator Pracownika"),
        new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy (Firma.csv)"),
        new CsvColumnType("KOD_PRACOWNIKA"),
        new CsvColumnType("NAZWISKO", "*"),
        new CsvColumnType("NAZWISKO_RODOWE"),
        new CsvColumnType("IMIE_1", "*"),
        new CsvColumnType("IMIE_2"),
        new CsvColumnType("IMIE_OJCA"),
        new CsvColumnType("IMIE_MATKI"),
        new CsvColumnType("NAZWISKO_MATKI"),
        new CsvColumnType("MIEJSCE_URODZ"),
        new CsvColumnType("DATA_URODZENIA"),
        new CsvColumnType("PLEC"),
        new CsvColumnType("PESEL"),
        new CsvColumnType("NIP"),
        new CsvColumnType("DOWOD"),
        new CsvColumnType("WYDANY"),
        new CsvColumnType("DATA_WYDANIA"),
        new CsvColumnType("PASZPORT"),
        new CsvColumnType("ID_RACHUNKU", "Unikalny Identyfikator Rachunku (RachunekPracownika.csv)"),
        new CsvColumnType("NR_EWIDENCYJNY"),
        new CsvColumnType("ID_ZUS", "Unikalny Identyfikator Urzędu (Urzedy.csv)"),
        new CsvColumnType("ID_US", "Unikalny Identyfikator Urzędu (Urzedy.csv)"),
        new CsvColumnType("TELEFON"),
        new CsvColumnType("ARCHIWUM")
    ];
}
