/*
 * Describes the RACHUNEK_FIRMY CSV table of company accounts, linked to Firma.csv through ID_FIRMY
 * and to Banki.csv through ID_BANKU.
 */
using Shared.PluginCore;
using Shared.PluginCore.TableDefinition;

namespace CsvImportPlugin.Definitions.Kontrahent.Firma;

public class RachunekFirmy : IFileTableDefinition {
    public string Name => "RACHUNEK_FIRMY";
    /// <summary>
    /// The first four descriptions begin with '*'. The description of RODZAJ_RACHUNKU ties its
    /// value '1' to NRB = 1, and NRB is described as IBAN, so these two columns are meant to be
    /// filled in together.
    /// </summary>
    public List<FileColumnType> Columns { get; } = [
        new CsvColumnType("ID_RACHUNKU", "* Unikalny Identyfikator Rachunku"),
        new CsvColumnType("ID_FIRMY", "* Unikalny Identyfikator Firmy (Firma.csv)"),
        new CsvColumnType("NAZWA", "*"), 
        new CsvColumnType("LK", "* Liczba kontrolna"), 
        new CsvColumnType("ID_BANKU", "Unikalny Identyfikator Banku (Banki.csv)"),
        new CsvColumnType("SYM_WALUTY"), 
        new CsvColumnType("NUMER_RACHUNKU"),
        new CsvColumnType("AKTYWNY"),
        new CsvColumnType("KOD_RACHUNKU"), 
        new CsvColumnType("DOMYSLNY_WAL"), 
        new CsvColumnType("SYM_KRAJU"), 
        new CsvColumnType("PP_RACHUNEK_VAT"), 
        new CsvColumnType("NRB", "IBAN"), 
        new CsvColumnType("RODZAJ_RACHUNKU", "'0' - dowolny '1' - mikrorachunek (NRB = 1)")
    ];
}
