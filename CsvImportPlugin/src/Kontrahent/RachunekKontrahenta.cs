/*
 * Describes the RACHUNEK_KONTRAHENTA CSV table of contractor accounts, linked to Kontrahent.csv
 * through ID_KONTRAHENTA and to Banki.csv through ID_BANKU.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent;

public class RachunekKontrahenta : IFileTableDefinition {
    public string Name => "RACHUNEK_KONTRAHENTA";
    /// <summary>
    /// The '*' descriptions cover the first five columns, and NUMER_RACHUNKU is among them here.
    /// Unlike the company and office account tables, this table has no RODZAJ_RACHUNKU column.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_RACHUNKU", "* Unikalny Identyfikator Rachunku"),
        new CsvColumnType("ID_KONTRAHENTA", "* Unikalny Identyfikator Kontrahenta (Kontrahent.csv)"),
        new CsvColumnType("NUMER_RACHUNKU", "*"), 
        new CsvColumnType("NAZWA", "*"),
        new CsvColumnType("LK", "* Liczba kontrolna"), 
        new CsvColumnType("SYM_WALUTY"), 
        new CsvColumnType("ID_BANKU", "Unikalny Identyfikator Banku (Banki.csv)"),
        new CsvColumnType("AKTYWNY"), 
        new CsvColumnType("PP_BLOKADA"), 
        new CsvColumnType("NRB", "IBAN"), 
        new CsvColumnType("NUMER_RB"),
        new CsvColumnType("RACHUNEK_VAT")
        
        ];
}
